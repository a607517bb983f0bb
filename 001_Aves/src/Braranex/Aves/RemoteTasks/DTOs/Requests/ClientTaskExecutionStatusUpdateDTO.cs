/*
 * Request data contract that reports a task's execution status, with the task named by TaskID and
 * the report carrying an AuthorizationToken and a free-text ServiceMessage.
 */
using System.ServiceModel;
using System.Runtime.Serialization;

namespace Braranex.Aves.RemoteTasks.DTOs.Requests
{
    [DataContract]
    public class ClientTaskExecutionStatusUpdateDTO
    {
        [DataMember]
        public string AuthorizationToken { get; set; }
        [DataMember]
        public string TaskID { get; set; }
        [DataMember]
        public TaskExecutionStatus Status { get; set; }
        [DataMember]
        public string ServiceMessage { get; set; }

        public ClientTaskExecutionStatusUpdateDTO() { }


        /// <summary>
        /// Copies the four arguments unchanged; the parameterless constructor leaves the strings
        /// null and Status at its enum default.
        /// </summary>
        public ClientTaskExecutionStatusUpdateDTO(string authorizationToken, string taskID, TaskExecutionStatus status, string serviceMessage)
        {
            AuthorizationToken = authorizationToken;
            TaskID = taskID;
            Status = status;
            ServiceMessage = serviceMessage;
        }
    }
}
