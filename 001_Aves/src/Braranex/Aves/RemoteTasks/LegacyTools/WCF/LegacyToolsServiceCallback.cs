/*
 * Takes the one-way notifications the service pushes back over the duplex channel and hands each
 * one to the handler given to the constructor, wrapped in an EventArgs. Turning off
 * UseSynchronizationContext means WCF does not marshal these calls onto the creating thread's
 * synchronization context.
 */
using System;

using Braranex.Aves.RemoteTasks.LegacyTools.DTOs.Results;
using Braranex.Aves.RemoteTasks.LegacyTools.WCF.Contracts;

namespace Braranex.Aves.RemoteTasks.LegacyTools.WCF
{

    /// <summary>
    /// The callback class, implementing the methods defined as callback methods
    /// </summary>
    [System.ServiceModel.CallbackBehaviorAttribute(UseSynchronizationContext = false)]
    public class LegacyToolsServiceCallback : ILegacyToolsServiceCallback
    {
        public System.EventHandler<OnAvesHaveProcessedRequestArgs> _OnAvesHaveProcessedRequestHandler;
        /// <summary>
        /// A null handler is accepted; notifications are then silently dropped.
        /// </summary>
        public LegacyToolsServiceCallback(System.EventHandler<OnAvesHaveProcessedRequestArgs> onAvesHaveProcessedRequestHandler) => _OnAvesHaveProcessedRequestHandler = onAvesHaveProcessedRequestHandler;

        public void OnAvesHaveProcessedRequest(OnAvesHaveProcessedRequestResultDTO response)
        {
            // Reading the public field into a local once means a reassignment between the null
            // check and the call cannot cause a null invocation.
            System.EventHandler<OnAvesHaveProcessedRequestArgs> handler = _OnAvesHaveProcessedRequestHandler;
            // The sender is always null, so handlers must take everything from the args.
            if (handler != null)
                handler(null, new OnAvesHaveProcessedRequestArgs(response));
        }

        public class OnAvesHaveProcessedRequestArgs : EventArgs
        {
            private OnAvesHaveProcessedRequestResultDTO _Result;
            public OnAvesHaveProcessedRequestResultDTO Result => _Result;

            public OnAvesHaveProcessedRequestArgs(OnAvesHaveProcessedRequestResultDTO result) => _Result = result;
        }
    }
}
