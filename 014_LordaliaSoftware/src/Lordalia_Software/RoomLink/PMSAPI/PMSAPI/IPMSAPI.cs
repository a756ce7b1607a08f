/*
 * WCF REST contract in which each operation is reached by an HTTP verb and a URI template under
 * the service's base address, with JSON going in and out. Reads use GET. Postings use POST with a
 * bare body, so the body is the parameter itself, with no wrapper object around it. Several
 * operations take and return JSON text as plain strings, which means their content is parsed by
 * the implementation rather than by WCF.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Infrastructure.Common.Structs;

namespace PMSAPI
{
    /// <summary>
    /// The PMS API that the Server hosts (WebHttpBinding, http://machine:port/PMSAPI/WEB/&lt;operation&gt;): guest and
    /// account lookups and the postings of outside systems (POS, spa), in JSON.
    /// </summary>
    [ServiceContract]
    public interface IPMSAPI
    {
        /// <summary>
        /// Answers OPTIONS requests sent to the base address itself.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "OPTIONS", UriTemplate = "")]
        void GetOptions();

        /// <summary>
        /// Catches OPTIONS sent to any one-segment path, such as OPTIONS …/SaveBatch, with e set to
        /// that segment.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "OPTIONS", UriTemplate = "{e}")]
        void GetOptions1(string e);

        [OperationContract]
        [FaultContract(typeof(ApplicationException))]
        [WebGet(UriTemplate = "GetGuests?pDate={pDate}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<APIInfo> GetGuests(DateTime pDate);

        [OperationContract]
        [FaultContract(typeof(ApplicationException))]
        [WebGet(UriTemplate = "GetInHouseGuests", ResponseFormat = WebMessageFormat.Json)]
        string GetInHouseGuests();

        [OperationContract]
        [FaultContract(typeof(ApplicationException))]
        [WebGet(UriTemplate = "GetDebtorAccounts", ResponseFormat = WebMessageFormat.Json)]
        string GetDebtorAccounts();

        [OperationContract]
        [FaultContract(typeof(ApplicationException))]
        [WebGet(UriTemplate = "GetPaymentTypes", ResponseFormat = WebMessageFormat.Json)]
        string GetPaymentTypes();

        [OperationContract]
        [FaultContract(typeof(ApplicationException))]
        [WebGet(UriTemplate = "GetVersion", ResponseFormat = WebMessageFormat.Json)]
        string GetVersion();

        [OperationContract]
        [FaultContract(typeof(ApplicationException))]
        [WebInvoke(Method = "POST", UriTemplate = "SaveBatch", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string SaveBatch(string pData);

        [OperationContract]
        [FaultContract(typeof(ApplicationException))]
        [WebInvoke(Method = "POST", UriTemplate = "ReverseBatch", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string ReverseBatch(string pData);

        [OperationContract]
        [FaultContract(typeof(ApplicationException))]
        [WebInvoke(Method = "POST", UriTemplate = "SaveGuestTransactionSummarised", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string SaveGuestTransactionSummarised(string pData);

        [OperationContract]
        [FaultContract(typeof(ApplicationException))]
        [WebInvoke(Method = "POST", UriTemplate = "SaveAccountTransactionSummarised", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string SaveAccountTransactionSummarised(string pData);

        [OperationContract]
        [FaultContract(typeof(ApplicationException))]
        [WebInvoke(Method = "POST", UriTemplate = "SearchGuests", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<APIInfo> SearchGuests(APIInfo pInfo);

        [OperationContract]
        [FaultContract(typeof(ApplicationException))]
        [WebInvoke(Method = "POST", UriTemplate = "SaveGuests", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool SaveGuests(List<APIInfo> pInfoList);
    }
}
