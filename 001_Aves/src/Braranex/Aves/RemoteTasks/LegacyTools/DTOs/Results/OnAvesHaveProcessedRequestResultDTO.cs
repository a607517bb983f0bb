using System.Runtime.Serialization;

namespace Braranex.Aves.RemoteTasks.LegacyTools.DTOs.Results
{
    /// <summary>
    /// Notifica di Aves, tramite callback, che la richiesta è stata elaborata.
    /// </summary>
    [DataContract]
    public class OnAvesHaveProcessedRequestResultDTO
    {
        public OnAvesHaveProcessedRequestResultDTO() { }
    }
}
