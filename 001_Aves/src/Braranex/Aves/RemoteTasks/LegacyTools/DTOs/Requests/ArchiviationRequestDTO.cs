/*
 * Serializable request to archive either a file path or a text content under a base path,
 * subfolder and archive name. It also carries two flags: whether the request comes from Abal and
 * whether it runs on the terminal server client.
 */
using System.Runtime.Serialization;

namespace Braranex.Aves.RemoteTasks.LegacyTools.DTOs.Requests
{
    /// <summary>
    /// Archiviazione di un file (FilePathToArchive) o di un testo (TextFileContentToArchive) in
    /// BaseArchiviationPath\SubFolderName\ArchiveName.
    /// </summary>
    [DataContract]
    public class ArchiviationRequestDTO : IRequestDTO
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
        public string FilePathToArchive { get; set; }
        [DataMember]
        public string TextFileContentToArchive { get; set; }
        #endregion

        /// <summary>
        /// A new instance has every string null and both flags false until the properties are set.
        /// </summary>
        public ArchiviationRequestDTO() { }
    }
}
