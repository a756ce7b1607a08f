/*
 * Carries an invoice description for a rate name, product and product type. Every ID defaults to
 * -1 and the description to an empty string, not zero or null.
 */
#region


#endregion

namespace Infrastructure.Common.Models
{
	public class PackageInvoiceDescriptionModel
	{
		public int PackageInvoiceDescID { get; set; } = -1;
		public int RateNameID { get; set; } = -1;
		public int ProductID { get; set; } = -1;
		public int ProductTypeID { get; set; } = -1;
		public string InvoiceDescription { get; set; } = string.Empty;
		public bool Saved { get; set; }
	}
}
