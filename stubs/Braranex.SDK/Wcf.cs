// Stand-in: sostituisce Braranex.SDK.Net.WCF e Braranex.SDK.CommonsUtils dell'SDK del produttore.
// Solo i membri chiamati da ClientHostFactoryService.
using System.ServiceModel;

namespace Braranex.SDK.Net.WCF
{
    public static class BindingFactory
    {
        /// <summary>
        /// Binding a named pipe, con la sicurezza di trasporto solo se richiesta.
        /// </summary>
        public static NetNamedPipeBinding GetNamedPipeBinding(bool secure)
        {
            return new NetNamedPipeBinding(secure ? NetNamedPipeSecurityMode.Transport : NetNamedPipeSecurityMode.None);
        }
    }
}

namespace Braranex.SDK.CommonsUtils
{
    public static class PathsUtils
    {
        /// <summary>
        /// Unisce le parti di un indirizzo con una sola "/" fra l'una e l'altra.
        /// </summary>
        public static string CombineUrl(string baseUrl, string path, string lastPath)
        {
            return baseUrl.TrimEnd('/') + "/" + path.Trim('/') + "/" + lastPath.TrimStart('/');
        }
    }
}
