/*
 * Decides whether a command-line argument names an existing input file for the tool.
 */
using System;
using System.IO;

using Braranex.SDK;

namespace Braranex.Aves.RemoteTasks.LegacyTools.ArchiviaDoc
{
    public static class Utils
    {
        /// <summary>
        /// Trims the path and rejects it if the file does not exist or FileInfo throws. It then
        /// accepts only .AVE, .TXT or .TMP in any case: an existing "req.txt" passes and "req.doc"
        /// does not. Any exception yields false.
        /// </summary>
        public static bool IsValidInputFilePath(string path)
        {
            if (path.IsEmpty()) return false;
            if (path.IndexOf("\\") == 0 && path.IndexOf('/') == 0) return false;

            try
            {
                path = path.Trim();
                FileInfo inf = null;
                try
                {
                    inf = new FileInfo(path);
                    if (!inf.Exists) return false;
                }
                catch (Exception)
                {
                    return false;
                }

                string sPath = path.ToUpper();
                if (sPath.EndsWith(".AVE") || sPath.EndsWith(".TXT") || sPath.EndsWith(".TMP")) return true;
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
