/*
 * Data contract that says who a request comes from and where it runs: the user, the machine, the
 * calling application and its version, and two customer identifiers. Every property is a
 * DataMember, so all six are serialized.
 */
using System.ServiceModel;
using System.Runtime.Serialization;

namespace Braranex.Aves.RemoteTasks.DTOs
{
    [DataContract]
    public class AuthenticationContextDTO
    {
        [DataMember]
        public string FullUserName { get; set; }
        [DataMember]
        public string FullMachineName { get; set; }
        [DataMember]
        public string ApplicationName{ get; set; }
        [DataMember]
        public string ApplicationVersion { get; set; }
        [DataMember]
        public string PrimaryCustomerIdentifier { get; set; }
        [DataMember]
        public string SecondaryCustomerIdentifier { get; set; }

        public AuthenticationContextDTO() { }
        /// <summary>
        /// Maps parameters onto properties with different names: sourceApplication goes to
        /// ApplicationName, sourceApplicationVersion to ApplicationVersion, and
        /// customerMainIdentifier and customerSecondaryIdentifier go to the Primary and Secondary
        /// customer identifiers.
        /// </summary>
        public AuthenticationContextDTO(
            string fullUserName,
            string fullMachineName,
            string sourceApplication,
            string sourceApplicationVersion,
            string customerMainIdentifier,
            string customerSecondaryIdentifier
            )
        {
            this.FullUserName = fullUserName;
            this.FullMachineName = fullMachineName;
            this.ApplicationName = sourceApplication;
            this.ApplicationVersion = sourceApplicationVersion;
            this.PrimaryCustomerIdentifier = customerMainIdentifier;
            this.SecondaryCustomerIdentifier = customerSecondaryIdentifier;
        }
    }
}
