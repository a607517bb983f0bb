namespace Braranex.Aves.RemoteTasks.DTOs
{
    /// <summary>
    /// Richiesta che porta il token di autorizzazione.
    /// </summary>
    public interface IAuthenticatedRequestDTO
    {
        string AuthorizationToken { get; set; }
    }
}
