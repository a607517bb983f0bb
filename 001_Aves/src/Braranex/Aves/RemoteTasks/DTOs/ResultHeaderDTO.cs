/*
 * Data contract that carries a result code and an optional message to the other side of the remote
 * call.
 */
using System.Runtime.Serialization;

namespace Braranex.Aves.RemoteTasks.DTOs
{
    /// <summary>
    /// Intestazione dei risultati: codice ed eventuale messaggio.
    /// </summary>
    [DataContract]
    public class ResultHeaderDTO
    {
        [DataMember]
        public ResultCodes ResultCode { get; set; }
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Has no parameterless constructor, which DataContractSerializer does not need because it
        /// does not run constructors.
        /// </summary>
        public ResultHeaderDTO(ResultCodes resultCode, string message)
        {
            this.ResultCode = resultCode;
            this.Message = message;
        }
    }
}
