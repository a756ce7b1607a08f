/*
 * Holds one guest review for a venue: its dates, the linked reservation number, the reply, the
 * reviewer, the scores and the review text. Those four parts are nested structs and can never be
 * null. An absent reply is therefore a default struct whose Text is null.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineBDCGuestReviewsModel
    {
        public string ReviewID { get; set; }
        public int VenueID { get; set; }
        public string HotelCode { get; set; }

        public DateTime CreatedDate { get; set; }
        public DateTime DateLastChanged { get; set; }

        public string WebResNumber { get; set; }

        /// <summary>
        /// BDCReply is a struct returned by a property, so a statement such as Reply.Text = value
        /// does not compile. Build a new BDCReply and assign the whole value instead.
        /// </summary>
        public BDCReply Reply { get; set; }

        public BDCReviewer Reviewer { get; set; }

        public BDCScoring Scoring { get; set; }

        public BDCContent Content { get; set; }

        #region Structs
        public struct BDCReply
        {
            public string Text { get; set; }
            public DateTime DateLastChanged { get; set; }
        }

        public struct BDCReviewer
        {
            public string CountryCode { get; set; }
            public string Name { get; set; }
            public bool IsGenius { get; set; }
        }

        public struct BDCContent
        {
            public string LanguageCode { get; set; }
            public string Headline { get; set; }
            public string Positive { get; set; }
            public string Negative { get; set; }
        }

        /// <summary>
        /// Every category score is a float. Zero is also the default, so an unscored category
        /// cannot be told from one scored 0.
        /// </summary>
        public struct BDCScoring
        {
            public float Score { get; set; }
            public float Clean { get; set; }
            public float Facilities { get; set; }
            public float Location { get; set; }
            public float Service { get; set; }
            public float Staff { get; set; }
            public float Value { get; set; }
            public float Comfort { get; set; }
        }

        /// <summary>
        /// Pairs the overall score and four category scores with their review counts through
        /// BDCScore. No property of this class has this type.
        /// </summary>
        public struct BDCOvarallScore
        {
            public BDCScore ReviewScore { get; set; }
            public BDCScore Clean { get; set; }
            public BDCScore Location { get; set; }
            public BDCScore Comfort { get; set; }
            public BDCScore Value { get; set; }
        }

        public struct BDCScore
        {
            public int ReviewCount { get; set; }
            public float Score { get; set; }
        }

        #endregion
    }
}
