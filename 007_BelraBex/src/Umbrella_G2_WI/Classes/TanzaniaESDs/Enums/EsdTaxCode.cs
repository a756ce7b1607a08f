namespace BelraBex.ESD.Tanzania.Enums;

enum EsdTaxCode
{
	/// <summary>
	/// Invoice item is taxable as normal
	/// </summary>
	STANDARD = 1,

	/// <summary>
	/// Invoice item is taxable but at a zero-rate
	/// </summary>
	ZERO_RATED = 3,

	/// <summary>
	/// Invoice item has special tax relief
	/// </summary>
	SPECIAL_RELIEF = 4,

	/// <summary>
	/// Invoice item is tax exempt
	/// </summary>
	EXEMPT = 5
}
