using System;
using System.IO;
using System.Text;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using Xunit;

namespace LobbyCentral.Tests
{
    public class FileTests
    {
        /// <summary>The S3 stand-in that stubs/services.sh starts, reached through the SDK's own endpoint variable.</summary>
        static FileTests()
        {
            if (Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3") == null)
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("S3PORT_LC") ?? "14331"));
        }

        [Fact]
        public void DiskUploadTwiceGivesNumberedNameThenDownloadAndDelete()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var fs = new FSFileSystemFactory();
                string file = Path.Combine(dir, "note.txt");
                Assert.True(fs.UploadFile(Encoding.UTF8.GetBytes("first"), file));
                Assert.True(fs.UploadFile(Encoding.UTF8.GetBytes("second"), file));
                string numbered = Path.Combine(dir, "note_1.txt");
                Assert.Equal("first", Encoding.UTF8.GetString(fs.DownloadFile(file)));
                Assert.Equal("second", Encoding.UTF8.GetString(fs.DownloadFile(numbered)));
                Assert.Equal(2, Directory.GetFiles(dir).Length);
                Assert.True(fs.DeleteFile(numbered));
                Assert.False(fs.DeleteFile(numbered));
                Assert.ThrowsAny<Exception>(() => fs.DownloadFile(numbered));
                Assert.ThrowsAny<Exception>(() => fs.UploadFile(null, file));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void S3UploadDownloadDelete()
        {
            var aws = new AWSFactory("lobbycentral");
            string name = Guid.NewGuid().ToString("N") + ".txt";
            Assert.True(aws.UploadFile(Encoding.UTF8.GetBytes("badge photo"), "7", name));
            Assert.Equal("badge photo", Encoding.UTF8.GetString(aws.DownloadFile("7", name)));
            Assert.Null(aws.DownloadFile("8", name));
            Assert.True(aws.DeleteFile("7", name));
            Assert.Null(aws.DownloadFile("7", name));
        }
    }
}
