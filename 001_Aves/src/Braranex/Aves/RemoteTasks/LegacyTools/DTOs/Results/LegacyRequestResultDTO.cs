using System.Runtime.Serialization;

namespace Braranex.Aves.RemoteTasks.LegacyTools.DTOs.Results
{
    /// <summary>
    /// Risposta immediata di Aves a una richiesta dei LegacyTools.
    /// </summary>
    [DataContract]
    public class LegacyRequestResultDTO
    {
        public LegacyRequestResultDTO() { }
    }
}
