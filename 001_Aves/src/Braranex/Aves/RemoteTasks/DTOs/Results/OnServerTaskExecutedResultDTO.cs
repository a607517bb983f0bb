/*
 * Reports the outcome of a server-side task run as a data contract, pairing the task's ID with a
 * ServerTaskExcutionResults code.
 */
namespace Braranex.Aves.RemoteTasks.DTOs.Results
{
  using System.Runtime.Serialization;

  [DataContract]
  public class OnServerTaskExecutedResultDTO
  {
    #region Properties

    [DataMember]
    public string TaskID { get; set; }

    [DataMember]
    public ServerTaskExcutionResults ResultCode { get; set; }

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Leaves TaskID null and ResultCode at OK, the enum's zero value.
    /// </summary>
    public OnServerTaskExecutedResultDTO()
    { }

    public OnServerTaskExecutedResultDTO(string taskId
                                        , ServerTaskExcutionResults resultCode)
    {
      this.TaskID = taskId;
      this.ResultCode = resultCode;
    }

    #endregion Constructors
  }
}
