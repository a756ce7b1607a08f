/*
 * Builds the list of announcement SMS messages sent for the active venue on one day, with delivery
 * state from Twilio. A search request goes to the web API. Each returned message becomes a
 * CommunicationModel in a parallel loop, is filtered by category, and gets its status fetched by
 * Sid; failed messages are dropped. TwilioClient is global state, initialised just before the loop
 * and invalidated after it. The result is sorted newest first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.SHD.Models;
using static Infrastructure.Common.SHD.Structs;
using Twilio;
using Twilio.Rest.Api.V2010.Account;
using Wrapper;

namespace BelraBex
{
    public class GarletorCommunication
    {
        public static async Task<List<CommunicationModel>> LoadCommunicationData(DateTime pSentDate, int pCategoryID)
        {
            var communications = new ConcurrentBag<CommunicationModel>();

            try
            {
                // The range runs from pSentDate as given to the last second of that day, e.g. a
                // 09:30 start gives 09:30 to 23:59:59 on the same date.
                var param = new SHDSmsSearchParam
                {
                    pClientID = GarletorCache.ActiveVenue.VenueID,
                    pStartDate = pSentDate,
                    pEndDate = pSentDate.Date.AddDays(1).AddSeconds(-1)
                };

                var smsBoxData = await new CommunicationWrapper(APIs.WEB_GARLETOR).PostAsync<IEnumerable<Smss>>("/Sms/Search?pType=" + CommunicationTypes.Announcement, param);
                // An empty search result skips Twilio setup entirely and yields an empty list.
                if (smsBoxData.Any())
                {
                    TwilioClient.Init("TWILIO_ACCOUNT_SID", "TWILIO_AUTH_TOKEN");
                    // Iterations run on several threads, which is why results go into a
                    // ConcurrentBag; its order is lost until the final sort.
                    Parallel.ForEach(smsBoxData, sms => {
                        CommunicationModel announcement = new CommunicationModel
                        {
                            CommunicationID = sms.Smsid,
                            Message = sms.Smsdata,
                            TelNumber = sms.TelNumber,
                            DateSent = sms.DateSend ?? DateTime.MinValue,
                            UserName = sms.Name,
                            CategoryID = sms.CommunicationType,
                            Sid = sms.Sid
                        };
                        // A negative pCategoryID keeps every category, e.g. -1 keeps all, while 3
                        // keeps only messages whose type is 3.
                        if (pCategoryID >= 0 && pCategoryID != announcement.CategoryID) return;

                        // GetName gives null for a type with no matching enum member, which
                        // becomes an empty name here.
                        announcement.CategoryName = Enum.GetName(typeof(CommunicationTypes), announcement.CategoryID) ?? string.Empty;

                        if (!string.IsNullOrEmpty(announcement.Sid))
                        {
                            // Fetch is a blocking network call made once per message that has a
                            // Sid.
                            MessageResource twilioMessage = MessageResource.Fetch(announcement.Sid);
                            if (twilioMessage != null)
                            {
                                // A read message is also counted as delivered.
                                if (twilioMessage.Status == MessageResource.StatusEnum.Read)
                                {
                                    announcement.Read = announcement.Delivered = true;
                                }
                                else if (twilioMessage.Status == MessageResource.StatusEnum.Delivered)
                                {
                                    announcement.Delivered = true;
                                }

                                // Messages Twilio reports as failed are left out of the result;
                                // messages with no Sid are always kept.
                                if (twilioMessage.Status == MessageResource.StatusEnum.Failed) return;
                            }
                        }

                        communications.Add(announcement);
                    });
                    TwilioClient.Invalidate();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one thrown inside the parallel loop, is rethrown with the
                // original as inner exception.
                throw new Exception("Could not load Communication data", ex);
            }

            // Messages with no send date got DateTime.MinValue, so they sort to the end.
            return communications.OrderByDescending(obj => obj.DateSent).ToList();
        }
    }
}
