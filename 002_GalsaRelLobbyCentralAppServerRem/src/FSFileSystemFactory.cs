/*
 * Reads, writes and deletes whole files on the local file system by path, with the same
 * wrap-and-rethrow error style as the storage classes but without a base class or shared state. On
 * upload, an existing name gets a numeric suffix instead of being overwritten.
 */
using System;
using System.IO;
using System.Reflection;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    public class FSFileSystemFactory
    {
        /// <summary>
        /// A missing file throws, and the catch below wraps that message again, so it appears after
        /// the FSFileSystemFactory.DownloadFile prefix.
        /// </summary>
        public byte[] DownloadFile(String filename)
        {
            try
            {
                if (System.IO.File.Exists(filename))
                {
                    return System.IO.File.ReadAllBytes(filename);
                }
                throw new Exception(String.Format("File {0} does not exist", filename));
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// If filename exists, tries root_1, root_2 and so on in the same directory until one is
        /// free; with photo.jpg and photo_1.jpg present, data goes to photo_2.jpg. Returns true
        /// after writing, and null data throws.
        /// </summary>
        public bool UploadFile(byte[] data, String filename)
        {
            try
            {
                if (data != null)
                {
                    if (System.IO.File.Exists(filename))
                    {
                        FileInfo f = new FileInfo(filename);
                        string dir = f.DirectoryName;
                        string root = Path.GetFileNameWithoutExtension(filename);
                        string ext = Path.GetExtension(filename);
                        int idx = 0;

                        bool keepGoing = true;
                        while (keepGoing)
                        {
                            idx++;
                            // The candidate path is joined with a backslash, the Windows directory
                            // separator.
                            keepGoing = System.IO.File.Exists(String.Format("{0}\\{1}_{2}{3}", dir, root, idx, ext));
                        }
                        filename = String.Format("{0}\\{1}_{2}{3}", dir, root, idx, ext);
                    }

                    System.IO.File.WriteAllBytes(filename, data);
                    return true;
                }
                throw new Exception("No image data received");
            }
            catch (Exception ex)
            {

                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns false rather than throwing when the file is absent.
        /// </summary>
        public bool DeleteFile(String filename)
        {
            try
            {
                if (System.IO.File.Exists(filename))
                {
                    System.IO.File.Delete(filename);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
    }
}
