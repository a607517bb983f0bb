/*
 * Data contract holding a username and a password that the caller has already encrypted; the class
 * stores and serializes both strings as given and does no encryption itself.
 */
using System.ServiceModel;
using System.Runtime.Serialization;

namespace Braranex.Aves.RemoteTasks.DTOs
{
    [DataContract]
    public class AuthenticationDataDTO
    {
        [DataMember]
        public string EncryptedUsername { get; set; }
        [DataMember]
        public string EncryptedPassword { get; set; }


        public AuthenticationDataDTO() { }
        public AuthenticationDataDTO(string encryptedUsername, string encryptedPassword) 
        {
            this.EncryptedUsername = encryptedUsername;
            this.EncryptedPassword = encryptedPassword;
        }
    }
}
