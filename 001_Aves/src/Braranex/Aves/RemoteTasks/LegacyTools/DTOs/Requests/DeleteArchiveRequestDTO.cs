/*
 * Data contract asking Aves to delete an archive found by BaseArchiviationPath, SubFolderName and
 * ArchiveName. It also carries the Aves version and the Abal-origin and terminal-server-client
 * flags.
 */
using System.Runtime.Serialization;

namespace Braranex.Aves.RemoteTasks.LegacyTools.DTOs.Requests
{
    [DataContract]
    public class DeleteArchiveRequestDTO : IRequestDTO
    {
        #region DataMembers
        [DataMember]
        public string AvesVersion { get; set; }

        [DataMember]
        public bool RequestComesFromAbal { get; set; } 

        [DataMember]
        public bool ExecOnTerminalServerClient { get; set; }

        [DataMember]
        public string BaseArchiviationPath { get; set; } 
        [DataMember]
        public string SubFolderName { get; set; }
        [DataMember]
        public string ArchiveName { get; set; } 
        #endregion

        public DeleteArchiveRequestDTO() { }
    }
}
