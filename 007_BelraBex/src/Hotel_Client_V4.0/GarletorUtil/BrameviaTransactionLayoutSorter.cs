/*
 * Reorders a list of transaction display records into six display groups: main reservation
 * accommodation, main reservation non-accommodation, linked products, levies, expenses and
 * payments. Each group is sorted by effective date, then by name, except linked products, which
 * are sorted by category ID. Reflection copies every public property of each record into a
 * temporary DataTable, one column per property. A DataView then takes one filter and sort at a
 * time, and addRow reads the visible rows back into records and appends them to mTransactions.
 * DoSorting finally points the caller's ref variable at that list.
 */
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public class SdhTransactionLayoutSorter
    {
        /// <summary>
        /// Output list, created once in the constructor and filled only by addRow. DoSorting hands
        /// this same instance to its caller, and nothing in the shown code empties it between
        /// calls.
        /// </summary>
        List<sTransDispInfo> mTransactions;

        public SdhTransactionLayoutSorter()
        {
            mTransactions = new List<sTransDispInfo>();
        }

        /// <summary>
        /// The property list of the first element defines the columns, and GetValue applies it to
        /// every element, so all elements must share that runtime type. A null or empty list
        /// returns at once and leaves the caller's variable and list untouched.
        /// </summary>
        public void DoSorting(ref List<sTransDispInfo> pTransactions)
        {
            if (pTransactions == null) return;
            if (pTransactions.Count == 0) return;

            using (DataTable tempTable = new DataTable())
            {
                tempTable.TableName = "SortTable";

                // Columns are added in this array's order, so column index i always holds property
                // i. The copy loop below and addRow both index by position with this same array
                // and depend on that match.
                PropertyInfo[] propInfo = pTransactions[0].GetType().GetProperties();

                //Add temp tables columns
                for (int propCount = 0; propCount < propInfo.Length; propCount++)
                {
                    tempTable.Columns.Add(propInfo[propCount].Name, propInfo[propCount].PropertyType);
                }

                //copy transactions info to temp table
                for (int transactCount = 0; transactCount < pTransactions.Count; transactCount++)
                {
                    DataRow tblrow = tempTable.NewRow();
                    sTransDispInfo trans = pTransactions[transactCount];

                    for (int propCount = 0; propCount < propInfo.Length; propCount++)
                    {
                        // The column was typed from this property's PropertyType, so the boxed
                        // value fits the column.
                        tblrow[propCount] = propInfo[propCount].GetValue(trans);
                    }
                    tempTable.Rows.Add(tblrow);
                }

                //clear transactions info stack)
                pTransactions.Clear();

                // Each RowFilter and Sort replaces the previous pair, so at each addRow call the
                // view shows only that group's rows. The filter expressions name columns by
                // property name, and a name with no matching property makes setting the filter
                // throw.
                using (DataView tempView = new DataView(tempTable))
                {
                    //1-Main reservation Accommodation
                    tempView.RowFilter = "mPackageID > 0 AND mIsNonAccom = 0 AND mLevyID <= 0";
                    // Groups 1 and 2 differ only in mIsNonAccom, and both exclude rows with
                    // mLevyID above zero, which go to group 4 instead.
                    tempView.Sort = "mDateEffective, mName";
                    addRow(propInfo, tempView);

                    //2-Main reservation Non Accommodation
                    tempView.RowFilter = "mPackageID > 0 AND mIsNonAccom = 1 AND mLevyID <= 0";
                    tempView.Sort = "mDateEffective, mName";
                    addRow(propInfo, tempView);

                    //3-Main reservation Linked Product
                    tempView.RowFilter = "mProductID > 0 AND mPackageID < 0";
                    // This group needs mPackageID below zero, so a row with mPackageID 0 and
                    // mProductID 5 matches neither this group nor groups 1 and 2. A row matching
                    // no filter is never written back. A row matching two filters, such as mLevyID
                    // 3 with mExpenseTypeID 2, is appended once per match.
                    tempView.Sort = "mDateEffective, mCategoryID";
                    addRow(propInfo, tempView);

                    //4-Levy
                    tempView.RowFilter = "mLevyID > 0";
                    tempView.Sort = "mDateEffective, mName";
                    addRow(propInfo, tempView);

                    //5-Expenses
                    tempView.RowFilter = "mExpenseTypeID > 0";
                    tempView.Sort = "mDateEffective, mName";
                    addRow(propInfo, tempView);

                    //6-Payments
                    tempView.RowFilter = "mPaymentTypeID > 0";
                    tempView.Sort = "mDateEffective, mName";
                    addRow(propInfo, tempView);
                }
            }
            // Reassigning the ref parameter makes the caller's variable refer to mTransactions,
            // while the list object the caller passed in stays cleared.
            pTransactions = mTransactions;
        }

        /// <summary>
        /// Appends one record per visible row, in view order. propertyInfo must be the array that
        /// built the table, because values are read by column index.
        /// </summary>
        void addRow(PropertyInfo[] propertyInfo, DataView dataView)
        {
            // Each row's values are written into this one variable before it is added. Properties
            // not named in the chain below, including mIsNonAccom and mCategoryID, which the
            // filters use, are never assigned here.
            sTransDispInfo tempTRansact = new sTransDispInfo();
            for (int rowCount = 0; rowCount < dataView.Count; rowCount++)
            {
                for (int propCount = 0; propCount < propertyInfo.Length; propCount++)
                {
                    // Properties are matched by name, and each cast unboxes to an exact type, so a
                    // value stored as any other type than the one written throws
                    // InvalidCastException. The string properties use ToString instead, which
                    // turns an empty DBNull cell into "". The mLevyIDs branch uses the same fact:
                    // a DBNull cell gives "" and the list is left unassigned, while a List<int>
                    // gives its non-empty type name and is cast.
                    if (propertyInfo[propCount].Name == "mReservationID")
                        tempTRansact.mReservationID = (int)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mOriginalReservationID")
                        tempTRansact.mOriginalReservationID = (int)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mTransactionID")
                        tempTRansact.mTransactionID = (int)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mAccountID")
                        tempTRansact.mAccountID = (int)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mContactID")
                        tempTRansact.mContactID = (int)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mProductID")
                        tempTRansact.mProductID = (int)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mLevyID")
                        tempTRansact.mLevyID = (int)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mPaymentTypeID")
                        tempTRansact.mPaymentTypeID = (int)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mExpenseTypeID")
                        tempTRansact.mExpenseTypeID = (int)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mPackageID")
                        tempTRansact.mPackageID = (int)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mRateNameID")
                        tempTRansact.mRateNameID = (int)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mDateEffective")
                        tempTRansact.mDateEffective = (System.DateTime)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mDateCapture")
                        tempTRansact.mDateCapture = (System.DateTime)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mBankDate")
                        tempTRansact.mBankDate = (System.DateTime)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mBankDateShort")
                        tempTRansact.mBankDateShort = dataView[rowCount][propCount].ToString();
                    else if (propertyInfo[propCount].Name == "mBankDateLong")
                        tempTRansact.mBankDateLong = dataView[rowCount][propCount].ToString();
                    else if (propertyInfo[propCount].Name == "mDateEffectiveShort")
                        tempTRansact.mDateEffectiveShort = dataView[rowCount][propCount].ToString();
                    else if (propertyInfo[propCount].Name == "mDateCaptureShort")
                        tempTRansact.mDateCaptureShort = dataView[rowCount][propCount].ToString();
                    else if (propertyInfo[propCount].Name == "mDateEffectiveLong")
                        tempTRansact.mDateEffectiveLong = dataView[rowCount][propCount].ToString();
                    else if (propertyInfo[propCount].Name == "mDateCaptureLong")
                        tempTRansact.mDateCaptureLong = dataView[rowCount][propCount].ToString();
                    else if (propertyInfo[propCount].Name == "mRoom")
                        tempTRansact.mRoom = dataView[rowCount][propCount].ToString();
                    else if (propertyInfo[propCount].Name == "mName")
                        tempTRansact.mName = dataView[rowCount][propCount].ToString();
                    else if (propertyInfo[propCount].Name == "mDescription")
                        tempTRansact.mDescription = dataView[rowCount][propCount].ToString();
                    else if (propertyInfo[propCount].Name == "mLocalDescription")
                        tempTRansact.mLocalDescription = dataView[rowCount][propCount].ToString();
                    else if (propertyInfo[propCount].Name == "mAllocated")
                        tempTRansact.mAllocated = dataView[rowCount][propCount].ToString();
                    else if (propertyInfo[propCount].Name == "mUser")
                        tempTRansact.mUser = dataView[rowCount][propCount].ToString();
                    else if (propertyInfo[propCount].Name == "mReceipt")
                        tempTRansact.mReceipt = dataView[rowCount][propCount].ToString();
                    else if (propertyInfo[propCount].Name == "mInvoice")
                        tempTRansact.mInvoice = dataView[rowCount][propCount].ToString();
                    else if (propertyInfo[propCount].Name == "mQuantity")
                        tempTRansact.mQuantity = (short)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mTax")
                        tempTRansact.mTax = (decimal)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mTaxID")
                        tempTRansact.mTaxID = (int)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mAmount")
                        tempTRansact.mAmount = (decimal)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mMustRefund")
                        tempTRansact.mMustRefund = (bool)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mRefundedAmount")
                        tempTRansact.mRefundedAmount = (decimal)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mUnitPrice")
                        tempTRansact.mUnitPrice = (decimal)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mLevies")
                        tempTRansact.mLevies = (decimal)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mTransacts")
                        tempTRansact.mTransacts = (List<SdhTransactionModel>)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mLevyTaxes")
                        tempTRansact.mLevyTaxes = (decimal)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mOwnerCommissionPerc")
                        tempTRansact.mOwnerCommissionPerc = (float)dataView[rowCount][propCount];
                    else if (propertyInfo[propCount].Name == "mLevyIDs")
                        if (dataView[rowCount][propCount].ToString() != "")
                            tempTRansact.mLevyIDs = (List<int>)dataView[rowCount][propCount];
                }
                // Because groups are appended in filter order, mTransactions ends up ordered by
                // group and then by each group's sort. With the sort "mDateEffective, mName", two
                // levies dated the same day come out alphabetically by name.
                mTransactions.Add(tempTRansact);
            }
        }
    }
}
