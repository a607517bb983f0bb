using System.IO;

namespace BraraNex.Aves.ArchiviaDoc
{
    public static class Utils
    {
        /// <summary>
        /// Il nome del file del programma (per esempio "ArchiviaDoc.exe").
        /// </summary>
        public static string GetAssemblyName()
        {
            return Path.GetFileName(typeof(Utils).Assembly.Location);
        }
    }
}
