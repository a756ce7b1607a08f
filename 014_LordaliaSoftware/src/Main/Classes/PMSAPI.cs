/*
 * Bridges a point-of-sale terminal and the property system. Delimited transaction strings (fields
 * split on ';' or ',') are parsed into NewTranStruct or OldTranStruct, the posting target is
 * resolved to a guest folio, an account or cash, and a transaction model with user, amount and tax
 * is built and handed to Legacy2API.SaveInterface. The public save* wrappers only choose a parser
 * and the flags passed to saveTran. Instance fields carry the active venue, POS product setup and
 * the last reservation and transaction loaded. Per-instance receipt lists stop the same receipt
 * from being posted twice through saveTran.
 */
using System;

namespace PMSAPI
{
	public class APIFunctions
	{
		/// <summary>
		/// Reservation most recently loaded. The constructor loads it with -1, and
		/// addGuestTransaction and the GST branch of saveTran overwrite it.
		/// </summary>
		private  Infrastructure.Common.Models.SdhReservationModel mRes;
		/// <summary>
		/// Transaction being built. Each save path replaces it, first with a new or loaded model
		/// and then with the model SaveInterface returns.
		/// </summary>
		private Infrastructure.Common.Models.SdhTransactionModel mTran;
		/// <summary>
		/// Set by the field initializer before the constructor body runs. Its InterfaceUserID is
		/// the fallback user for every posting.
		/// </summary>
		private Infrastructure.Common.Models.SdlVenueInfoModel mActiveVenue = JalvaVel.Legacy2API.GetActiveVenue();
		/// <summary>
		/// Its ProductID drives the product and tax lookups in the old-format add methods.
		/// </summary>
		private Infrastructure.Common.Models.POSInteraceInfoModel mPosInfo;

		/// <summary>
		/// Because the event is static, every instance shares one subscriber list. doException
		/// raises it with the exception's message when one is given, otherwise with the passed
		/// text.
		/// </summary>
		public delegate void delOnException(string exMsg);   
		public static event delOnException evOnException; 

		/// <summary>
		/// Filled by getNewTranDetails, getNewExpTranDetails and getPayDetails. Product holds
		/// product text, an expense name or a numeric payment type ID depending on which parser
		/// built it.
		/// </summary>
		public struct NewTranStruct       
		{         
			public string GstRef; 
			public string AccRef;        
			public string Date; 
			public string Time;       
			public string Receipt;
			public string TermNo;         
			public decimal ExclVAT;       
			public decimal VAT;        
			public int Split;    
			public string WaiterName;        
			public string Product;    
		}             
		/// <summary>
		/// Used by addGuestTransaction and addAccountTransaction. Unlike NewTranStruct it carries a
		/// Tip that is added into the posted amount.
		/// </summary>
		public struct OldTranStruct       
		{         
			public string Reference;        
			public string Date; 
			public string Time;      
			public string Receipt;        
			public string TermNo;       
			public decimal ExclVAT;      
			public decimal VAT;      
			public int Split;      
			public decimal Tip;        
		} 

        /// <summary>
        /// Receipts that receiptExist found already stored. saveTran rejects any receipt in this
        /// list, and nothing in this class removes entries.
        /// </summary>
        public System.Collections.Generic.List<string> mReceiptExist = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Receipts already queried. A receipt is looked up only the first time it is seen, so its
        /// stored answer is not refreshed within one instance.
        /// </summary>
        public System.Collections.Generic.List<string> mReceiptChecked = new System.Collections.Generic.List<string>();

		#region "Interface Methods"
		/// <summary>
		/// mPosInfo must be loaded here before either add*Transaction method runs, since both read
		/// its ProductID.
		/// </summary>
		public  APIFunctions()
		{
			// Constructor
            mRes = JalvaVel.Legacy2API.GetReservation(-1);
			mTran = JalvaVel.Legacy2API.LoadTransaction(Infrastructure.Common.Enums.TransactionTypes.POSCharge);
			mPosInfo = JalvaVel.Legacy2API.LoadPOSInterfaceInfo();
		}
		public string GetGuests()
		{
            // Passes the cache's ActiveVenueActiveOutsInPOS setting straight through and returns
            // the formatted string unchanged.
            return JalvaVel.Legacy2API.GetPMSAPIInhouseGuests(JalvaVel.Cache.ActiveVenueActiveOutsInPOS);
		}

		/// <summary>
		/// Builds "&lt;PAYMENTS&gt;id,name,id,name&lt;EOF&gt;". For example, types 1 "Cash" and 2
		/// "Card" give "&lt;PAYMENTS&gt;1,Cash,2,Card&lt;EOF&gt;", and a null cache gives
		/// "&lt;PAYMENTS&gt;&lt;EOF&gt;".
		/// </summary>
		public string getPaymentTypes()
		{
			var mStr = new System.Text.StringBuilder();
			mStr.Append("<PAYMENTS>");
            if (JalvaVel.Cache.Payments != null)
            {
                foreach (Infrastructure.Common.Models.SdlPaymentTypeModel pt in JalvaVel.Cache.Payments)
                {
                    mStr.Append(pt.PaymentTypeID.ToString() + "," + pt.Name.Trim() + ",");
                }
            }

			// "<PAYMENTS>" is exactly 10 characters, so the length exceeds 10 only when at least
			// one pair was appended. That pair's trailing comma is then dropped.
			if (mStr.Length > 10)
				mStr.Length = mStr.Length - 1;


            mStr.Append("<EOF>");

			return mStr.ToString();
		}

		/// <summary>
		/// Returns true only if every &lt;CASPAY&gt;…&lt;CASPAYEOF&gt; block names a payment type
		/// ID present in the cache. It also returns true when there are no blocks. Null or empty
		/// input, a null cache, any unknown ID or any parse error gives false.
		/// </summary>
		public bool paymentExist(string pData)
		{
            if (pData == null) return false;
            if (pData.Length <= 0) return false;
            if (JalvaVel.Cache.Payments == null) return false;
			try
			{
                while (pData.ToUpper().Trim().Contains("<CASPAY>"))
                {
                    // Cuts from the start tag up to the end tag and re-appends the end tag so
                    // Replace removes the whole block. For "x<CASPAY>3;…<CASPAYEOF>y", pData
                    // becomes "xy" and the loop advances. A missing end tag makes the Substring
                    // length negative, which throws and is caught below.
                    string mTran = pData.Substring(pData.IndexOf("<CASPAY>"), pData.IndexOf("<CASPAYEOF>") - pData.IndexOf("<CASPAY>")) + "<CASPAYEOF>";
                    pData = pData.Replace(mTran, "");
                    mTran = mTran.Replace("<CASPAY>", "");
                    mTran = mTran.Replace("<CASPAYEOF>", "");
                    NewTranStruct tranStruct = this.getPayDetails(mTran);

                    bool paymentFound = false;
                    // Product comes from field 0 of the block. Non-numeric text throws here and
                    // ends in the catch returning false.
                    int paymentTypeID = Convert.ToInt32(tranStruct.Product);
                    foreach (Infrastructure.Common.Models.SdlPaymentTypeModel pt in JalvaVel.Cache.Payments)
                    {
                        if (pt.PaymentTypeID == paymentTypeID)
                        {
                            paymentFound = true;
                            break;
                        }
                    }

                    if (!paymentFound) return false;
                }
			}
			catch (Exception ex)
			{
                Logging.CustomLogger.CreateLog(JalvaVel.Cache.ActiveVenueID, Infrastructure.Common.Enums.LordaliaLogType.POSInterface, "", ex, false, Infrastructure.Common.Enums.LordaliaLogCategory.UserException);
				return false;
			}
			return true;
		}

		public string getAccounts()
		{
            return JalvaVel.Legacy2API.GetPMSAPIAccountsString();
		}

		/// <summary>
		/// Old-format guest posting. folio is set to the original reference before any group remap.
		/// A receipt already recorded today counts as success without saving. A non-numeric
		/// Reference throws from Convert here, with no catch in this method.
		/// </summary>
		public bool addGuestTransaction(OldTranStruct tranStruct, out string folio)
		{
			folio = tranStruct.Reference;
			if (this.dailyReceiptExist(tranStruct.Receipt))
				return true;

            mRes = JalvaVel.Legacy2API.GetReservation(Convert.ToInt32(tranStruct.Reference));

			if (mRes.Saved)
			{
                // A split bill on a group reservation posts to the group folio instead. The folio
                // out value still reports the original reference.
                if (mRes.GroupReservationFolio > 0 && tranStruct.Split != 0)
                {
                    tranStruct.Reference = mRes.GroupReservationFolio.ToString();
                }

				 // The amount includes the tip. For example, ExclVAT 100, VAT 15 and Tip 10 post
				 // 125.
				 mTran = new Infrastructure.Common.Models.SdhTransactionModel(JalvaVel.Cache.ActiveVenueID, Infrastructure.Common.Enums.TransactionTypes.POSCharge){
                    UserID = mActiveVenue.InterfaceUserID,
                    DateEffective = System.DateTime.Now,
                    Comments = tranStruct.Receipt + " - " + System.DateTime.Now.ToString(),
					Amount = tranStruct.ExclVAT + tranStruct.VAT + tranStruct.Tip,
					ConfResID = mRes.ConfResID,
					POSReceipt = tranStruct.Receipt,
				 };


                // Only the first tax entry is considered, and only if it is active. The tax is
                // computed on the full amount, tip included.
                System.Collections.Generic.List<Infrastructure.Common.Structs.TaxInfo> mTaxInfos = JalvaVel.Legacy2API.GetTaxInfos(JalvaVel.Cache.GetProductTypeID(mPosInfo.ProductID),-1,true);
                if(mTaxInfos!=null)
                {
                    for(int i=0;i<mTaxInfos.Count;i++)
                    {
                        if(mTaxInfos[i].mIsActive && i==0)
                        {
                            if(mTaxInfos[i].mIsActive)
                            {
                                mTran.Tax1ID = mTaxInfos[i].mTaxID;
                                mTran.Tax1 = JalvaVel.Cache.CalculateTax(mTran.Amount,mTaxInfos[i].mTaxID);
                                mTran.Tax1Perc = mTaxInfos[i].mPercentage;
                            }
                        }
                    }
                }


				 // The reference, possibly remapped to the group folio, goes in as the reservation
				 // argument, and the reservation's AgentID goes in as the account. Success is read
				 // from Saved on the returned model.
				 mTran = JalvaVel.Legacy2API.SaveInterface(mTran, mRes.AgentID, Convert.ToInt32(tranStruct.Reference), mPosInfo.ProductID, -1, -1, -1, false, JalvaVel.Cache.ActiveVenueInterfaceUserID);
			 	if (mTran.Saved)
				     return true;
			}
			return false;
		}

		/// <summary>
		/// Old-format account posting. It mirrors addGuestTransaction but resolves an account
		/// number, logs any exception and returns false.
		/// </summary>
		public bool addAccountTransaction(OldTranStruct tranStruct, out string accNum)
		{
			accNum = tranStruct.Reference.Trim();
			if (this.dailyReceiptExist(tranStruct.Receipt))
				return true;

			int accID = -1;
			bool retVal = false;

			try
			{
				accID = this.getAccountID(accNum);

				// Only a positive account ID proceeds. Otherwise false is returned without saving.
				if (accID > 0)
				{
					mTran = new Infrastructure.Common.Models.SdhTransactionModel(JalvaVel.Cache.ActiveVenueID, Infrastructure.Common.Enums.TransactionTypes.POSCharge ){
                        UserID = mActiveVenue.InterfaceUserID, 
                        DateEffective = System.DateTime.Now,
						Comments = tranStruct.Receipt + " - " + System.DateTime.Now.ToString(), 
                        Amount = tranStruct.ExclVAT + tranStruct.VAT + tranStruct.Tip,
						POSReceipt = tranStruct.Receipt,
					};

                    System.Collections.Generic.List<Infrastructure.Common.Structs.TaxInfo> mTaxInfos = JalvaVel.Legacy2API.GetTaxInfos(JalvaVel.Cache.GetProductTypeID(mPosInfo.ProductID), -1, true);
                    if (mTaxInfos != null)
                    {
                        for (int i = 0; i < mTaxInfos.Count; i++)
                        {
                            if (mTaxInfos[i].mIsActive && i == 0)
                            {
                                if (mTaxInfos[i].mIsActive)
                                {
                                    mTran.Tax1ID = mTaxInfos[i].mTaxID;
                                    mTran.Tax1 = JalvaVel.Cache.CalculateTax(mTran.Amount, mTaxInfos[i].mTaxID);
                                    mTran.Tax1Perc = mTaxInfos[i].mPercentage;
                                }
                            }
                        }
                    }


					 mTran = JalvaVel.Legacy2API.SaveInterface(mTran, accID, -1, mPosInfo.ProductID, -1, -1, -1, false, JalvaVel.Cache.ActiveVenueInterfaceUserID);
					if (mTran.Saved)
					{
						retVal = true;
					}
				}
			}
			catch (Exception ex)
			{
                Logging.CustomLogger.CreateLog(JalvaVel.Cache.ActiveVenueID, Infrastructure.Common.Enums.LordaliaLogType.POSInterface, "", ex, false, Infrastructure.Common.Enums.LordaliaLogCategory.UserException); 
				retVal = false;
			}
			return retVal;
		}
		#endregion


		private int getAccountID(string accNum)
		{
            return JalvaVel.Legacy2API.GetAccountID(accNum);
		}
		/// <summary>
		/// Expected layout: 0 reference, 3 receipt, 4 excl. VAT, 5 VAT, 7 tip, 8 terminal, optional
		/// 9 split. At least 9 fields are required. Fields 1, 2 and 6 are ignored, and date and
		/// time come from the clock. Example: "1203;a;b;R55;100.00;15.00;c;10.00;T1;1" gives
		/// Reference 1203, Receipt R55, 100/15/10, TermNo T1, Split 1.
		/// </summary>
		public OldTranStruct getOldTranDetails(string tranString)
		{
			OldTranStruct tranStruct;
			string[] ar = tranString.Split(new[] { ';', ',' });
			tranStruct.Reference = ar[0].Trim();
			tranStruct.Date = DateTime.Now.ToShortDateString();
			tranStruct.Time = DateTime.Now.ToShortTimeString();
			tranStruct.Receipt = ar[3].Trim();
			// Parsed with the current culture. Because ',' also splits fields, an amount written
			// with a decimal comma would shift every later field.
			tranStruct.ExclVAT = Convert.ToDecimal(ar[4]);
			tranStruct.VAT = Convert.ToDecimal(ar[5]);
			tranStruct.Tip = Convert.ToDecimal(ar[7]);
			tranStruct.TermNo = ar[8].Trim();
			tranStruct.Split = 0;
			if (ar.Length >= 10 && ar[9].Length > 0)
				tranStruct.Split = Convert.ToInt32(ar[9]);
			return tranStruct;
		}

		/// <summary>
		/// Expected layout: 0 reference (copied to both GstRef and AccRef), 3 receipt, 4 excl. VAT,
		/// 5 VAT, 6 terminal, 7 split, 8 waiter, 9 product code, 10 product text. At least 11
		/// fields are needed.
		/// </summary>
		public NewTranStruct getNewTranDetails(string tranString)
		{
			NewTranStruct tranStruct = default(NewTranStruct);
			string[] ar = tranString.Split(new[] { ';', ',' });
			tranStruct.GstRef = ar[0].Trim();
			tranStruct.AccRef = ar[0].Trim();
			tranStruct.Date = DateTime.Now.ToShortDateString();
			tranStruct.Time = DateTime.Now.ToShortTimeString();
			tranStruct.Receipt = ar[3].Trim();
			try
			{
				// Invariant culture is tried first. On any failure both amounts are re-parsed with
				// the current culture, and a value that fails that too becomes 0.
				tranStruct.ExclVAT = Convert.ToDecimal(ar[4], System.Globalization.CultureInfo.InvariantCulture );
				tranStruct.VAT = Convert.ToDecimal(ar[5], System.Globalization.CultureInfo.InvariantCulture);
			}
			catch
			{
				decimal.TryParse(ar[4], out tranStruct.ExclVAT);
				decimal.TryParse(ar[5], out tranStruct.VAT);
			}
			tranStruct.TermNo = ar[6].Trim();
			tranStruct.Split = Convert.ToInt32(ar[7]);
			tranStruct.WaiterName = ar[8].Trim();
			// Code and text are joined, so "12" and "Burger" give "12 - Burger". saveTran's spa
			// case therefore needs field 9 "0" with field 10 empty.
			tranStruct.Product = (ar[9].Trim().Length > 0) ? ar[9].Trim() : "";
			tranStruct.Product += (ar[10].Trim().Length > 0) ? (" - " + ar[10].Trim()) : "";
			return tranStruct;
		}

		/// <summary>
		/// Same layout as getNewTranDetails, but amounts are parsed with the current culture and no
		/// fallback. The joined Product is later looked up as an expense type.
		/// </summary>
		public NewTranStruct getNewExpTranDetails(string tranString)
		{
			NewTranStruct tranStruct = default(NewTranStruct);
			string[] ar = tranString.Split(new[] { ';', ',' });
			tranStruct.GstRef = ar[0].Trim();
			tranStruct.AccRef = ar[0].Trim();
			tranStruct.Date = DateTime.Now.ToShortDateString();
			tranStruct.Time = DateTime.Now.ToShortTimeString();
			tranStruct.Receipt = ar[3].Trim();
			tranStruct.ExclVAT = Convert.ToDecimal(ar[4]);
			tranStruct.VAT = Convert.ToDecimal(ar[5]);
			tranStruct.TermNo = ar[6].Trim();
			tranStruct.Split = Convert.ToInt32(ar[7]);
			tranStruct.WaiterName = ar[8].Trim();
			tranStruct.Product = (ar[9].Trim().Length > 0) ? ar[9].Trim() : "";
			tranStruct.Product += (ar[10].Trim().Length > 0) ? (" - " + ar[10].Trim()) : "";
			return tranStruct;
		}
		/// <summary>
		/// Payment layout: 0 payment type ID (into Product), 3 receipt, 4 terminal, 5 amount (into
		/// ExclVAT), 6 waiter, optional 7 reference for both GstRef and AccRef. VAT and Split are
		/// fixed at 0, and at least 7 fields are required.
		/// </summary>
		public NewTranStruct getPayDetails(string tranString)
		{
			NewTranStruct tranStruct = default(NewTranStruct);
			string[] ar = tranString.Split(new[] { ';', ',' });
			tranStruct.GstRef = "";
			tranStruct.AccRef = "";
			tranStruct.Date = DateTime.Now.ToShortDateString();
			tranStruct.Time = DateTime.Now.ToShortTimeString();
			tranStruct.Receipt = ar[3].Trim();
			tranStruct.ExclVAT = Convert.ToDecimal(ar[5]);
			tranStruct.VAT = 0;
			tranStruct.TermNo = ar[4].Trim();
			tranStruct.Split = 0;
			tranStruct.WaiterName = ar[6].Trim();
			tranStruct.Product = ar[0].Trim();
			if (ar.Length > 7)
			{
				tranStruct.GstRef = ar[7].Trim();
				tranStruct.AccRef = ar[7].Trim();
			}
			return tranStruct;
		}
		/// <summary>
		/// Each wrapper picks the parser and passes the target (GST, ACC or CAS) plus the tip,
		/// payment and expense flags. Expense variants use getNewExpTranDetails.
		/// </summary>
		public bool saveGSTExpTran(string tranText, ref string errorText)
		{
			var tranStruct = getNewExpTranDetails(tranText);
			return this.saveTran(tranStruct, "GST", false, false, ref errorText, true);
		}
		public bool saveACCExpTran(string tranText, ref string errorText)
		{
			var tranStruct = getNewExpTranDetails(tranText);
			return this.saveTran(tranStruct, "ACC", false, false, ref errorText, true);
		}
		public bool saveCASExpTran(string tranText, ref string errorText)
		{
			var tranStruct = getNewExpTranDetails(tranText);
			return this.saveTran(tranStruct, "CAS", false, false, ref errorText, true);
		}
		public bool saveGSTTipTran(string tranText, ref string errorText)
		{
			var tranStruct = getNewTranDetails(tranText);
			return this.saveTran(tranStruct, "GST", true, false, ref errorText, false);
		}
		public bool saveACCTipTran(string tranText, ref string errorText)
		{
			var tranStruct = getNewTranDetails(tranText);
			return this.saveTran(tranStruct, "ACC", true, false, ref errorText, false);
		}
		public bool saveGSTTran(string tranText, ref string errorText)
		{
			var tranStruct = getNewTranDetails(tranText);
			return this.saveTran(tranStruct, "GST", false, false, ref errorText, false);
		}
		public bool saveACCTran(string tranText, ref string errorText)
		{
			var tranStruct = getNewTranDetails(tranText);
			return this.saveTran(tranStruct, "ACC", false, false, ref errorText,false);
		}
		public bool saveCASTran(string tranText, ref string errorText)
		{
			var tranStruct = getNewTranDetails(tranText);
			return this.saveTran(tranStruct, "CAS", false, false, ref errorText,false);
		}
		public bool saveCASTipTran(string tranText, ref string errorText)
		{
			var tranStruct = getNewTranDetails(tranText);
			return this.saveTran(tranStruct, "CAS", true, false, ref errorText,false);
		}
		/// <summary>
		/// Payment wrappers parse with getPayDetails, so the posted value is the single amount
		/// field.
		/// </summary>
		public bool saveCASPayTran(string tranText, ref string errorText)
		{
			var tranStruct = this.getPayDetails(tranText);
			return this.saveTran(tranStruct, "CAS", false, true, ref errorText,false);
		}
		public bool saveGSTPayTran(string tranText, ref string errorText)
		{
			var tranStruct = this.getPayDetails(tranText);
			return this.saveTran(tranStruct, "GST", false, true, ref errorText,false);
		}
		public bool saveACCPayTran(string tranText, ref string errorText)
		{
            var tranStruct = this.getPayDetails(tranText);
			return this.saveTran(tranStruct, "ACC", false, true, ref errorText,false);
		}
        /// <summary>
        /// Shared posting path. It checks for a duplicate receipt, resolves the product, user and
        /// target, applies tax or payment sign, picks a comment, and saves only when a product,
        /// expense or payment ID was resolved. Failures set errorText, except the duplicate case,
        /// which only logs. At most one of the tip, payment and expense flags is set by the
        /// wrappers.
        /// </summary>
        public bool saveTran(NewTranStruct tranStruct, string pRef, bool pIsTip, bool pIsPayment, ref string errorText, bool pIsExpense)
		{
            // Must run before the Contains check, because it is what fills mReceiptExist.
            receiptExist(tranStruct.Receipt);            
            if (this.mReceiptExist.Contains(tranStruct.Receipt))
            {
                Logging.CustomLogger.CreateLog(JalvaVel.Cache.ActiveVenueID, Infrastructure.Common.Enums.LordaliaLogType.POSInterfaceInfo,"Receipt already exist (" + tranStruct.Receipt +")",null,false, Infrastructure.Common.Enums.LordaliaLogCategory.UserException);
                return false;
            }
            

            int accountID = -1;
            int reservationID = -1;
            bool isGOH;
            isGOH = false;
            int productTypeID=-1;
            int productID=-1;

            // A product is resolved only for plain sales. Product "0" maps to the spa product by
            // name, which also sets productTypeID by ref. Other text is looked up only when a
            // positive sales product type is configured.
            if (!pIsTip && !pIsPayment && !pIsExpense)
            {
                if (tranStruct.Product == "0")
                {
                    productID = JalvaVel.Cache.GetSpaProductID("Spa Charges", ref productTypeID);
                }
                else
                {
                    productTypeID = JalvaVel.Legacy2API.GetPOSProductTypeID().SalesProductTypeID;
                    if(productTypeID>0)
                        productID = JalvaVel.Cache.GetPOSProductID(tranStruct.Product);
                }
            }

            // Tips and expenses load as Tip transactions, and everything else as POSCharge.
            mTran = JalvaVel.Legacy2API.LoadTransaction(pIsTip || pIsExpense ? Infrastructure.Common.Enums.TransactionTypes.Tip : Infrastructure.Common.Enums.TransactionTypes.POSCharge);

            // An empty waiter name, or a name that resolves to an ID of zero or less, falls back
            // to the venue's interface user.
            int userID = string.IsNullOrEmpty(tranStruct.WaiterName) ? mActiveVenue.InterfaceUserID : JalvaVel.Legacy2API.GetEmployeeID(tranStruct.WaiterName);
            if (userID <= 0)
            {
                userID = mActiveVenue.InterfaceUserID;
            }
            mTran.UserID = userID;
            mTran.DateEffective = DateTime.Now;
			mTran.Amount = tranStruct.ExclVAT + tranStruct.VAT;
            mTran.ConfResID = -1;


            // Tax is reset so tips and payments post without tax. Only sales and expenses fill it
            // in below.
            mTran.Tax1 = decimal.Zero;
            mTran.Tax1ID = -1;
            mTran.Tax1Perc = 0;

            mTran.POSReceipt = tranStruct.Receipt;
            
            if (pIsTip || pIsPayment)
            {
                // A zero tip or payment reports success without saving anything.
                if (mTran.Amount == decimal.Zero)
                    return true;
            }
            else
            {
                // For expenses productTypeID is still -1 when the tax list is requested. Only the
                // first entry is used, and only when active.
                System.Collections.Generic.List<Infrastructure.Common.Structs.TaxInfo> mTaxInfos = JalvaVel.Legacy2API.GetTaxInfos(productTypeID, -1, true);
                if (mTaxInfos != null)
                {
                    for (int i = 0; i < mTaxInfos.Count; i++)
                    {
                        if (mTaxInfos[i].mIsActive && i == 0)
                        {
                            if (mTaxInfos[i].mIsActive)
                            {
                                mTran.Tax1ID = mTaxInfos[i].mTaxID;
                                mTran.Tax1 = JalvaVel.Cache.CalculateTax(mTran.Amount, mTaxInfos[i].mTaxID);
                                mTran.Tax1Perc = mTaxInfos[i].mPercentage;
                            }
                        }
                    }
                }
            }

            // Cash postings carry no account or reservation and are flagged with isGOH.
            if (pRef == "CAS")
            {
                accountID = -1;
                reservationID = -1;
                isGOH = true;
            }
            else if (pRef == "GST")
            {
                // GstRef must be an integer. Non-numeric text throws out of saveTran, since this
                // branch has no catch.
                int fNo = Convert.ToInt32(tranStruct.GstRef);
                if (fNo <= 0)
                {
                    errorText = "Could not find Reservation for Folio " + fNo;
                    return false;
                }
                
                mRes = JalvaVel.Legacy2API.GetReservation(fNo);
                if (!mRes.Saved)
                {
                    errorText = "Could not find Reservation for Folio " + fNo;
                    return false;
                }
                    
                // Conference reservations also carry the agent as the account. Other reservations
                // post with no account.
                if (mRes.IsConference)
                {
                    accountID = mRes.AgentID;                      
                }
                else
                {
                    accountID = -1;
                }
                reservationID = mRes.ReservationID;
                mTran.ConfResID = mRes.ConfResID;
                
                // Split bills on a group reservation post to the group folio, while ConfResID
                // keeps the original reservation's value.
                if (mRes.GroupReservationFolio > 0 && tranStruct.Split != 0)
                {
                    reservationID = mRes.GroupReservationFolio;
                }
            }
            else if (pRef == "ACC")
            {
                // The account ID is passed on as returned, without a positivity check here.
                accountID = getAccountID(tranStruct.AccRef);
                reservationID = -1;
            }


            int expenseTypeID;
            int paymentTypeID;
            expenseTypeID = -1;
            paymentTypeID = -1;
            if (pIsTip)
            {
                // Tips are always booked under the fixed expense type ID 26.
                expenseTypeID = 26;
            }
            else if (pIsExpense)
            {
                try
                {
                	// A lookup exception is logged and treated the same as an unknown expense
                	// type.
                	expenseTypeID = JalvaVel.Cache.GetPOSExpenseTypeID(tranStruct.Product);
                }
                catch (Exception ex)
                {
                    Logging.CustomLogger.CreateLog(JalvaVel.Cache.ActiveVenueID, Infrastructure.Common.Enums.LordaliaLogType.POSInterface, "", ex, false, Infrastructure.Common.Enums.LordaliaLogCategory.UserException);
                    expenseTypeID = -1;
                }

                if (expenseTypeID <= 0)
                {
                    errorText = "Could not find Expense Type";
                    return false;
                }

                
            }
            else if (pIsPayment)
            {
                try
                {
                    // Product holds the numeric payment type from field 0. Non-numeric text
                    // becomes -1 and fails below.
                    paymentTypeID = Convert.ToInt32(tranStruct.Product);
                }
                catch(Exception ex)
                {
                    Logging.CustomLogger.CreateLog(JalvaVel.Cache.ActiveVenueID, Infrastructure.Common.Enums.LordaliaLogType.POSInterface, "", ex, false, Infrastructure.Common.Enums.LordaliaLogCategory.UserException);
                    paymentTypeID = -1;
                }

                if (paymentTypeID <= 0)
                {
                    errorText = "Could not find Payment Type";
                    return false;
                }

                // Positive payments are negated, so 50 posts as -50. Amounts that are already
                // negative are left as they are.
                if (mTran.Amount > 0)
                {
                    mTran.Amount = mTran.Amount * -1;
                    //needed bcse payment didnt come through negative, this is for the confirmation tran 
                }
            }


            // The default "receipt - date" comment is replaced by the expense, payment or product
            // name, checked in that order.
            mTran.Comments = tranStruct.Receipt + " - " + DateTime.Now.ToShortDateString();
            if(expenseTypeID>0)
            {
                mTran.Comments = JalvaVel.Cache.GetExpenseTypeName(expenseTypeID);
    		}
            else if(paymentTypeID>0)
            {
                mTran.Comments = JalvaVel.Cache.GetPaymentTypeName(paymentTypeID);
		    }
            else if(productID>0)
            {
                mTran.Comments = JalvaVel.Cache.GetProductName(productID);
            }
			if (pIsTip)
			{
				mTran.Tip_UserID = userID;
			}
            if (userID > 0)
            {
                // A save is attempted only when some ID resolved. For example, a CAS sale whose
                // product text is not in the cache keeps productID -1 and ends with "Could not
                // save Transaction".
                if (productID>0 || expenseTypeID>0 || paymentTypeID>0)
                {
                    mTran = JalvaVel.Legacy2API.SaveInterface(mTran, accountID, reservationID, productID, expenseTypeID, paymentTypeID, -1, isGOH, userID);
                    if (mTran.Saved)
                    {
                        return true;
                    }
                }
            }

            errorText = "Could not save Transaction";
            return false;
        }

        /// <summary>
        /// Null or empty receipts are never flagged. Any other receipt is queried once per instance
        /// and recorded in mReceiptExist if it exists.
        /// </summary>
        private void receiptExist(string pReceipt)
        {
            if (string.IsNullOrEmpty(pReceipt)) return;
            if (mReceiptChecked.Contains(pReceipt)) return;
            mReceiptChecked.Add(pReceipt);
            if (JalvaVel.Legacy2API.CheckReceiptExists(pReceipt))
            {
                mReceiptExist.Add(pReceipt);                
            }
        }

        /// <summary>
        /// Unlike receiptExist, this queries on every call with no caching. Null or empty receipts
        /// report false.
        /// </summary>
        public bool dailyReceiptExist(string pReceipt)
		{
            if (string.IsNullOrEmpty(pReceipt)) return false;
            return JalvaVel.Legacy2API.CheckDailyReceiptExists(pReceipt);
		}

        /// <summary>
        /// Null or blank receipts are rejected with a reason. Otherwise the reversal runs under the
        /// cache's active user, and its message and result are passed straight back.
        /// </summary>
        public bool reversePOSBatch(string pReceipt, ref string pReason)
		{
            pReason = "";
            if (pReceipt == null)
            {
                pReason = "No receipt specified";
                return false;
            }
            if (pReceipt.Trim() == "")
            {
                pReason = "No receipt specified";
                return false;
            }
            Infrastructure.Common.Structs.ResponseStruct mResponse = JalvaVel.Legacy2API.ReverseReceiptTransactions(pReceipt, JalvaVel.Cache.ActiveUserID);
            pReason = mResponse.MessageText;
            return mResponse.Result;
		}
		#region "utility"

		/// <summary>
		/// The log call receives the original message. The event text is replaced by the
		/// exception's message when an exception is supplied.
		/// </summary>
		private static void doException(string pMessage, Exception pException)
        {		
            Logging.CustomLogger.CreateLog(JalvaVel.Cache.ActiveVenueID, Infrastructure.Common.Enums.LordaliaLogType.POSInterfaceInfo,pMessage,pException,false, Infrastructure.Common.Enums.LordaliaLogCategory.UserException);
			
			if(pException!=null)
				pMessage=pException.Message;
			
			if(evOnException!=null)
				evOnException(pMessage);
		}

		#endregion
   	}
}
