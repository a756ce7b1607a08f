using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Amazon;
using Amazon.Kinesis;
using Amazon.Kinesis.Model;
using Amazon.Runtime;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using Newtonsoft.Json;

namespace BelraBex.Interfaces
{
    /// <summary>
    /// Pushes a saved reservation to the venue's CRM stream (AWS Kinesis, SdlCache.Interfaces.CRMProvider > 0):
    /// the access ID and key and the stream name are the venue's CRM settings; the AWS region comes from the
    /// LORDALIA_KINESIS_REGION setting (e.g. eu-west-1), or LORDALIA_KINESIS_URL points the client at another endpoint.
    /// </summary>
    public class KinesisService
    {
        public async Task UploadKinesisPayloadAsync(SdhReservationModel pModel)
        {
            var interfaces = SdlCache.Interfaces;
            try
            {
                var config = new AmazonKinesisConfig();
                string url = System.Environment.GetEnvironmentVariable("LORDALIA_KINESIS_URL");
                if (!string.IsNullOrEmpty(url))
                    config.ServiceURL = url;
                else
                    config.RegionEndpoint = RegionEndpoint.GetBySystemName(System.Environment.GetEnvironmentVariable("LORDALIA_KINESIS_REGION") ?? "eu-west-1");

                using (var client = new AmazonKinesisClient(new BasicAWSCredentials(interfaces.CRMAccessID, interfaces.CRMAccessKey), config))
                using (var data = new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(pModel))))
                {
                    await client.PutRecordAsync(new PutRecordRequest
                    {
                        StreamName = interfaces.CRMStreamName,
                        PartitionKey = pModel.ReservationID.ToString(),
                        Data = data
                    });
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Kinesis push of reservation #" + pModel.ReservationID + " failed", ex);
            }
        }
    }
}
