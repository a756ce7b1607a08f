using Infrastructure.Common.Enums;

namespace BelraBex.Point_Of_Sale.Controllers
{
    /// <summary>
    /// The licensed applications (ShAppTypes) that TransactionsController.TransferPOSTransToRoom checks with Devices.MayExecuteApp
    /// to tell a conference venue: mailing a POS tab's documents is the conference management system's, the transaction report
    /// the back office's.
    /// </summary>
    public enum EAppsController
    {
        attachdocumentstoemailfrompostab = ShAppTypes.ConferenceManagement,
        transactionreport = ShAppTypes.BackOffice,
    }
}
