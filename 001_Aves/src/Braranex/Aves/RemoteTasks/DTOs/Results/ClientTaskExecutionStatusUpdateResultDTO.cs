/*
 * Result data contract for a status update whose only member is a ResultHeaderDTO header.
 */
using System.ServiceModel;
using System.Runtime.Serialization;

namespace Braranex.Aves.RemoteTasks.DTOs.Results
{
    [DataContract]
    public class ClientTaskExecutionStatusUpdateResultDTO
    {
        [DataMember]
        public ResultHeaderDTO Header{ get; set; }

        public ClientTaskExecutionStatusUpdateResultDTO() { }
        /// <summary>
        /// Shortcut that builds the header from a result code alone and passes null as the header's
        /// second argument.
        /// </summary>
        public ClientTaskExecutionStatusUpdateResultDTO(ResultCodes resultCode)
        {
            this.Header = new ResultHeaderDTO(resultCode, null);
        }
        public ClientTaskExecutionStatusUpdateResultDTO(ResultHeaderDTO header)
        {
            this.Header = header;
        }

    }
}
