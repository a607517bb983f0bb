/*
 * Defines the data-contract request for removing a client task and its matching result, which
 * carries only a result header. The request implements IAuthenticatedRequestDTO, so it carries an
 * authorization token alongside the ID of the task to remove.
 */
namespace Braranex.Aves.RemoteTasks.DTOs.Requests
{
  using System.Runtime.Serialization;

  [DataContract]
  public class RemoveClientTaskDTO
    : IAuthenticatedRequestDTO
  {
    #region Properties

    [DataMember]
    public string AuthorizationToken { get; set; }

    [DataMember]
    public string TaskID { get; set; }

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Leaves both properties null until they are set.
    /// </summary>
    public RemoveClientTaskDTO()
    { }

    public RemoveClientTaskDTO(string authorizationToken
                              , string taskID)
    {
      this.AuthorizationToken = authorizationToken;
      this.TaskID = taskID;
    }

    #endregion Constructors
  }
}

namespace Braranex.Aves.RemoteTasks.DTOs.Results
{
  using System.Runtime.Serialization;

  #region Results

  [DataContract]
  public class RemoveClientTaskResultDTO
  {
    #region Properties

    [DataMember]
    public ResultHeaderDTO Header { get; set; }

    #endregion Properties

    #region Constructors

    public RemoveClientTaskResultDTO()
    { }

    /// <summary>
    /// Builds the header from the code alone, passing null as the header's second argument.
    /// </summary>
    public RemoveClientTaskResultDTO(ResultCodes resultCode)
      => this.Header = new ResultHeaderDTO(resultCode, null);

    public RemoveClientTaskResultDTO(ResultHeaderDTO header)
      => this.Header = header;

    #endregion Constructors
  }

  #endregion Results
}
