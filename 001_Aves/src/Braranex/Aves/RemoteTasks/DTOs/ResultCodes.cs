namespace Braranex.Aves.RemoteTasks.DTOs
{
    /// <summary>
    /// Codici di esito nelle intestazioni dei risultati.
    /// </summary>
    public enum ResultCodes
    {
    }
}
