using System.ServiceModel;
using System.ServiceModel.Web;

using Braranex.Aves.RemoteTasks.LegacyTools.DTOs.Requests;
using Braranex.Aves.RemoteTasks.LegacyTools.DTOs.Results;

namespace Braranex.Aves.RemoteTasks.LegacyTools.WCF.Contracts
{
    /// <summary>
    /// This interface exposes the operations of the service.
    /// </summary>
    /// <remarks>
    /// It uses the ILegacyToolsServiceCallback as its callback interface.
    /// </remarks>
    [ServiceContract(CallbackContract = typeof(ILegacyToolsServiceCallback), SessionMode = System.ServiceModel.SessionMode.Required)]
    public interface ILegacyToolsService
    {
        /// <summary>
        /// Archives a given document from within a legacy process.
        /// </summary>
        /// <param name="request">The archiviation request DTO</param>
        /// <returns>The archiviation legacy request result.</returns>
        [OperationContract]
        [WebInvoke()]
        LegacyRequestResultDTO ArchiveDocument(ArchiviationRequestDTO request);

        /// <summary>
        /// Prints a given document from within a legacy process.
        /// </summary>
        /// <param name="request">The print document request DTO</param>
        /// <returns>The print legacy request result.</returns>
        [OperationContract]
        [WebInvoke()]
        LegacyRequestResultDTO PrintDocument(PrintDocumentRequestDTO request);

        /// <summary>
        /// Transfers files from within a legacy process.
        /// </summary>
        /// <param name="request">The transfer file request DTO</param>
        /// <returns>The transfer legacy request result.</returns>
        [OperationContract]
        [WebInvoke()]
        LegacyRequestResultDTO TransferFiles(TransferFileRequestDTO request);

        /// <summary>
        /// Sends a mail from within a legacy process.
        /// </summary>
        /// <param name="request">The send mail request DTO</param>
        /// <returns>The send mail legacy request result.</returns>
        [OperationContract]
        [WebInvoke()]
        LegacyRequestResultDTO SendMail(MailToRequestDTO request);
    }
}
