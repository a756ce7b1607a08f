/*
 * Fetches the active venue's guest-review property scores from a remote service and writes the
 * five scores to the venue's SdVenues row. It then copies them onto the cached active venue, and
 * reports the outcome through pMessage and the bool result.
 */
using System;
using System.Data;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.PMS2WEB.Models;
using Logging;
using Wrapper;

namespace BelraBex
{
    public partial class SdlContact
    {
        /// <summary>
        /// Downloads the venue's Booking.com guest-review property scores (overall, clean, location, comfort, value) from the
        /// service the guest reviews come from (RetrieveBDCGuestReviews) and keeps them on the venue (SdVenues.Review*Score).
        /// </summary>
        public static bool RetrieveBDCGRPropertyScores(out string pMessage)
        {
            // pMessage is set before any work, so every return path leaves it assigned, including
            // the one through the catch.
            pMessage = string.Empty;
            try
            {
                OnlineBDCGuestReviewsModel.BDCOvarallScore? scores = new CommunicationWrapper(APIs.Cyvilin).Get<OnlineBDCGuestReviewsModel.BDCOvarallScore?>(
                    "/BookingCom/DownloadBDCGRPropertyScores?pVenueID=" + SdlCache.ActiveVenue.VenueID);

                // A null reply means no scores arrived, and the method stops before touching the
                // database or the cache.
                if (scores == null)
                {
                    pMessage = "No Booking.com property scores received";
                    return false;
                }

                // scores is a nullable struct, so Value unwraps it once; the later
                // score.Value.Score is the value-for-money part of the score.
                var score = scores.Value;
                string SQL = "UPDATE SdVenues SET ReviewTotalScore=@ReviewTotalScore,ReviewCleanScore=@ReviewCleanScore,ReviewLocationScore=@ReviewLocationScore," +
                             "ReviewComfortScore=@ReviewComfortScore,ReviewValueScore=@ReviewValueScore WHERE VenueID=@VenueID";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    // Each column takes the Score of its own part; the review count is used only
                    // in the message.
                    DB.AddParameter("@ReviewTotalScore", DbType.Single, score.ReviewScore.Score);
                    DB.AddParameter("@ReviewCleanScore", DbType.Single, score.Clean.Score);
                    DB.AddParameter("@ReviewLocationScore", DbType.Single, score.Location.Score);
                    DB.AddParameter("@ReviewComfortScore", DbType.Single, score.Comfort.Score);
                    DB.AddParameter("@ReviewValueScore", DbType.Single, score.Value.Score);
                    DB.AddParameter("@VenueID", DbType.Int32, SdlCache.ActiveVenue.VenueID);

                    // Zero rows affected means no SdVenues row has the active VenueID, so the
                    // cache is left unchanged and false is returned.
                    if (DB.ExecuteNonQuery().Result <= 0)
                    {
                        pMessage = "Venue " + SdlCache.ActiveVenue.VenueID + " not found";
                        return false;
                    }
                }

                // The cache is updated only after the UPDATE has hit a row, so the cached venue
                // never shows scores the table lacks.
                SdlCache.ActiveVenue.ReviewTotalScore = score.ReviewScore.Score;
                SdlCache.ActiveVenue.ReviewCleanScore = score.Clean.Score;
                SdlCache.ActiveVenue.ReviewLocationScore = score.Location.Score;
                SdlCache.ActiveVenue.ReviewComfortScore = score.Comfort.Score;
                SdlCache.ActiveVenue.ReviewValueScore = score.Value.Score;

                // The overall score is printed with one decimal, so 8.46 gives "8.5", followed by
                // the review count.
                pMessage = "Booking.com property score " + score.ReviewScore.Score.ToString("0.0") + " (" + score.ReviewScore.ReviewCount + " reviews) retrieved";
                return true;
            }
            catch (Exception Ex)
            {
                // Any failure in the download or the write ends here: the exception text becomes
                // pMessage and the error is logged against the venue.
                pMessage = Ex.Message;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SyncService, "Error retrieving Booking.com property scores", Ex);
            }
            // Reached only from the catch.
            return false;
        }
    }
}
