namespace Braranex.Aves.RemoteTasks.LegacyTools.DTOs.Requests
{
    /// <summary>
    /// Tipo comune delle richieste dei LegacyTools ad Aves.
    /// </summary>
    public interface IRequestDTO
    {
    }
}
