/*
 * Empty data contract that types a print request as an IRequestDTO.
 */
using System.Runtime.Serialization;

namespace Braranex.Aves.RemoteTasks.LegacyTools.DTOs.Requests
{
    [DataContract]
    public class PrintDocumentRequestDTO : IRequestDTO
    {
        public PrintDocumentRequestDTO() { }
    }
}
