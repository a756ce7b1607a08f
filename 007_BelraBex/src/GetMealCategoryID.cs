/*
 * Classifies the current moment as breakfast, lunch or dinner by comparing Methods.GetCurrentDate
 * against today's meal boundaries. Each built-in default boundary is replaced by the active
 * venue's configured time whenever that text parses as a TimeSpan.
 */
using System;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
   public partial class SdhTransaction
    {
        /// <summary>
        /// Returns the MealCategory based on the time of day
        /// -1=none, 1=breakfast, 2=lunch, 3=dinner
        /// </summary>
        public static int GetMealCategoryEnum()
        {
            System.DateTime mNow = Methods.GetCurrentDate();
            DateTime mBreakfastEndTime = new DateTime(mNow.Year, mNow.Month, mNow.Day, 11, 0, 0);
            DateTime mLunchEndTime = new DateTime(mNow.Year, mNow.Month, mNow.Day, 17, 59, 59);
            DateTime mDinnerStartTime = new DateTime(mNow.Year, mNow.Month, mNow.Day, 18, 0, 0);
            DateTime mDinnerEndTime = new DateTime(mNow.Year, mNow.Month, mNow.Day, 23, 59, 59);

            TimeSpan mTime;
            if (TimeSpan.TryParse(SdlCache.ActiveVenue.BreakfastEndTime.Trim(), out mTime))
            {
                // Subtracting TimeOfDay gives midnight of today, so a venue value of 10:30 yields
                // today at 10:30.
                mBreakfastEndTime = mNow.Subtract(mNow.TimeOfDay).Add(mTime);
            }
            if (TimeSpan.TryParse(SdlCache.ActiveVenue.LunchEndTime.Trim(), out mTime))
            {
                mLunchEndTime = mNow.Subtract(mNow.TimeOfDay).Add(mTime);
            }
            if (TimeSpan.TryParse(SdlCache.ActiveVenue.DinnerStartTime.Trim(), out mTime))
            {
                mDinnerStartTime = mNow.Subtract(mNow.TimeOfDay).Add(mTime);
            }
            if (TimeSpan.TryParse(SdlCache.ActiveVenue.DinnerEndTime.Trim(), out mTime))
            {
                mDinnerEndTime = mNow.Subtract(mNow.TimeOfDay).Add(mTime);
            }

        // Breakfast runs from yesterday's dinner end up to breakfast end. With the defaults, 02:00
        // is after yesterday 23:59:59 and before 11:00, so it returns 1.
        if (mNow > mDinnerEndTime.AddDays(-1) && mNow <= mBreakfastEndTime)
        {
         return 1;  //breakfast
        }
        // Lunch covers everything after breakfast end up to and including dinner start. With the
        // defaults, 14:00 returns 2, and so does exactly 18:00:00.
        if (mNow > mBreakfastEndTime && mNow <= mDinnerStartTime)
        {
         return 2;  //lunch
        }
        if (mNow > mDinnerStartTime && mNow <= mDinnerEndTime)
        {
         return 3;  //dinner
        }
        // Reached when no window matches. For example, with DinnerEndTime configured as 22:00, a
        // time of 22:30 falls past today's dinner end and before nothing else.
        return -1;
        }
    }
}
