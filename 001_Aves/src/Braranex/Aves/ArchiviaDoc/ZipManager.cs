/*
 * Wraps DotNetZip to put a single file into a new archive, with an optional password. Also offers
 * a helper that copies a stream into a file.
 */
using System.IO;
using Ionic;
using Ionic.Zlib;
using Ionic.Zip;

namespace BraraNex.Aves.ArchiviaDoc
{
    public class ZipManager
    {
        public ZipManager()
        {
        }

        /// <summary>
        /// Copies inStream into destPath in chunks of up to 1024 bytes, creating or truncating the
        /// file. It disposes both streams even on failure, so the caller must not reuse inStream.
        /// </summary>
        private static void saveFile(System.IO.Stream inStream, string destPath)
        {
            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(destPath, FileMode.Create);
                byte[] array = new byte[1025];

                int count = inStream.Read(array, 0, 1024);
                while (count > 0)
                {
                    fileStream.Write(array, 0, count);
                    count = inStream.Read(array, 0, 1024);
                }
            }
            finally
            {
                if (inStream != null)
                {
                    inStream.Dispose();
                }
                if (fileStream != null)
                {
                    fileStream.Dispose();
                }
            }
        }

        public static int ZipFile(string pathInputFile, string pathZipFile, string password)
        {
            using (Ionic.Zip.ZipFile zf = new Ionic.Zip.ZipFile())
            {
                zf.Password = password;
                // An empty directory path stores the entry at the archive root under its bare file
                // name.
                ZipEntry zipEntry = zf.AddFile(pathInputFile, "");
                zf.Save(pathZipFile);
            }
            // The result is always 0, and errors surface as exceptions from DotNetZip instead.
            return default;
        }

        public static int ZipFile(string pathInputFile, string pathZipFile)
        {
            // A null password leaves the archive unencrypted.
            return ZipFile(pathInputFile, pathZipFile, null);
        }


        public class MemoryDataSource
        {
            public byte[] StreamData;

            public MemoryDataSource(byte[] Strdata)
            {
                this.StreamData = Strdata;
            }
        }
    }
}
