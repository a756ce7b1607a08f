/*
 * Wraps a customer name string without any validation.
 */
namespace BelraBex.ESD.Malawi.Domain;

public class CustomerName
{
	public string Value { get; }

	public CustomerName(string pValue) => Value = pValue;
}
