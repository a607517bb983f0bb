namespace Braranex.Aves.RemoteTasks.DTOs
{
    /// <summary>
    /// Stato di esecuzione di un task del client.
    /// </summary>
    public enum TaskExecutionStatus
    {
    }
}
