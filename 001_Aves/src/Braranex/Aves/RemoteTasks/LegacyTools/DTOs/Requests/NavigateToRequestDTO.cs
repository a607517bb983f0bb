/*
 * Data contract asking Aves to navigate to PathToNavigate, carrying the Abal-origin and
 * terminal-server-client flags.
 */
using System.Runtime.Serialization;

namespace Braranex.Aves.RemoteTasks.LegacyTools.DTOs.Requests
{
    [DataContract]
    public class NavigateToRequestDTO : IRequestDTO
    {
        #region DataMembers
        [DataMember]
        public bool RequestComesFromAbal { get; set; } 

        [DataMember]
        public bool ExecOnTerminalServerClient { get; set; }

        [DataMember]
        public string PathToNavigate { get; set; }
        #endregion

        public NavigateToRequestDTO() { }
    }
}
