/*
 * Describes the process that launched a legacy tool. The setters are internal, so only code in the
 * same assembly fills it in; Program reads ProcessIsAvailable and ProcessType.
 */
using System.Diagnostics;

namespace Braranex.Aves.RemoteTasks.LegacyTools
{
    public class LegacyToolParentProcessInfo
    {
        Process _processInfo;
        ProcessTypes _processType;
        string _avesConnectionID;

        public Process ProcessInfo{ get{ return _processInfo; } internal set{ _processInfo = value; }}
        public ProcessTypes ProcessType { get { return _processType; } internal set { _processType = value; } }
        public string AavesConnectionID { get { return _avesConnectionID; } internal set { _avesConnectionID = value; } }
        /// <summary>
        /// Derived rather than stored: true exactly when ProcessInfo holds a Process.
        /// </summary>
        public bool ProcessIsAvailable { get { return _processInfo != null; } }

        public LegacyToolParentProcessInfo() { }

        public enum ProcessTypes : int
        {
            NotAvailable = 0,
            Abal = 1,
            AvesNet = 2,
            Others = 10
        }
    }
}
