/*
 * Converts each invoice item's quantity and unit price into the unit of measure named on its stock
 * item, and sets IsService from that stock item. Items are matched to stock by product code. A
 * missing stock item, a stock unit absent from ValidMeasurements, or a unit of another measurement
 * type throws DomainValidationException. Conversion rates express each unit in the rate-1 base
 * unit of its type, so converting means multiplying price and dividing quantity by the rate ratio.
 */
using Infrastructure.Common.Enums;
using BelraBex.ESD.Malawi.Core.ValueObjects;
using BelraBex.ESD.Malawi.Domain;
using BelraBex.ESD.Malawi.Models;
using BelraBex.ESD.Malawi.Stock;
using System.Collections.Generic;
using System.Linq;

namespace BelraBex.ESD.Malawi.Core.Services;

internal static class MeasurementAllocator
{
    /// <summary>
    /// Rate-1 base units that other units of the same type are measured against.
    /// </summary>
    public static Measurement DefaultUnitMeasurement { get; } = new("Unit", string.Empty, 1, MeasurementTypes.Unit);
    public static Measurement DefaultVolumeMeasurement { get; } = new("MILLILITRE", "ml", 1, MeasurementTypes.Volume);
    public static Measurement DefaultWeightMeasurement { get; } = new("MILLIGRAM", "mg", 1, MeasurementTypes.Weight);

    /// <summary>
    /// Looked up by exact, case-sensitive name against the stock item's UnitOfMeasure; KG's rate is
    /// the number of milligrams in a kilogram.
    /// </summary>
    public static IReadOnlyList<Measurement> ValidMeasurements = new List<Measurement>
    {
        DefaultUnitMeasurement,
        DefaultVolumeMeasurement,
        DefaultWeightMeasurement,
        new Measurement("KG", "kg", 1000 * 1000, MeasurementTypes.Weight),
        new Measurement("EA", string.Empty, 1, MeasurementTypes.Unit),
        new Measurement("Service", string.Empty, 1, MeasurementTypes.Unit)
    };

    public static IReadOnlyList<IntegrationInvoiceItem> Apply(IReadOnlyList<IntegrationInvoiceItem> pInvoiceItems,
        IReadOnlyList<StockItem> pStockItems)
    {
        return pInvoiceItems.Select(invoiceItem =>
        {
            var stockItem = pStockItems.FirstOrDefault(s => s.ProductCode == invoiceItem.ProductCode.Value)
                            ?? throw new DomainValidationException("Could not find stock information for product code " +
                                                                   $"'{invoiceItem.ProductCode.Value}' while allocating measurements.");

            Measurement? measurement = null;
            var quantity = invoiceItem.Quantity;
            var unitPrice = invoiceItem.UnitPrice;


            // Name comparison is case-sensitive; on a match, quantity and price are kept as they
            // are.
            if (invoiceItem.Measurement.Name != stockItem.UnitOfMeasure)
            {
                var stockMeasurement = ValidMeasurements.FirstOrDefault(m => m.Name == stockItem.UnitOfMeasure)
                                       ?? throw new DomainValidationException($"Measurement '{stockItem.UnitOfMeasure}' for product code '{invoiceItem.ProductCode.Value}' is not supported.");

                if (invoiceItem.Measurement.MeasurementType != stockMeasurement.MeasurementType)
                {
                    throw new DomainValidationException($"Measurement '{invoiceItem.Measurement.Name}' for product code '{invoiceItem.ProductCode.Value}' can not be converted to '{stockMeasurement.Name}'.");
                }

                measurement = stockMeasurement;
                // Example: 0.002 per MILLIGRAM into KG gives 0.002 × 1,000,000 = 2000 per kg.
                unitPrice =
                    (invoiceItem.UnitPrice * (decimal)(stockMeasurement.ConversionRate / invoiceItem.Measurement.ConversionRate));
                // Continuing the example, 500,000 mg × (1 / 1,000,000) gives 0.5 kg; TotalAmount
                // is left unchanged.
                quantity = new(invoiceItem.Quantity.Value * (invoiceItem.Measurement.ConversionRate / stockMeasurement.ConversionRate));
            }

            return new IntegrationInvoiceItem(
                invoiceItem.ItemSequenceNumber,
                invoiceItem.Description,
                quantity,
                unitPrice,
                invoiceItem.TotalAmount,
                invoiceItem.IsTaxInclusive,
                invoiceItem.ItemCode,
                !stockItem.IsProduct,
                invoiceItem.Discount,
                invoiceItem.ProductCode,
                invoiceItem.Tax,
                measurement);
        }).ToList();
    }
}
