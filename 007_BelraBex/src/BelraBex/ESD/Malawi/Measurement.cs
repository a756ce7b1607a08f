using Infrastructure.Common.Enums;

namespace BelraBex.ESD.Malawi.Core.ValueObjects
{
    /// <summary>
    /// Unit of measure - this is a null unit if it does have all empty fields
    /// </summary>
    public class Measurement
    {
        public string Name { get; }
        public string Symbol { get; }
        public double ConversionRate { get; }
        public MeasurementTypes MeasurementType { get; }

        public Measurement(
            string pName,
            string pSymbol,
            double pConversionRate,
            MeasurementTypes pMeasurementType)
        {
            Name = pName;
            Symbol = pSymbol;
            ConversionRate = pConversionRate;
            MeasurementType = pMeasurementType;
        }
    }
}
