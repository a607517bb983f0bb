using System;
using System.ServiceModel;

using Braranex.Aves.RemoteTasks.LegacyTools.WCF.Contracts;

namespace Braranex.Aves.RemoteTasks.LegacyTools.WCF
{
    /// <summary>
    /// Creates duplex proxies to the per-process document service and keeps each channel factory so
    /// Dispose can abort every connection it opened.
    /// </summary>
    public class ClientHostFactoryService : IDisposable
    {
        #region Public Interface
        /// <summary>
        /// Creates a connected ILegacyToolsService client.
        /// </summary>
        /// <param name="context">The <see cref="InstanceContext"/>.</param>
        /// <param name="sourceProcessName">The name of the calling process.</param>
        /// <param name="sourceProcessID">The ID of the calling process.</param>
        /// <returns>The <see cref="ILegacyToolsService"/> proxy instance.</returns>
        public ILegacyToolsService CreateLegacyToolsClient(InstanceContext context, string sourceProcessName, Int32 sourceProcessID)
        {
            if(sourceProcessName == null)
                throw new ArgumentException("The parameter 'sourceProcessName' cannot be null");
            if(sourceProcessID <= 0)
                throw new ArgumentException("The parameter 'sourceProcessID' mmust be a valid process ID");

            ILegacyToolsService result;
            try
            {
                string processID = String.Empty;

                // Only known caller names get a pipe; the match ignores case, so "wexa" and
                // "AvesNet.vshost" both qualify, and any other name yields null.
                switch (sourceProcessName.ToUpper())
                {
                    case "WEXA":
                        processID = "ABAL_" + sourceProcessID.ToString();
                        break;
                    case "AVESNET":
                    case "AVESNET.VSHOST":
                        processID = "NET_" + sourceProcessID.ToString();
                        break;
                    default:
                        // Returns null without throwing, so callers must check the result for null
                        // as well as catch the argument exceptions.
                        return null;
                }
                string namedPipeEndpoint = "LegacyTools_V1_" + processID; 
                var binding = Braranex.SDK.Net.WCF.BindingFactory.GetNamedPipeBinding(false);
                var serviceUri = Braranex.SDK.CommonsUtils.PathsUtils.CombineUrl("net.pipe://localhost/Aves/LegacyTools/v1/", processID, "");
                result = CreateDuplexHostClient<ILegacyToolsService>(serviceUri, namedPipeEndpoint, binding, context, out DuplexChannelFactory<ILegacyToolsService> factory);
                // The factory is recorded only after the channel was created; a failure before
                // this point leaves nothing in the list.
                channelFactories.Add(factory);
            }
            catch (Exception)
            {
                // Any failure while building the binding, address or channel is swallowed and
                // reported to the caller as a null proxy.
                result = null;
            }
            return result;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Generic method that creates a WCF channel which allows to send and recieve messages.
        /// </summary>
        /// <typeparam name="T">The service interface that describes the service operations and callback operations.</typeparam>
        /// <param name="serviceUri">The Uri where the remote service is hosted.</param>
        /// <param name="endPointName">The endpoint name --> must also be specified in the host config.</param>
        /// <param name="binding">The binding used to communicate with the service.</param>
        /// <param name="ctx">The <see cref="InstanceContext"/>.</param>
        /// <param name="channelFactory"> The channelFactory --> We need to remember this to be able to close the connection.</param>
        /// <returns>The channel used to communicate with the service.</returns>
        private static T CreateDuplexHostClient<T>(string serviceUri, string endPointName, System.ServiceModel.Channels.Binding binding, InstanceContext ctx, out DuplexChannelFactory<T> channelFactory)
        {
            // Remove trailing whitespace and slashes; a single slash is added before the endpoint name.
            serviceUri = serviceUri.TrimEnd().TrimEnd(new[] { '/' });

            // Contruct client proxy.
            DuplexChannelFactory<T> factory = new DuplexChannelFactory<T>(ctx, binding, new EndpointAddress(serviceUri + "/" + endPointName));
            // CreateChannel does not contact the service, so a missing or unreachable pipe
            // surfaces on the first operation call.
            T client = factory.CreateChannel();

            // Remember channel factory to be able to close the connection.
            channelFactory = factory;

            return (client);
        }
        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Abort is used rather than Close, so pending calls are cut off and Dispose never
                // waits on the service.
                foreach (var it in channelFactories)
                    if (it != null)
                        it.Abort();
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Privates
        private System.Collections.Generic.List<ChannelFactory<ILegacyToolsService>> channelFactories = new System.Collections.Generic.List<ChannelFactory<ILegacyToolsService>>();
        #endregion

    }
}
