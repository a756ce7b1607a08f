/*
 * Fetches the active venue's Booking.com reviews from the web service and stores each new one as a
 * survey. Reviews without an ID or already stored are skipped; the rest are matched to a contact
 * and reservation through their web reference, saved, and, when a review user is set, followed by
 * a note for that user. The method is synchronous with an out message, so it blocks on the async
 * survey and note calls with Result and Wait. It returns true with the count of added reviews, or
 * false with the exception message after logging it.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Wrapper;

namespace BelraBex
{
    public partial class SdlContact
    {
        /// <summary>
        /// Downloads the venue's Booking.com guest reviews (through the same service ReplyToBDCReview uploads the replies to)
        /// and stores the new ones as surveys, linked to the reservation and guest of the review's web reference.
        /// When a review user is set up (Interfaces.BDCReviewUserID) a note for that user points to the review.
        /// </summary>
        public static bool RetrieveBDCGuestReviews(out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                // A null result skips the loop and still reports 0 reviews retrieved.
                List<OnlineBDCGuestReviewsModel> reviews = new CommunicationWrapper(APIs.Cyvilin).Get<List<OnlineBDCGuestReviewsModel>>(
                    "/BookingCom/DownloadBDCGuestReviews?pVenueID=" + SdlCache.ActiveVenue.VenueID);

                int added = 0;

                if (reviews != null)
                {
                    foreach (var review in reviews)
                    {
                        if (string.IsNullOrEmpty(review.ReviewID)) continue;

                        // already stored
                        if (GetSurvey(review.ReviewID, -1).Result.SurveyID > 0) continue;

                        int reservationID;
                        string displayName;
                        // First matched by web reference and reviewer name, then by web reference
                        // alone; the second call's out values replace the first call's reservation
                        // and display name.
                        int contactID = SdhReservation.GetSurveyContact(review.WebResNumber, review.Reviewer.Name, out reservationID, out displayName);
                        if (contactID <= 0)
                            contactID = SdhReservation.GetSurveyContact(review.WebResNumber, string.Empty, out reservationID, out displayName);

                        // The review's venue is used when positive, else the active venue.
                        // DateReplied stays DateTime.MinValue when there is no reply text, and
                        // RepliedUserID is always -1.
                        Survey survey = new Survey()
                        {
                            VenueID = review.VenueID > 0 ? review.VenueID : SdlCache.ActiveVenue.VenueID,
                            ContactID = contactID,
                            ReservationID = reservationID,
                            CompletedDate = review.CreatedDate,
                            ReviewScore = review.Scoring.Score,
                            ValueScore = review.Scoring.Value,
                            CleanScore = review.Scoring.Clean,
                            FacilitiesScore = review.Scoring.Facilities,
                            LocationScore = review.Scoring.Location,
                            ServiceScore = review.Scoring.Service,
                            StaffScore = review.Scoring.Staff,
                            ComfortScore = review.Scoring.Comfort,
                            BDCReviewID = review.ReviewID,
                            Reviewer = review.Reviewer.Name,
                            ReviewerIsGenius = review.Reviewer.IsGenius,
                            ReviewHeader = review.Content.Headline,
                            Positive = review.Content.Positive,
                            Negative = review.Content.Negative,
                            Source = "Booking.com",
                            Reply = review.Reply.Text,
                            DateReplied = string.IsNullOrEmpty(review.Reply.Text) ? DateTime.MinValue : review.Reply.DateLastChanged,
                            RepliedUserID = -1,
                            HotelCode = review.HotelCode
                        };

                        // A survey that fails to save is not counted and gets no note.
                        if (!AddSurvey(survey).Result) continue;

                        added++;

                        // The note names the display name when one was found, else the reviewer; a
                        // score of 8 shows as "8.0", and the headline is added after a colon only
                        // when present.
                        if (SdlCache.Interfaces.BDCReviewUserID > 0)
                        {
                            var note = new SdlNoteModel()
                            {
                                Description = "Booking.com review received from " + (string.IsNullOrEmpty(displayName) ? review.Reviewer.Name : displayName) +
                                              " (score " + review.Scoring.Score.ToString("0.0") + ")" +
                                              (string.IsNullOrEmpty(review.Content.Headline) ? string.Empty : ": " + review.Content.Headline),
                                UserID = SdlCache.Interfaces.BDCReviewUserID,
                                ReservationID = reservationID,
                                ContactID = contactID,
                                DueDate = Methods.GetCurrentDate().Date,
                                BDCReviewID = review.ReviewID,
                                WebResNumber = review.WebResNumber ?? string.Empty
                            };

                            // Wait blocks until the note is saved; a failure here throws and ends
                            // the whole run.
                            SdlNote.Save(note, SdlCache.Interfaces.BDCReviewUserID).Wait();
                        }
                    }
                }

                pMessage = added.ToString() + " Booking.com review(s) retrieved";
                return true;
            }
            catch (Exception Ex)
            {
                // Any exception stops the loop; reviews saved before it stay saved, and the
                // message carries the exception text instead of the count.
                pMessage = Ex.Message;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SyncService, "Error retrieving Booking.com reviews", Ex);
            }
            return false;
        }
    }
}
