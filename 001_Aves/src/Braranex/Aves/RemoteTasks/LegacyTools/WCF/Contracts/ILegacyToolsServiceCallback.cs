using System.ServiceModel;

using Braranex.Aves.RemoteTasks.LegacyTools.DTOs.Results;

namespace Braranex.Aves.RemoteTasks.LegacyTools.WCF.Contracts
{

    /// <summary>
    /// The callback interface for the Service
    /// </summary>
    /// <remarks>
    /// This interface defines the callback methods contracts used to notify
    /// clients connected to the service that a request has been processed.
    /// 
    /// <see cref="Braranex.Aves.RemoteTasks.LegacyTools.WCF.LegacyToolsServiceCallback"/> implements this interface.
    /// </remarks>
    public interface ILegacyToolsServiceCallback
    {
        /// <summary>
        /// One-way, so the service does not wait for the client to handle the notification, and
        /// exceptions thrown by the handler are not reported back to it.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnAvesHaveProcessedRequest(OnAvesHaveProcessedRequestResultDTO response);
    }
}
