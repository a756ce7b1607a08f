/*
 * Sorts a Windows Forms ListView by one column, comparing cell text as plain text, as numbers, as
 * dates, or by the number before the first 'x'. The static SortListView methods install an
 * instance of this class as the list's item sorter on first use. They then store the column,
 * direction and data type in static fields and call ListView.Sort, which calls Compare for pairs
 * of items. Because these fields are static, every ListView sorted through this class reads the
 * same column, direction and type.
 */
using System;
using System.Collections;

using System.Windows.Forms;

namespace ObvoTec
{
    public class SulListViewSorterClass : IComparer
    {
        public enum dataType
        {
            Text,
            Numeric,
            DateTime,
            StockMeasurement
        }

        private static int mColumn;
        /// <summary>
        /// Starts false, so the first call to the three-argument overload asks for ascending.
        /// </summary>
        private static bool mAscending;
        private static dataType mDataType;

        /// <summary>
        /// sort the provided ListView. SortListView will toggle the ascending/descending 
        /// start with ascending unless the same column is resorted
        /// </summary>
        /// <param name="pSender">the ListView that is to be sorted</param>
        /// <param name="pColumn">the column that is to be sorted from 0 through the number of columns</param>
        /// <param name="pDateType">the enumeration of the datatype that is in the column</param>
        /// <returns>ascending state - true = ascending</returns>
        public static bool SortListView(object pSender, int pColumn, dataType pDateType)
        {
            // Requests the opposite of the last direction; the four-argument overload applies that
            // flip only when the same column is sorted again.
            return SortListView(pSender, pColumn, pDateType, !mAscending);
        }

        /// <summary>
        /// sort the provided ListView in the ascending or descending order based on the input.
        /// </summary>
        /// <param name="pSender">the listview to be sorted</param>
        /// <param name="pColumn">the column to be sorted from 0 through the number of columns</param>
        /// <param name="pDateType">the dataType of the data to be sorted</param>
        /// <param name="pAscending">true for ascending sort, false for descending sort</param>
        /// <returns>ascending state - true = ascending</returns>
        public static bool SortListView(object pSender, int pColumn, dataType pDateType, bool pAscending)
        {
            ListView ListView1 = (ListView)pSender;
            // On first use the constructor forces ascending and pAscending is ignored. Later, the
            // requested direction is applied only when the same column is sorted again, so
            // switching to a new column keeps the previous direction.
            if (ListView1.ListViewItemSorter == null)
                ListView1.ListViewItemSorter = new SulListViewSorterClass(pColumn);
            else if (mColumn == pColumn)
                mAscending = pAscending;
            mColumn = pColumn;
            mDataType = pDateType;
            // Sort calls Compare, which reads the static fields set just above, so they must be
            // assigned before this call.
            ListView1.Sort();
            return mAscending;
        }

        /// <summary>
        /// Private, so instances are created only by SortListView when a ListView has no sorter
        /// yet.
        /// </summary>
        private SulListViewSorterClass(int pColumn)
        {
            mColumn = pColumn;
            mAscending = true;
        }

        public int Compare(object x, object y)
        {
            try
            {
                // An item with too few subitems compares equal to any other item, so it gets no
                // defined place in the order.
                if ((mColumn >= ((ListViewItem)x).SubItems.Count) || (mColumn >= ((ListViewItem)y).SubItems.Count))
                    return 0;

                if (mDataType == dataType.Numeric)
                {
                    double d1 = -1;
                    double d2 = -1;
                    string SubItemString = "";

                    try
                    {
                        SubItemString = ((ListViewItem)x).SubItems[mColumn].Text;
                        // Empty or unparseable text becomes -1, so in ascending order it sorts
                        // before non-negative values. For example, "" against "5" gives -1 against
                        // 5 and returns -1.
                        d1 = (string.IsNullOrEmpty(SubItemString) == true ? -1 : double.Parse(SubItemString));
                    }
                    catch { d1 = -1; }

                    try
                    {
                        SubItemString = ((ListViewItem)y).SubItems[mColumn].Text;
                        d2 = (string.IsNullOrEmpty(SubItemString) == true ? -1 : double.Parse(SubItemString));
                    }
                    catch { d2 = -1; }

                    // Descending order is produced only by flipping the sign of the result; equal
                    // values return 0 in both directions.
                    if (d1 == d2)
                        return 0;
                    if (mAscending)
                    {
                        if (d1 > d2)
                            return 1;
                        else
                            return -1;
                    }
                    else
                    {
                        if (d1 > d2)
                            return -1;
                        else
                            return 1;
                    }
                }
                else if (mDataType == dataType.DateTime)
                {
                    DateTime d1;
                    DateTime d2;

                    // Empty text becomes DateTime.MinValue, so it sorts first in ascending order.
                    // Text that DateTime.Parse rejects throws to the outer catch, which compares
                    // the raw strings instead.
                    d1 = ((string.IsNullOrEmpty(((ListViewItem)x).SubItems[mColumn].Text) == true) ? DateTime.MinValue : DateTime.Parse(((ListViewItem)x).SubItems[mColumn].Text));
                    d2 = ((string.IsNullOrEmpty(((ListViewItem)y).SubItems[mColumn].Text) == true) ? DateTime.MinValue : DateTime.Parse(((ListViewItem)y).SubItems[mColumn].Text));

                    if (mAscending)
                        return DateTime.Compare(d1, d2);
                    else
                        return DateTime.Compare(d2, d1);
                }
                else if (mDataType == dataType.StockMeasurement)
                {
                    double d1 = 0;
                    double d2 = 0;

                    // Only the number before the first 'x' is compared, so "12x4" gives 12. Text
                    // without an 'x' makes IndexOf return -1, Substring then throws, and the outer
                    // catch compares the whole strings.
                    int Index1 = ((ListViewItem)x).SubItems[mColumn].Text.IndexOf('x');
                    int Index2 = ((ListViewItem)y).SubItems[mColumn].Text.IndexOf('x');


                    d1 = double.Parse(((ListViewItem)x).SubItems[mColumn].Text.Substring(0, Index1));
                    d2 = double.Parse(((ListViewItem)y).SubItems[mColumn].Text.Substring(0, Index2));


                    if (d1 == d2)
                        return 0;
                    if (mAscending)
                    {
                        if (d1 > d2)
                            return 1;
                        else
                            return -1;
                    }
                    else
                    {
                        if (d1 > d2)
                            return -1;
                        else
                            return 1;
                    }

                }
                else
                {
                    // The two-argument string.Compare is culture-sensitive; swapping the arguments
                    // gives descending order.
                    if (mAscending)
                        return string.Compare(((ListViewItem)x).SubItems[mColumn].Text, ((ListViewItem)y).SubItems[mColumn].Text);
                    else
                        return string.Compare(((ListViewItem)y).SubItems[mColumn].Text, ((ListViewItem)x).SubItems[mColumn].Text);
                }
            }
            catch
            {
                // Any exception in the typed comparisons falls back to a text comparison in the
                // current direction.
                if (mAscending)
                    return string.Compare(((ListViewItem)x).SubItems[mColumn].Text, ((ListViewItem)y).SubItems[mColumn].Text);
                else
                    return string.Compare(((ListViewItem)y).SubItems[mColumn].Text, ((ListViewItem)x).SubItems[mColumn].Text);
            }
        }
    }
}
