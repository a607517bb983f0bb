/*
 * Data contract asking Aves to compose an e-mail with To, CC and BCC address lists, a subject and
 * a body; BodyIsHtml says whether Body is HTML. The parameterless constructor leaves every list
 * null until one is assigned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Braranex.Aves.RemoteTasks.LegacyTools.DTOs.Requests
{
    [DataContract]
    public class MailToRequestDTO : IRequestDTO
    {
        #region DataMembers
        [DataMember]
        public bool ExecOnTerminalServerClient { get; set; }

        [DataMember]
        public bool RequestComesFromAbal { get; set; } 

        [DataMember]
        public List<string> RecipientsAddresses { get; set; }

        [DataMember]
        public List<string> CCRecipientsAddresses { get; set; }

        [DataMember]
        public List<string> BCCRecipientsAddresses { get; set; }

        [DataMember]
        public string Subject { get; set; }

        [DataMember]
        public string Body { get; set; }

        [DataMember]
        public bool BodyIsHtml { get; set; }

        #endregion
        public MailToRequestDTO() { }
    }
}
