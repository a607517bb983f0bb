/*
 * Defines an exception type that only passes its message to System.Exception.
 */
using System;

namespace BraraNex.Aves.ArchiviaDoc
{
    public class ManagedAppException : System.Exception
    {
        public ManagedAppException(string message) : base(message)
        {
         
        }
    }
}
