/*
 * Carries the settings for one POS interface: the IDs it belongs to, a port, a file type, a
 * directory and a delimiter, then a Col and a Len integer for each of the date, account, split,
 * room, term, tip, VAT, Exc and Rec fields. None of the properties has an initializer, so unset
 * numbers read as 0 and unset strings as null.
 */
namespace Infrastructure.Common.Models
{
    public class POSInteraceInfoModel
    {
        public int ProductID { get; set; }

        public int PosSetupID { get; set; }

        public int VenueID { get; set; }

        public int Port { get; set; }

        public int FileTypeID { get; set; }

        public string Directory { get; set; }

        public string Delimiter { get; set; }

        public int DateCol { get; set; }

        public int DateLen { get; set; }

        public int AccountCol { get; set; }

        public int AccountLen { get; set; }

        public int SplitCol { get; set; }

        public int SplitLen { get; set; }

        public int RoomCol { get; set; }

        public int RoomLen { get; set; }

        public int TermCol { get; set; }

        public int TermLen { get; set; }

        public int TipCol { get; set; }

        public int TipLen { get; set; }

        public int VatCol { get; set; }

        public int VatLen { get; set; }

        public int ExcCol { get; set; }

        public int ExcLen { get; set; }

        public int RecCol { get; set; }

        public int RecLen { get; set; }

        public bool Saved { get; set; }
    }
}
