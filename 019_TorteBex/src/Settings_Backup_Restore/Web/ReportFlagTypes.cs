/// <summary>
/// Supplies a fixed CSS class string for each report category, each showing a Font Awesome tag icon
/// in its own color, so a page can mark reports by category. Every getter is an instance property
/// that reads a static readonly field, so all instances return the same strings and none can change
/// at run time.
/// </summary>
public class ReportFlagTypes
{
    public string Transaction
    {
        get
        {
            return mTransaction;
        }
    }
    public string Invoice
    {
        get
        {
            return mInvoice;
        }
    }
    public string Reservation
    {
        get
        {
            return mReservation;
        }
    }
    public string DayEnd
    {
        get
        {
            return mDayEnd;
        }
    }
    public string MonthEnd
    {
        get
        {
            return mMonthEnd;
        }
    }
    public string Account
    {
        get
        {
            return mAccount;
        }
    }
    public string Contact
    {
        get
        {
            return mContact;
        }
    }
    public string General
    {
        get
        {
            return mGeneral;
        }
    }
    public string POS
    {
        get
        {
            return mPOS;
        }
    }
    public string Stock
    {
        get
        {
            return mStock;
        }
    }
    public string Close
    {
        get
        {
            return mClose;
        }
    }

    /// <summary>
    /// Each value is "fa fa-tag" followed by one color name. The eleven colors all differ, so a new
    /// category needs an unused color to stay distinguishable.
    /// </summary>
    private static readonly string mTransaction = "fa fa-tag yellow";
    private static readonly string mInvoice = "fa fa-tag green";
    private static readonly string mReservation = "fa fa-tag blue";
    private static readonly string mDayEnd = "fa fa-tag purple";
    private static readonly string mMonthEnd = "fa fa-tag red";
    private static readonly string mAccount = "fa fa-tag cyan";
    private static readonly string mContact = "fa fa-tag pink";
    private static readonly string mGeneral = "fa fa-tag black";
    private static readonly string mPOS = "fa fa-tag grey";
    private static readonly string mStock = "fa fa-tag orange";
    /// <summary>
    /// Close reuses the tag icon like the others, with only brown setting it apart.
    /// </summary>
    private static readonly string mClose = "fa fa-tag brown";
}
