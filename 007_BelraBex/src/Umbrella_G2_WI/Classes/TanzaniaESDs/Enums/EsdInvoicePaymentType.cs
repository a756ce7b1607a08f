namespace BelraBex.ESD.Tanzania.Enums;

enum EsdInvoicePaymentType
{
	/// <summary>
	/// Paid by cash
	/// </summary>
	CASH,

	/// <summary>
	/// Paid by credit card
	/// </summary>
	CREDIT_CARD,

	/// <summary>
	/// Paid by cheque
	/// </summary>
	CHEQUE,

	/// <summary>
	/// Paid by E-money
	/// </summary>
	EMONEY
}
