/*
 * Builds an HTML fragment describing one conference setup type for a bookmark: a short label when
 * the section is "Header", or a per-venue block when it is "Content". For content, the venues are
 * sorted by arrival. Each venue then gets its own database query against SxConferenceSetup,
 * filtered by the conference reservation, the venue's product and reservation, and the setup type.
 * Each venue that has rows adds a bold product name, a start date and a list of items. Setup type
 * 1 is rendered as a timed running order, and other types as descriptions with quantities.
 * Failures are logged and the text built up to that point is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Data.Common;
using System.Threading.Tasks;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Constants;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;


namespace BelraBex
{
    public partial class BookmarkClass
    {
        /// <summary>
        /// Any section other than "Header" or "Content" yields an empty string.
        /// </summary>
        private static async Task<string> fillConfSequenceBookmark(ConfSetupType pSetupType, List<SdhReservationModel> pVenues, string pSection, SdhReservationModel pRes)
        {
            var htmlText = string.Empty;
            var sqlQuery = string.Empty;
            int confResID = pRes.ConfResID;

            // Reassigns the local parameter to a new ordered list, so the venue blocks appear
            // chronologically while the caller's list keeps its order.
            pVenues = pVenues.OrderBy(r => r.DateArrival).ToList();

            if (pSection == "Header")
            {
                htmlText = pSetupType.Name + " :";
            }
            else if (pSection == "Content")
            {
                try
                {
                    for (int i = 0; i < pVenues.Count; i++)
                    {
                        int venueProductID = pVenues[i].ProductID;
                        int venueResID = pVenues[i].ReservationID;

                        // The two subqueries fetch the running-order menu item name and the
                        // quantity of the linked setup row, with the latter limited to the same
                        // reservation and product. Rows with a null ReservationID match every
                        // venue reservation of that product, and StartTime ordering keeps list
                        // items in time order.
                        sqlQuery =
                            "SELECT StartTime,Description,QTY,(SELECT MI.Name FROM SdlConferenceMenuItems MI WITH (NOLOCK) WHERE MI.ConferenceMenuItemID = SxConferenceSetup.RunningOrderMenuItemID),(SELECT CS.QTY FROM SxConferenceSetup CS WITH (NOLOCK) WHERE CS.ConferenceSetupID = SxConferenceSetup.RunningOrderConferenceSetupID AND CS.Conf_ReservationID=" + confResID + " AND CS.ProductID = " + venueProductID + " AND (CS.ReservationID=" + venueResID + " OR CS.ReservationID IS NULL)) " +
                            "FROM SxConferenceSetup WITH (NOLOCK) WHERE " +
                            "Conf_ReservationID=" + confResID + " AND ProductID=" + venueProductID + " AND (ReservationID=" +
                            venueResID + " OR ReservationID IS NULL) AND ConferenceSetupTypeID=" + pSetupType.ConfSetupTypeID + " ORDER BY StartTime";

                        // A fresh handler is opened and disposed for each venue.
                        using (var DB = DatabaseHandler.GetDatabaseHandler())
                        {
                            DB.CreateCommand(sqlQuery);
                            using (var SQLdta = await DB.ExecuteReader(true))
                            {
                                // Venues without matching rows contribute nothing, not even their
                                // name.
                                if (SQLdta.HasRows)
                                {
                                    htmlText = htmlText +"<span style=\"font-weight: bold; text-decoration: 2px solid;\">" + SdhProduct.GetProductName(pVenues[i].ProductID) + "</span>";
                                    // The venue's StartTime string is parsed as a TimeSpan, so
                                    // "09:30" added to the arrival date gives 09:30 on that day. A
                                    // value that cannot be parsed throws and lands in the catch
                                    // below.
                                    var startDateVenue = pVenues[i].DateArrival.Date.Add(TimeSpan.Parse(pVenues[i].StartTime));
                                    htmlText = htmlText + " - Start Date : " + startDateVenue.ToString("dddd, dd MMMM yyyy");
                                    
                                    htmlText += "<ul style=\"list-style-type: none; margin: 0; padding: 0;\">";
                                    while (await SQLdta.ReadAsync())
                                    {
                                        string startTime = (await SQLdta.IsDBNullAsync(0)) ? "" : SQLdta.GetString(0);
                                        string description = SQLdta.GetString(1);
                                        // A null quantity becomes -1, so neither branch at the
                                        // quantity check renders it; a quantity of 0 is likewise
                                        // skipped.
                                        int qty = await SQLdta.IsDBNullAsync(2) ? -1 : Convert.ToInt32(SQLdta.GetInt32(2));
                                        string menuItemName = (await SQLdta.IsDBNullAsync(3)) ? "" : SQLdta.GetString(3);
                                        // Defaults to 0 when no linked running-order setup row
                                        // exists.
                                        int runOrderQTY = await SQLdta.IsDBNullAsync(4) ? 0 : Convert.ToInt32(SQLdta.GetInt32(4));
                                        if (pSetupType.ConfSetupTypeID == 1)
                                        {
                                            // Tests the raw column rather than menuItemName, so a
                                            // menu item whose name is empty still gets the "name
                                            // (qty)" form.
                                            if (!(await SQLdta.IsDBNullAsync(3)))
                                            {
                                                htmlText = htmlText + "<li>" + startTime + " - " + menuItemName + " (" + runOrderQTY.ToString() + ") - " + description + "</li>";
                                            }
                                            else
                                            {
                                                htmlText = htmlText + "<li>" + startTime + " - " + description + "</li>";
                                            }
                                        }
                                        else
                                        {
                                            if (qty > 1)
                                            {
                                                // For example, description "Chairs" with qty 3
                                                // renders as "Chairs X 3".
                                                htmlText = htmlText + "<li>" + description + " X " + qty.ToString() + "</li>";
                                            }
                                            else if (qty == 1)
                                            {
                                                htmlText = htmlText + "<li>" + description + "</li>";
                                            }
                                        }
                                    }
                                    htmlText += "</ul>";
                                }
                            }
                        }
                    }

                    // Reached only when no venue produced rows, giving the bookmark a visible
                    // placeholder.
                    if (string.IsNullOrEmpty(htmlText))
                    {
                        htmlText = "<span>n/a</span>";
                    }
                }
                catch (Exception ex)
                {
                    // After an exception the placeholder step is skipped, and the partial fragment
                    // appended so far is returned.
                    Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Warning, "Couldn't fill Conference Bookmarks", ex, false);
                }
            }

            return htmlText;
        }
    }
}
