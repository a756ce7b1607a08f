/*
 * Describes one outgoing SMS request as flat properties. These cover the sending application's
 * build, name and version, customer and credentials, the message payload with its class, encoding
 * and header, sender identity, scheduled send time, time-to-live, message type and a list of
 * recipients. Each recipient carries a mobile number, a name and a sequence number.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Infrastructure.Common.Models
{
	public class SMSModel
	{
		public class RecipientModel
		{
			public string mobileField { get; set; }
			public string nameField { get; set; }
			public long seq_NoField { get; set; }
		}

		// the kinds of message that typeField carries (the senders set 0 for a text message)
		public static class MessageTypeModel
		{
			public const int TEXT = 0;
		}

		public string appBuildField { get; set; }
		public string appNameField { get; set; }
		public string appVersionField { get; set; }
		public string customerIDField { get; set; }
		public string dataField { get; set; }
		public string dataClassField { get; set; }
		public string dataEncodingField { get; set; }
		public string dataHeaderField { get; set; }
		public string passwordField { get; set; }
		/// <summary>
		/// This list has no initializer, so it is null until a caller assigns one.
		/// </summary>
		public List<RecipientModel> recipientField { get; set; }
		public string senderEMailField { get; set; }
		public string senderIDField { get; set; }
		public string senderNameField { get; set; }
		public string sMSCIDField { get; set; }
		public DateTime toSendDateField { get; set; }
		public int tTLField { get; set; }
		/// <summary>
		/// The default of 0 equals MessageTypeModel.TEXT, so an unset type reads as a text message.
		/// </summary>
		public int typeField { get; set; }
	}
}
