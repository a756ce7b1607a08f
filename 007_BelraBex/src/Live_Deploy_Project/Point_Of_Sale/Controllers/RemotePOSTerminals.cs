/*
 * Keeps a table of POS terminal definitions in a static array that every instance shares, filled
 * from SdhPosTerminals.GetPOSTerminalsData. The constructor loads the table synchronously, but
 * only while the array is still null. LoadAll rebuilds the table and turns each record's
 * comma-separated department and product-type strings into integer lists. Count is stored per
 * instance and only LoadAll sets it.
 */
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class RemotePOSTerminals
    {
        /// <summary>
        /// Static, so one load serves all instances. It stays null until a load finds at least one
        /// terminal, and it stays null after an empty load, so the next constructor tries again.
        /// </summary>
        private static SdlPosTerminal[] mPosTerminals;

        /// <summary>
        /// Per instance and set only by LoadAll. An instance created after the array was already
        /// loaded reports 0 until it calls LoadAll itself.
        /// </summary>
        private int mCount; //Keep count

        public int Count { get { return mCount; } }

        public SdlPosTerminal[] PosTerminals { get { return mPosTerminals; } }

        public RemotePOSTerminals()
        {
            // Blocks on the async load with Wait, so the first construction waits for the data
            // call. A failure comes out of the constructor as an AggregateException.
            if (mPosTerminals == null)
            {
                //Load Static POS terminal info
                LoadAll().Wait();
            }
        }

        /// <summary>
        /// A value type, so LoadAll writes through mPosTerminals[i].Property and updates the array
        /// element in place. Copying an element into a local and setting properties on it would
        /// change only the copy.
        /// </summary>
        public struct SdlPosTerminal
        {
            private int mPosTerminalID;
            private int mVenueID;

            private string mTermName;
            private string mTermNo;
            private int mRevGroup;
            private List<int> mSalesDepartments;
            private List<int> mProductTypes;
            private bool mIsActive;
            private string mPrinter;

            public int PosTerminalID
            {
                get { return mPosTerminalID; }
                set { mPosTerminalID = value; }
            }

            public int VenueID
            {
                get { return mVenueID; }
                set { mVenueID = value; }
            }

            public string TermName
            {
                // Trims on read, so a null name throws NullReferenceException here. A new struct
                // has a null name until Initialise or the setter runs.
                get { return mTermName.Trim(); }
                set { mTermName = value; }
            }

            public string TermNo
            {
                get { return mTermNo.Trim(); }
                set { mTermNo = value; }
            }

            public int RevGroup
            {
                get { return mRevGroup; }
                set { mRevGroup = value; }
            }

            public List<int> ProductTypes
            {
                get { return mProductTypes; }
                set { mProductTypes = value; }
            }

            public List<int> SalesDepartments
            {
                get { return mSalesDepartments; }
                set { mSalesDepartments = value; }
            }

            public bool IsActive
            {
                get { return mIsActive; }
                set { mIsActive = value; }
            }

            public string Printer
            {
                get { return mPrinter; }
                set { mPrinter = value; }
            }

            /// <summary>
            /// Resets to sentinel values: IDs -1, revenue group 1, active, blank strings and an
            /// empty sales department list.
            /// </summary>
            public void Initialise()
            {
                mPosTerminalID = -1;
                mVenueID = -1;
                mTermName = "";
                mTermNo = "";
                mRevGroup = 1;
                mSalesDepartments = new List<int>();
                mIsActive = true;
                mPrinter = "";
            }
        }

        public async Task<bool> LoadAll()
        {
            List<POSTerminalsData> mPOSTerminals = await SdhPosTerminals.GetPOSTerminalsData();
            int count = 0; //just to be sure the static is exactly as this!
            int i;
            // Cleared before the count check, so a load that returns no terminals leaves the array
            // null rather than holding the previous set.
            mPosTerminals = null; //clear out
            if (mPOSTerminals.Count > 0)
            {
                count = mPOSTerminals.Count;
            }
            mCount = count;
            if (count > 0)
            {
                mPosTerminals = new SdlPosTerminal[count];

                //Set text fields
                i = 0;

                foreach (POSTerminalsData d in mPOSTerminals)
                {
                    if (i >= count)
                        break;
                    mPosTerminals[i].PosTerminalID = d.PosTerminalID;
                    mPosTerminals[i].VenueID = d.VenueID;
                    mPosTerminals[i].TermName = d.TerminalName;
                    mPosTerminals[i].TermNo = d.TerminalNo;
                    mPosTerminals[i].RevGroup = d.RevGroup;
                    // Splits the stored list on commas and skips empty parts, so "3,,7" becomes
                    // [3, 7]. A part that Convert.ToInt32 cannot parse throws FormatException and
                    // ends the whole load part-way.
                    List<string> salesDepartments = d.SalesDepartments.Split(',').ToList();
                    mPosTerminals[i].SalesDepartments = new List<int>();
                    foreach (var salesDepartment in salesDepartments)
                    {
                        if (!String.IsNullOrEmpty(salesDepartment))
                            mPosTerminals[i].SalesDepartments.Add(Convert.ToInt32(salesDepartment));
                    }
                    if (mPosTerminals[i].SalesDepartments == null)
                        mPosTerminals[i].SalesDepartments = new List<int>();
                    mPosTerminals[i].IsActive = d.IsActive;
                    // Product types follow the same split, skip-empty and parse rule as sales
                    // departments.
                    List<string> productTypes = d.ProductTypes.Split(',').ToList();
                    mPosTerminals[i].ProductTypes = new List<int>();
                    foreach (var productType in productTypes)
                    {
                        if (!String.IsNullOrEmpty(productType))
                            mPosTerminals[i].ProductTypes.Add(Convert.ToInt32(productType));
                    }
                    if (mPosTerminals[i].ProductTypes == null)
                        mPosTerminals[i].ProductTypes = new List<int>();
                    i++;
                }
            }

            // Returns true whenever it runs to the end; failures surface as exceptions, never as
            // false.
            return true;
        }
    }
}
