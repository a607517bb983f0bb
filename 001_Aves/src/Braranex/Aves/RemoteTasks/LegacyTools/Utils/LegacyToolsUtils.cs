using System;
using System.Diagnostics;
using System.IO;

namespace Braranex.Aves.RemoteTasks.LegacyTools.Utils
{
    public static class LegacyToolsUtils
    {
        /// <summary>
        /// Il processo con l'ID indicato e il suo tipo, dal nome: WEXA è Abal, AVESNET e
        /// AVESNET.VSHOST sono Aves, gli altri Others. Senza processo, ProcessInfo resta nullo.
        /// </summary>
        public static LegacyToolParentProcessInfo GetProcessInfo(int processID)
        {
            LegacyToolParentProcessInfo info = new LegacyToolParentProcessInfo();
            try
            {
                info.ProcessInfo = Process.GetProcessById(processID);
            }
            catch (ArgumentException)
            {
                return info;
            }
            switch (info.ProcessInfo.ProcessName.ToUpper())
            {
                case "WEXA":
                    info.ProcessType = LegacyToolParentProcessInfo.ProcessTypes.Abal;
                    break;
                case "AVESNET":
                case "AVESNET.VSHOST":
                    info.ProcessType = LegacyToolParentProcessInfo.ProcessTypes.AvesNet;
                    break;
                default:
                    info.ProcessType = LegacyToolParentProcessInfo.ProcessTypes.Others;
                    break;
            }
            return info;
        }

        /// <summary>
        /// Il processo che ha avviato quello indicato: da /proc/[pid]/stat dove esiste (Linux),
        /// altrimenti dal contatore "Creating Process ID". Se non si può sapere (ID 0), nessun processo.
        /// </summary>
        public static LegacyToolParentProcessInfo GetParentProcessInfoFromParentProcess(int processID)
        {
            int parentID;
            string statPath = "/proc/" + processID.ToString() + "/stat";
            if (File.Exists(statPath))
            {
                // "pid (nome) stato ppid ...": il nome può contenere spazi, si legge dopo l'ultima ')'
                string stat = File.ReadAllText(statPath);
                parentID = int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
            }
            else
            {
                using (PerformanceCounter counter = new PerformanceCounter("Process", "Creating Process ID", Process.GetProcessById(processID).ProcessName, true))
                {
                    parentID = (int)counter.RawValue;
                }
            }
            return parentID > 0 ? GetProcessInfo(parentID) : new LegacyToolParentProcessInfo();
        }
    }
}
