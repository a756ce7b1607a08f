using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;
using JalvaVel;

namespace Server
{
    public class GOAFunctions
    {
        /// <summary>
        /// CheckForBackups()
        /// this function will source the list of Lordalia Downloads for a venue
        /// if a request is for a backup, it will call sendbackup and then delete the backup request
        /// </summary>
        /// <param name="pVenueID"></param>
        public static void CheckForBackups(int pVenueID)
        {
            try
            {
                List<DownloadStruct> lDownloadRequests = new List<DownloadStruct>();
                lDownloadRequests = JalvaVel.Legacy2API.GOADownloadRequestList(pVenueID);
                if (lDownloadRequests != null && lDownloadRequests.Count > 0)
                {
                    lDownloadRequests = lDownloadRequests.Where(req => req.VenueID == pVenueID).ToList();
                    //if its a backup
                    if (lDownloadRequests.Count > 0 && lDownloadRequests[0].RequestTypeID == (int)LordaliaRequestType.LordaliaBackup)
                    {
                        sendbackup(lDownloadRequests[0], pVenueID);
                        //now remove the backup from list if any
                        foreach (DownloadStruct lReq in lDownloadRequests)
                        {
                            if (lReq.RequestTypeID == (int)LordaliaRequestType.LordaliaBackup)
                            {
                                Legacy2API.GOARemoveRequest(lReq.RequestID);
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(pVenueID, LordaliaLogType.LordaliaErrorLog, "Could not CheckForBackups() - ", ex);
            }
        }


        /// <summary>
        /// sendbackup()
        /// this function will mark the request as completed and, when that succeeds,
        /// upload the backup file
        /// </summary>
        /// <param name="pRequest"></param>
        /// <param name="pVenueID"></param>
        private static void sendbackup(DownloadStruct pRequest, int pVenueID)
        {
            try
            {
                if (pRequest.VenueID != pVenueID || pRequest.RequestID < 0)
                    return;

                //first, mark the request as done, then upload
                if (Legacy2API.GOARemoveRequest(pRequest.RequestID))
                {
                    //upload backup file
                    if (!FTPClient.UploadBackup(pVenueID))
                        CustomLogger.CreateLog(pVenueID, LordaliaLogType.LordaliaErrorLog, "Could Not Upload Backup !");
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(pVenueID, LordaliaLogType.LordaliaErrorLog, "Could Not Upload Backup - RequestID: " + pRequest.RequestID + " | ", ex);
            }
        }
    }
}
