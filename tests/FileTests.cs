/*
 * Exercises the file stores: attachment records in the database, files on local disk, and objects
 * in an S3-compatible service reached through the AWS SDK. The static constructor points the SDK
 * at a local endpoint before any test builds an AWSFactory. Each test uses random or GUID-based
 * names so runs don't collide, and the disk test removes its temporary folder in a finally block.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using Xunit;

namespace LobbyCentral.Tests
{
    public class FileTests : DbTest
    {
        /// <summary>The S3 stand-in that stubs/services.sh starts, reached through the SDK's own endpoint variable.</summary>
        static FileTests()
        {
            // The value is set only when the variable is unset, so an endpoint given by the
            // environment wins; the port comes from S3PORT_LC, else 14331.
            if (Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3") == null)
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("S3PORT_LC") ?? "14331"));
        }

        [Fact]
        public void AttachmentsWriteReadListDelete()
        {
            var fa = new FSAttachment();
            // A random request ID, so GetAttachmentsForRequest and DeleteAllAttachments touch only
            // the rows written here.
            int request = new Random().Next(1, int.MaxValue);
            DateTime when = new DateTime(2024, 5, 6, 7, 8, 9);
            int id = fa.WriteAttachment(new AttachmentDS { RequestID = request, Filename = "scan.pdf", AttachmentDate = when, UserID = 4 });
            Assert.True(id > 0);
            AttachmentDS read = fa.GetAttachment(id);
            Assert.Equal(new object[] { request, "scan.pdf", when, 4 }, new object[] { read.RequestID, read.Filename, read.AttachmentDate, read.UserID });
            read.Filename = "scan_1.pdf";
            // Writing a record that already has an ID updates that row and returns the same ID
            // instead of adding a new one.
            Assert.Equal(id, fa.WriteAttachment(read));
            int second = fa.WriteAttachment(new AttachmentDS { RequestID = request, Filename = "id.png", AttachmentDate = when, UserID = 4 });
            Assert.Equal(new[] { "id.png", "scan_1.pdf" }, fa.GetAttachmentsForRequest(request).Cast<DataRowView>().Select(r => (string)r["filename"]).OrderBy(n => n));

            // Deletes report a row count: 1 for this attachment. After that the record reads as
            // null, and rewriting it returns 0 because there is no row to update.
            // DeleteAllAttachments then removes the one row left, id.png.
            Assert.Equal(1, fa.DeleteAttachment(id));
            Assert.Null(fa.GetAttachment(id));
            Assert.Equal(0, fa.WriteAttachment(read));
            Assert.Equal(1, fa.DeleteAllAttachments(request));
            Assert.Empty(fa.GetAttachmentsForRequest(request).Cast<DataRowView>());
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
                // The second upload to the same path does not overwrite the first; it is saved as
                // note_1.txt, so the folder then holds two files.
                Assert.True(fs.UploadFile(Encoding.UTF8.GetBytes("second"), file));
                string numbered = Path.Combine(dir, "note_1.txt");
                Assert.Equal("first", Encoding.UTF8.GetString(fs.DownloadFile(file)));
                Assert.Equal("second", Encoding.UTF8.GetString(fs.DownloadFile(numbered)));
                Assert.Equal(2, Directory.GetFiles(dir).Length);
                Assert.True(fs.DeleteFile(numbered));
                // A second delete of the same file returns false, while a download of it throws.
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
            // The same name under "8" instead of "7" is not found, and a missing object gives null
            // rather than an exception.
            Assert.Null(aws.DownloadFile("8", name));
            Assert.True(aws.DeleteFile("7", name));
            Assert.Null(aws.DownloadFile("7", name));
        }
    }
}
