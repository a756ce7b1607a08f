/*
 * Defines two shapes for goods-received import data. One is a mapping row used when data comes
 * from a file. The other is a nested set of value types that mirrors a processing API response: an
 * envelope, a job with its status, and result data holding invoice info, detail lines and a
 * summary. Each extracted field is wrapped in ValueData<T>, which pairs the value with its Source.
 */
using System;

namespace Infrastructure.Common.Models
{
    public class GRVImportModel
    {
        #region GRVData Via File
        /// <summary>
        /// Carries only the vendor-to-product mapping and pack quantity, without the invoice keys
        /// that GRVImportMappingCodeModel has.
        /// </summary>
        public struct GRVImportMappingCode
        {
            public int VendorID { get; set; }
            public string VendorProduct { get; set; }
            public int ProductID { get; set; }
            public int QTYPack { get; set; }
        }
        #endregion
        #region API Response Data
        /// <summary>
        /// Top level of the response, holding Result, Message, then the job in Data.
        /// </summary>
        public struct GRVInvoiceResultData
        {
            public bool Result { get; set; }
            public string Message { get; set; }
            public Data Data { get; set; }

        };
        /// <summary>
        /// ProcessingComplete and Status describe the job. ResultData holds the output.
        /// </summary>
        public struct Data
        {
            public string JobId { get; set; }
            public InvoiceVendor InvoiceVendor { get; set; }
            public bool ProcessingComplete { get; set; }
            public string Status { get; set; }
            public ResultData ResultData { get; set; }
        };
        public struct InvoiceVendor
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string TemplateImplementation { get; set; }
        };
        public struct ResultData
        {
            /// <summary>
            /// Warnings and Errors are arrays and stay null unless a value is assigned.
            /// </summary>
            public string[] Warnings { get; set; }
            public string[] Errors { get; set; }
            public InnerData Data { get; set; }
        };
        public struct InnerData
        {
            public Info Info { get; set; }
            public Detail[] Detail { get; set; }
            public Summary Summary { get; set; }
        };
        public struct Info
        {
            public ValueData<string> Date { get; set; }
            public ValueData<string> InvoiceReference { get; set; }
        }
        /// <summary>
        /// Any extracted value is paired with its Source.
        /// </summary>
        public struct ValueData<T>
        {
            public T Value { get; set; }
            public Source Source { get; set; }

        }
        /// <summary>
        /// Source is a class, so a default ValueData&lt;T&gt; has a null Source.
        /// </summary>
        public class Source
        {
            public string Type { get; set; }
            public string Description { get; set; }
        };
        public struct Detail
        {
            /// <summary>
            /// Fields typed ValueData&lt;...&gt;? may be absent. Check HasValue first, because
            /// a.Value returns the ValueData and a.Value.Value returns the data.
            /// </summary>
            public ValueData<double>? UnitsPerPack { get; set; }
            public ValueData<string>? UnitsPerPackText { get; set; }
            public ValueData<double> UnitPriceExclVat { get; set; }
            public ValueData<string>? ProductCode { get; set; }
            public ValueData<double> Quantity { get; set; }
            public ValueData<double> UnitPriceInclVat { get; set; }
            public ValueData<double> AmountInclVat { get; set; }
            public ValueData<double> Vat { get; set; }
            public ValueData<string> Description { get; set; }
            /// <summary>
            /// Discount is typed object, so its value has no fixed type here.
            /// </summary>
            public ValueData<object>? Discount { get; set; }
            public ValueData<double> AmountExclVat { get; set; }
            public ValueData<string>? Barcode { get; set; }
        };
        public struct Summary
        {
            public ValueData<double> TotalVat { get; set; }
            public ValueData<double> TotalInclVat { get; set; }
            public ValueData<double> TotalExclVat { get; set; }
        };
        #endregion
    }
}
