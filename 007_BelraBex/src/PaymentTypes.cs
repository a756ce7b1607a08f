/*
 * Builds the list of payment-type accounts for an accounting export. It reads GL codes from the
 * database (payment types, and unless limited to retained credit, the commission-paid expense
 * type) into JSON objects. Under Xero those objects are returned as they are. Under other systems
 * each account is posted to the accounting web service, or reused if an earlier row already posted
 * the same GL account, and the returned ID is linked back through addLink. The result reports
 * whether every step succeeded, the returned array and any accumulated error messages.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelraBex;

namespace BelraBex {
  public partial class SdlAccountingExports {
    /// <summary>
    /// The incoming pObjList is replaced straight away, so only the Xero branch fills the returned
    /// array. Any exception is logged and yields allSaved false.
    /// </summary>
    private static async Task<(bool, JArray, string)> PaymentTypes(JArray pObjList, string pMessage, bool pRetainedCreditOnly=false) {
      pObjList = new JArray();
      bool allSaved=true;
      JObject objClass=new JObject();
      List<JObject> objList = new List<JObject>();
      string SQL="";

      try {
        using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler("")) {
          // Reader ordinals used below: 0 GLAccount, 1 description, 2 and 3 the first open mapping
          // (CloseID null) for the row's PaymentTypeID, 4 PaymentTypeID, 5 and 6 the GL account
          // type and its ID.
          SQL="SELECT GLAccount,GLAccountDescription,(SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.PaymentTypeID=GarletorGLCodes.PaymentTypeID AND GarletorPastelMappings.CloseID IS NULL),(SELECT TOP 1 GarletorPastelMappings.InternalGuid FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.PaymentTypeID=GarletorGLCodes.PaymentTypeID AND GarletorPastelMappings.CloseID IS NULL),PaymentTypeID,GLAccountType,GLAccountTypeID FROM GarletorGLCodes WITH (NOLOCK) WHERE PaymentTypeID IS NOT NULL";
          if (pRetainedCreditOnly) {
            // Narrows the query to the refund payment type only.
            SQL+=" AND PaymentTypeID="+((int)Infrastructure.Common.Constants.HardCodedPaymentTypes.Refund).ToString();
          }
          DB.CreateCommand(SQL);
          DB.SetCommandTimeout(0);

          using (var SQLdta = await DB.ExecuteReader(true)) {
            while (await SQLdta.ReadAsync()) {
              objClass=new JObject();
              objClass["Name"]=await DB.SQLGetString(SQLdta, 0);
              objClass["XeroCode"]=objClass["Name"];
              objClass["Description"]=await DB.SQLGetString(SQLdta, 1);
              objClass["BankName"]=objClass["Name"];
              objClass["Active"]=true;
              objClass["Default"]=false;
              long id=await DB.SQLGetLongId(SQLdta, 2);
              // A mapped ID that is not above zero is stored as 0.
              objClass["ID"]=id>0?id:0;
              objClass["InternalGuid"]=await DB.SQLGetGuid(SQLdta, 3);
              int paymentTypeId=await DB.SQLGetId(SQLdta, 4);
              objClass["PaymentTypeID"]=paymentTypeId;
              bool isRefund=SdlPaymentType.IsRefund(paymentTypeId);
              objClass["IsRefund"]=isRefund;

              // Category and refund handling apply only to refunds or Xero. Outside Xero, a refund
              // whose account type is empty or "bank" is cleared to IsRefund false, so it is later
              // posted as a bank account. For example, a refund row typed "Bank" goes to
              // BankAccount/Save.
              if (isRefund || GarletorCache.ActiveVenue.AccountingSystem==DatabaseHandlers.AccountingSystemTypes.Xero) {
                string glAccountType=await DB.SQLGetString(SQLdta, 5);
                int glAccountTypeId=await DB.SQLGetId(SQLdta, 6);
                if (GarletorCache.ActiveVenue.AccountingSystem==DatabaseHandlers.AccountingSystemTypes.Xero || (!string.IsNullOrEmpty(glAccountType) && glAccountType.ToLower()!="bank")) {
                  JObject cat=new JObject();
                  // A missing type ID falls back to 1 and a missing type name to "Bank".
                  cat["ID"]=(glAccountTypeId>0)?glAccountTypeId:1;
                  cat["Description"]=(!string.IsNullOrEmpty(glAccountType))?glAccountType:"Bank";
                  objClass["Category"]=cat;
                } else {
                  objClass["IsRefund"]=false;
                }
              }
              objList.Add(objClass);
            }
          }

          if (!pRetainedCreditOnly) {
            SQL="SELECT GLAccount,GLAccountDescription,(SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.ExpenseTypeID=GarletorGLCodes.ExpenseTypeID AND GarletorPastelMappings.CloseID IS NULL),(SELECT TOP 1 GarletorPastelMappings.InternalGuid FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.ExpenseTypeID=GarletorGLCodes.ExpenseTypeID AND GarletorPastelMappings.CloseID IS NULL),ExpenseTypeID FROM GarletorGLCodes WITH (NOLOCK) WHERE ExpenseTypeID IS NOT NULL AND ExpenseTypeID = "+((int)Infrastructure.Common.Constants.HardCodedExpenseTypes.ManualCommissionPaid).ToString();
            DB.CreateCommand(SQL);
            DB.SetCommandTimeout(0);
            using (var SQLdta = await DB.ExecuteReader(true)) {
              // Only the first matching commission row is read.
              if (await SQLdta.ReadAsync()) {
                int expenseTypeId=await DB.SQLGetId(SQLdta, 4);
                objClass=new JObject();
                objClass["Name"]=await DB.SQLGetString(SQLdta, 0);
                objClass["Description"]=await DB.SQLGetString(SQLdta, 1);
                objClass["BankName"]=objClass["Name"];
                objClass["XeroCode"]=objClass["Name"];
                objClass["Active"]=true;
                objClass["Default"]=false;
                objClass["CommissionPaid"]=true;
                long id=await DB.SQLGetLongId(SQLdta, 2);
                objClass["ID"]=id>0?id:0;
                objClass["InternalGuid"]=await DB.SQLGetGuid(SQLdta, 3);
                objClass["ExpenseTypeID"]=expenseTypeId;
                objList.Add(objClass);
              }
            }
          }

          if (GarletorCache.ActiveVenue.AccountingSystem==DatabaseHandlers.AccountingSystemTypes.Xero) {
            //No additional links are required
            foreach (var obj in objList) {
              pObjList.Add(obj);
            }

            allSaved=true;
          } else {
            // done remembers each GL account already posted in this run. For example, if two
            // payment types both use GL account 1000, the first is posted and recorded, and the
            // second reuses its Pastel_InternalID without posting again.
            List<AddLinkStruct> done=new List<AddLinkStruct>();
            List<JObject> codes=null;
            List<JObject> payCodes=null;
            foreach (var obj in objList) {
              string glResult="";
              var posted=done.Find(G => G.GLAccount==obj["Name"].ToString());
              // The commission object has no IsRefund field, so it is treated as a bank account.
              bool isRefund=obj["IsRefund"]!=null?(bool)obj["IsRefund"]:false;
              bool ok=true;

              // The web call is made only when no earlier row matched this GL account. A match is
              // detected by a non-empty GLAccount, and ok stays true when the call is skipped.
              if (string.IsNullOrEmpty(posted.GLAccount)) {
                if (isRefund) {
                  (ok, glResult, codes)=await getWebResponse("Account/Save", obj, glResult, 0, codes, true);
                } else {
                  (ok, glResult, payCodes)=await getWebResponse("BankAccount/Save", obj, glResult, 0, payCodes, true);
                }
              }

              if (!ok) {
                allSaved=false;
                // A message already present is not appended twice. New messages are joined by
                // newlines.
                if (!pMessage.Contains(glResult)) {
                  pMessage+=(string.IsNullOrEmpty(pMessage)?"":"\n")+glResult;
                }
              } else if (!string.IsNullOrEmpty(posted.GLAccount)) {
                var inLink=initStruct();
                inLink.UpdateFieldName="Pastel_InternalID";
                inLink.Pastel_InternalID=posted.Pastel_InternalID;
                inLink.GLAccount=obj["Name"].ToString();
                // Fields absent on the object become -1, so payment rows send ExpenseTypeID -1 and
                // the commission row sends PaymentTypeID -1.
                inLink.PaymentTypeID=obj["PaymentTypeID"]!=null?(int)obj["PaymentTypeID"]:-1;
                inLink.ExpenseTypeID=obj["ExpenseTypeID"]!=null?(int)obj["ExpenseTypeID"]:-1;

                if (!await addLink(inLink)) {
                  allSaved=false;
                }
              } else {
                // On success the response body is parsed as JSON and must carry a numeric ID.
                objClass=JObject.Parse(glResult);
                if (isRefund && codes!=null) {
                  // The saved record is added to the matching list returned by getWebResponse only
                  // if its ID is not already there.
                  if (!codes.Any(C => (long)C["ID"]==(long)objClass["ID"])) {
                    codes.Add(objClass);
                  }
                }

                if (!isRefund && payCodes!=null) {
                  if (!payCodes.Any(C => (long)C["ID"]==(long)objClass["ID"])) {
                    payCodes.Add(objClass);
                  }
                }

                var inLink=initStruct();
                inLink.UpdateFieldName="Pastel_InternalID";
                inLink.Pastel_InternalID=(long)objClass["ID"];
                inLink.GLAccount=obj["Name"].ToString();
                inLink.PaymentTypeID=obj["PaymentTypeID"]!=null?(int)obj["PaymentTypeID"]:-1;
                inLink.ExpenseTypeID=obj["ExpenseTypeID"]!=null?(int)obj["ExpenseTypeID"]:-1;
                // Recorded before linking, so later rows with the same GL account reuse this ID
                // even if addLink fails.
                done.Add(inLink);

                if (!await addLink(inLink)) {
                  allSaved=false;
                }
              }
            }
          }
        }
      } catch (Exception ex) {
        // The message is not extended here; only the log receives the exception.
        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Accounting, "", ex);
        allSaved=false;
      }

      return (allSaved, pObjList, pMessage);
    }
  }
}
