/*
 * Holds one set of endpoint strings, all null until assigned, which
 * LordaliaEndpointConfig.Initialize copies into its static properties.
 */
#region


#endregion

namespace AzurePortal
{
	public class LordaliaEndpointManager
	{
		public string SHDAPI { get; set; }
		public string PMS2WEBAPI { get; set; }
		public string LogsAPI { get; set; }
		public string LordaliaAPI { get; set; }
		public string ShortUrlAPI { get; set; }
		public string GOS { get; set; }
		public string EGuest { get; set; }

		public string DocumentViewer { get; set; }
	}
}
