/*
 * Carries the input file path in a public field, null until assigned.
 */
namespace BraraNex.Aves.ArchiviaDoc
{
    public class AppInputParameters
    {
        public string InputFilePath;

        public AppInputParameters()
        {
        }
    }
}
