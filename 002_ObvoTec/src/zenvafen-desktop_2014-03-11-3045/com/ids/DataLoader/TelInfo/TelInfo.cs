/*
 * Holds one venue's telephone setup in memory: a file name, a delimiter, dial type and file type,
 * a column position and length for each field, unused extensions, and room-blocking settings. It
 * reads and writes this setup through Legacy2API. The active venue is fetched once per instance
 * and decides which venue both SaveInfo and LoadAll use. Callers set the values through properties
 * and then call SaveInfo. SaveInfo copies them into a TelSetupFormInfo, stores it, and reloads
 * every field through LoadAll.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using JalvaVel;

namespace ObvoTec
{

    public class TelInfo
    {

        /// <summary>
        /// A field initializer runs whenever an instance is created, so the venue is captured once
        /// and kept. If the active venue changes later, this object still saves and loads the venue
        /// it started with. If the call returns null, both SaveInfo and LoadAll throw when they
        /// read VenueID.
        /// </summary>
        private SdlVenueInfoModel mActiveVenue = JalvaVel.Legacy2API.GetActiveVenue();
        /// <summary>
        /// Until LoadAll runs, every field keeps the default set here: zero, an empty string or
        /// false. Saving a fresh instance without loading first stores these defaults, and the
        /// empty strings are sent as "NULL".
        /// </summary>
        private int mProductID = 0;
        private int mTelSetupID = 0;
        private int mVenueID = 0;
        private int mFileTypeID = 0;
        private string mFileName = "";
        private string mUnUsedExts = "";
        private string mDelimiter = "";
        private string mDialType = "";
        private int mDateCol = 0;
        private int mNumberCol = 0;
        private int mDurationCol = 0;
        private int mCostCol = 0;
        private int mExtentionCol = 0;
        private int mTypeCol = 0;
        private int mDateLen = 0;
        private int mNumberLen = 0;
        private int mDurationLen = 0;
        private int mCostLen = 0;
        private int mExtentionLen = 0;
        private int mTypeLen = 0;
        private bool mEnableRoomBlocking = false;
        private string mBlockedFilePath = "";
        private int mTellephoneTypeID = 0;

        public string BlockedFilePath
        {
            get
            {
                return mBlockedFilePath;
            }

            set
            {
                mBlockedFilePath = value;
            }
        }

        public int TellephoneTypeID
        {
            get
            {
                return mTellephoneTypeID;
            }

            set
            {
                mTellephoneTypeID = value;
            }
        }

        public bool EnableRoomBlocking
        {
            get
            {
                return mEnableRoomBlocking;
            }

            set
            {
                mEnableRoomBlocking = value;
            }
        }

        public int ProductID
        {
            get
            {
                return mProductID;
            }

            set
            {
                mProductID = value;
            }
        }
        /// <summary>
        /// There is no setter, and nothing in this class assigns mTelSetupID, so this property
        /// always reads 0.
        /// </summary>
        public int TelSetupID
        {
            get
            {
                return mTelSetupID;
            }
        }
        /// <summary>
        /// Only LoadAll sets this value, so it reads 0 before the first load. It comes from the
        /// venue captured at construction, not from the loaded record.
        /// </summary>
        public int VenueID
        {
            get
            {
                return mVenueID;
            }
        }
        public int FileTypeID
        {
            get
            {
                return mFileTypeID;
            }

            set
            {
                mFileTypeID = value;
            }
        }
        public string UnUsedExts
        {
            get
            {
                return mUnUsedExts;
            }

            set
            {
                mUnUsedExts = value;
            }
        }
        public string FileName
        {
            get
            {
                return mFileName;
            }

            set
            {
                mFileName = value;
            }
        }
        public string Delimiter
        {
            get
            {
                return mDelimiter;
            }

            set
            {
                mDelimiter = value;
            }
        }
        public string DialType
        {
            get
            {
                return mDialType;
            }

            set
            {
                mDialType = value;
            }
        }
        /// <summary>
        /// This property and the other Col and Len properties pass values straight through. Nothing
        /// here checks their range or compares them with Delimiter.
        /// </summary>
        public int DateCol
        {
            get
            {
                return mDateCol;
            }

            set
            {
                mDateCol = value;
            }
        }
        public int NumberCol
        {
            get
            {
                return mNumberCol;
            }

            set
            {
                mNumberCol = value;
            }
        }
        public int DurationCol
        {
            get
            {
                return mDurationCol;
            }

            set
            {
                mDurationCol = value;
            }
        }
        public int CostCol
        {
            get
            {
                return mCostCol;
            }

            set
            {
                mCostCol = value;
            }
        }
        public int ExtentionCol
        {
            get
            {
                return mExtentionCol;
            }

            set
            {
                mExtentionCol = value;
            }
        }
        public int TypeCol
        {
            get
            {
                return mTypeCol;
            }

            set
            {
                mTypeCol = value;
            }
        }
        public int DateLen
        {
            get
            {
                return mDateLen;
            }

            set
            {
                mDateLen = value;
            }
        }
        public int NumberLen
        {
            get
            {
                return mNumberLen;
            }

            set
            {
                mNumberLen = value;
            }
        }
        public int DurationLen
        {
            get
            {
                return mDurationLen;
            }

            set
            {
                mDurationLen = value;
            }
        }
        public int CostLen
        {
            get
            {
                return mCostLen;
            }

            set
            {
                mCostLen = value;
            }
        }
        public int ExtentionLen
        {
            get
            {
                return mExtentionLen;
            }

            set
            {
                mExtentionLen = value;
            }
        }
        public int TypeLen
        {
            get
            {
                return mTypeLen;
            }

            set
            {
                mTypeLen = value;
            }
        }
        /// <summary>
        /// Returns true on every path that finishes. A failure in the save or the reload shows up
        /// as an exception, never as false.
        /// </summary>
        public bool SaveInfo()
        {
            TelSetupFormInfo info = new TelSetupFormInfo();
            info.FileTypeID = this.FileTypeID;
            info.ProductID = this.ProductID;
            // Each string is trimmed, and a null, empty or whitespace-only value is sent as the
            // four-character text "NULL". For example, " calls.txt " is sent as "calls.txt", and "
            // " is sent as "NULL". The same rule applies to Delimiter, so a delimiter that is only
            // a space or a tab is also sent as "NULL".
            info.FileName = (this.FileName == null || this.FileName.Trim().Length == 0) ? "NULL" : this.FileName.Trim();
            info.Delimiter = (this.Delimiter == null || this.Delimiter.Trim().Length == 0) ? "NULL" : this.Delimiter.Trim();
            info.DialType = (this.DialType == null || this.DialType.Trim().Length == 0) ? "NULL" : this.DialType.Trim();
            // The numeric and boolean values are copied as they are, with no conversion or check,
            // so a zero column or length is stored as zero.
            info.DateCol = this.DateCol;
            info.NumberCol = this.NumberCol;
            info.DurationCol = this.DurationCol;
            info.CostCol = this.CostCol;
            info.ExtentionCol = this.ExtentionCol;
            info.TypeCol = this.TypeCol;
            info.DateLen = this.DateLen;
            info.NumberLen = this.NumberLen;
            info.DurationLen = this.DurationLen;
            info.CostLen = this.CostLen;
            info.ExtentionLen = this.ExtentionLen;
            info.TypeLen = this.TypeLen;
            info.UnUsedExts = (this.UnUsedExts == null || this.UnUsedExts.Trim().Length == 0) ? "NULL" : this.UnUsedExts.Trim();
            info.TellephoneTypeID = this.TellephoneTypeID;
            info.BlockedFilePath = (this.BlockedFilePath == null || this.BlockedFilePath.Trim().Length == 0) ? "NULL" : this.BlockedFilePath.Trim();
            info.EnableRoomBlocking = this.EnableRoomBlocking;
            // The setup is saved under the venue captured at construction, not under the VenueID
            // property. The two can differ only before the first LoadAll, when VenueID is still 0.
            Legacy2API.SaveTelSetup(info, mActiveVenue.VenueID);
            // Reloading right after the save replaces every field with what GetTelSetupFormInfo
            // returns for the venue. After this, the properties show the stored record instead of
            // the values the caller set, and VenueID is filled in. LoadAll's return value is
            // ignored here.
            LoadAll();
            return true;
        }
        /// <summary>
        /// Overwrites every field except mTelSetupID with the record stored for the captured venue,
        /// and returns true once the copy finishes.
        /// </summary>
        public bool LoadAll()
        {
            var info = new TelSetupFormInfo();
            // The first field copy dereferences this result. If it is null, the method throws
            // before any field has changed.
            info = Legacy2API.GetTelSetupFormInfo(mActiveVenue.VenueID);

            mFileTypeID = info.FileTypeID;
            mProductID = info.ProductID;
            // Unlike the other fields, this one comes from the captured venue rather than from the
            // loaded record.
            mVenueID = mActiveVenue.VenueID;
            // Strings are taken exactly as the record returns them, with no trimming and no
            // conversion of "NULL". Whatever the store holds for a blank value is what the
            // properties will return.
            mFileName = info.FileName;
            mUnUsedExts = info.UnUsedExts;
            mDelimiter = info.Delimiter;
            mDialType = info.DialType;
            mDateCol = info.DateCol;
            mNumberCol = info.NumberCol;
            mDurationCol = info.DurationCol;
            mCostCol = info.CostCol;
            mExtentionCol = info.ExtentionCol;
            mTypeCol = info.TypeCol;
            mDateLen = info.DateLen;
            mNumberLen = info.NumberLen;
            mDurationLen = info.DurationLen;
            mCostLen = info.CostLen;
            mExtentionLen = info.ExtentionLen;
            mTypeLen = info.TypeLen;
            mTellephoneTypeID = info.TellephoneTypeID;
            mBlockedFilePath = info.BlockedFilePath;
            mEnableRoomBlocking = info.EnableRoomBlocking;

            return true;
        }

    }
}
