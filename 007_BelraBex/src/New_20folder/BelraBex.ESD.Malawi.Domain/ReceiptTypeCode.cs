/*
 * Receipt type value object limited to S, R or D; the match is case-sensitive, and null is
 * rejected.
 */
using System.Linq;

namespace BelraBex.ESD.Malawi.Domain;

public class ReceiptTypeCode
{
	private static readonly string[] VALID_RECEIPT_TYPE_CODES = ["S", "R", "D"];

	public string Value { get; }

	public ReceiptTypeCode(string pValue)
	{
		if (!VALID_RECEIPT_TYPE_CODES.Contains(pValue))
		{
			throw new DomainValidationException("Could not map receipt type code");
		}
		Value = pValue;
	}
}
