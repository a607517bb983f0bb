using System;

namespace Braranex.Aves.RemoteTasks.LegacyTools.Utils
{
    /// <summary>
    /// Nessun file di input valido fra gli argomenti.
    /// </summary>
    public class LegacyToolInputFileNotFoundException : Exception
    {
        public LegacyToolInputFileNotFoundException() : base("Il file di input specificato non esiste") { }
    }
}
