/*
 * Options that Main collects from the command line and the test dialog; a null ParentProcessID
 * means no usable PID was given.
 */
namespace Braranex.Aves.RemoteTasks.LegacyTools.ArchiviaDoc
{
    class AppParameters
    {
        public bool ConsoleMode { get; set; }
        public bool TestMode { get; set; }
        public int? ParentProcessID { get; set; }
        public bool ExecOnTerminalClient { get; set; }
        public string InputFilePath { get; set; }
        public bool SimulateAbalRequest { get; set; }
    }
}
