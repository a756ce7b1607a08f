/*
 * Holds telephone file setup values as plain properties: file type, product, name, delimiter and
 * dial type, a column and a length integer for each of six fields, and extension and blocking
 * settings.
 */
namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct TelSetupFormInfo
    {
        public int FileTypeID { get; set; }
        public int ProductID { get; set; }
        public string FileName { get; set; }
        public string Delimiter { get; set; }
        public string DialType { get; set; }
        /// <summary>
        /// Each Col property has a Len counterpart named for the same field; all twelve default to
        /// 0 when unset.
        /// </summary>
        public int DateCol { get; set; }
        public int NumberCol { get; set; }
        public int DurationCol { get; set; }
        public int CostCol { get; set; }
        public int ExtentionCol { get; set; }
        public int TypeCol { get; set; }
        public int DateLen { get; set; }
        public int NumberLen { get; set; }
        public int DurationLen { get; set; }
        public int CostLen { get; set; }
        public int ExtentionLen { get; set; }
        public int TypeLen { get; set; }
        public string UnUsedExts { get; set; }
        public int TellephoneTypeID { get; set; }
        public string BlockedFilePath { get; set; }
        public bool EnableRoomBlocking { get; set; }  
    }
}
