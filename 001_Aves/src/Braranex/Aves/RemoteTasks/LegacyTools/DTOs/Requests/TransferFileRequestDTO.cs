/*
 * Empty data contract that types a file transfer request as an IRequestDTO.
 */
using System.Runtime.Serialization;

namespace Braranex.Aves.RemoteTasks.LegacyTools.DTOs.Requests
{
    [DataContract]
    public class TransferFileRequestDTO : IRequestDTO
    {
        public TransferFileRequestDTO() { }
    }
}
