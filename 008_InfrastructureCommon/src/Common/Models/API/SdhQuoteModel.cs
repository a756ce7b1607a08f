/*
 * Holds a quote for accommodation and conference bookings: contacts, accounts, remarks, arrival
 * and departure dates, currency details and two product lists. Two pairs of properties are kept in
 * step through their setters: RateNameID with CustomRateID, and ConfRateNameID with
 * ConfCustomRateID. Choosing a regular rate clears the custom rate ID, and giving a positive
 * custom rate ID switches the rate name to the custom rate value. The application-aware
 * constructor sets the starting rate names and the departure date.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

namespace Infrastructure.Common.Models
{
    public class SdhQuoteModel
    {
        public int ReferralID { get; set; }
        public int ConfTypeID { get; set; } = -1;
        public int OtherAccID { get; set; } = -1;
        public int AgentAccountID { get; set; }
        public int PayByContactID { get; set; } = -1;
        public int QuoteID { get; set; } = -1;
        public int UserID { get; set; } = -1;
        public int BookedByContactID { get; set; } = -1;
        public int ContactID { get; set; } = -1;
        public bool IsActive { get; set; } = true;
        public string GroupName { get; set; } = string.Empty;
        public bool IsWaitlist { get; set; }
        public bool IsConverted { get; set; }
        public string Remarks { get; set; } = string.Empty;
        public string AccomRemarks { get; set; } = string.Empty;
        /// <summary>
        /// Each date initializer calls Methods.GetCurrentDate on its own when the object is built,
        /// before any constructor body runs.
        /// </summary>
        public DateTime DateCreated { get; set; } = Methods.GetCurrentDate();
        public DateTime DateArrival { get; set; } = Methods.GetCurrentDate();
        public DateTime DateDeparture { get; set; } = Methods.GetCurrentDate();
        public DateTime AccomArrivalDateTime { get; set; } = Methods.GetCurrentDate();
        public DateTime AccomDepartureDateTime { get; set; } = Methods.GetCurrentDate();
        public bool AccomIs24Hours { get; set; } = true;
        public DateTime ConfArrivalDateTime { get; set; } = Methods.GetCurrentDate();
        public DateTime ConfDepartureDateTime { get; set; } = Methods.GetCurrentDate();
        public int FolioNumber { get; set; } = -1;
        public DateTime ConvertedDate { get; set; }
        public int ConvertedByID { get; set; } = -1;
        public int TaxID { get; set; } = -1;
        public int CurrencyNumber { get; set; } = -1;
        /// <summary>
        /// CurrencyRate starts at -1 here, unlike the reservation model, where it starts at 0.
        /// </summary>
        public decimal CurrencyRate { get; set; } = -1;
        public DateTime CurrencyDateTime { get; set; } = Methods.GetCurrentDate();
        /// <summary>
        /// These backing fields start at -1, while mRateNameID and mConfRateNameID below have no
        /// initializer and start at 0. Field initializers bypass the setters, so a
        /// default-constructed quote keeps these raw values.
        /// </summary>
        private int mCustomRateID = -1;
        private int mConfCustomRateID = -1;

        /// <summary>
        /// Both product lists start as null.
        /// </summary>
        public List<SdhQuoteProduct> Products { get; set; }
        public List<SdhQuoteProduct> AccProducts { get; set; }
        public bool Saved { get; set; }
        public bool ExcludeLocalPricePDF { get; set; }
        public bool ExcludeForeignPricePDF { get; set; }

        public SdhQuoteModel()
        {
        }

        /// <summary>
        /// Only the CMS app gets a conference rate name and a departure one day after the current
        /// date. Other apps leave the conference rate at its raw default and depart on the current
        /// date.
        /// </summary>
        public SdhQuoteModel(ShAppTypes pCurrentApp, int pResRateNameID, int pConfRateNameID, DateTime pNow)
        {
            RateNameID = pResRateNameID;
            if (pCurrentApp == ShAppTypes.CMS)
            {
                ConfRateNameID = pConfRateNameID;
            }

            if (pCurrentApp == ShAppTypes.CMS)
            {
                DateDeparture = Methods.GetCurrentDate().AddDays(1);
            }
            else
            {
                DateDeparture = Methods.GetCurrentDate();
            }
        }

        /// <summary>
        /// Setting any value other than the custom rate value also sets CustomRateID to -1, while
        /// assigning the custom rate value leaves CustomRateID as it was.
        /// </summary>
        public int RateNameID
        {
            get { return mRateNameID; }
            set
            {
                mRateNameID = value;
                if (mRateNameID != (int)RegularRateNameTypes.CustomRate)
                {
                    CustomRateID = -1;
                }
            }
        }

        /// <summary>
        /// A value above zero first sets RateNameID to the custom rate; that setter sees the custom
        /// value and leaves CustomRateID alone, so the calls end there. Example: CustomRateID = 7
        /// gives a custom RateNameID and CustomRateID 7, and setting RateNameID to another rate
        /// afterwards resets CustomRateID to -1. Zero or negative values are stored without
        /// touching RateNameID.
        /// </summary>
        public int CustomRateID
        {
            get { return mCustomRateID; }
            set
            {
                if (value > 0)
                {
                    RateNameID = (int)RegularRateNameTypes.CustomRate;
                }

                mCustomRateID = value;
            }
        }
        /// <summary>
        /// Follows the same rule as CustomRateID, applied to ConfRateNameID.
        /// </summary>
        public int ConfCustomRateID
        {
            get { return mConfCustomRateID; }
            set
            {
                if (value > 0)
                {
                    ConfRateNameID = (int)RegularRateNameTypes.CustomRate;
                }

                mConfCustomRateID = value;
            }
        }
        private int mRateNameID;

        /// <summary>
        /// Mirrors RateNameID: any non-custom value resets ConfCustomRateID to -1, and that setter
        /// stores -1 without calling back into this one.
        /// </summary>
        public int ConfRateNameID
        {
            get { return mConfRateNameID; }
            set
            {
                mConfRateNameID = value;
                if (mConfRateNameID != (int)RegularRateNameTypes.CustomRate)
                {
                    ConfCustomRateID = -1;
                }
            }
        }
        private int mConfRateNameID;
    }
}
