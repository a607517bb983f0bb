/*
 * Data contract asking Aves to show an archive, found by base path, subfolder and archive name as
 * in DeleteArchiveRequestDTO, plus the Aves version and the two origin flags.
 */
using System.Runtime.Serialization;

namespace Braranex.Aves.RemoteTasks.LegacyTools.DTOs.Requests
{
    [DataContract]
    public class ShowArchiveRequestDTO : IRequestDTO
    {
        #region DataMembers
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

        [DataMember]
        public string AvesVersion { get; set; }
        #endregion

        public ShowArchiveRequestDTO() { }
    }
}
