/*
 * Lists outcome codes for a server task, with zero for success and negative values for failures.
 */
namespace Braranex.Aves.RemoteTasks.DTOs
{

  public enum ServerTaskExcutionResults
  {
    OK = 0,
    UnknownError = -1,
    ModuleError = -100,
  }
}
