/*
 * Defines a closed set of ESD command codes with descriptions: one request command for saving a
 * sale and the response codes the service returns. The private constructor makes the static fields
 * the only instances, and Commands gathers them in declaration order. TanzaniaESD compares a
 * response's CommandCode with the Code of ORIGINAL_RECEIPT and DUPLICATE_RECEIPT to decide whether
 * signing succeeded.
 */
using System.Collections.Generic;

namespace BelraBex.ESD.Tanzania.Models
{
    public class EsdCommand
    {
        /// <summary>
        /// Numeric code that is sent as Command_Code or read from a response; no two instances here
        /// share a code.
        /// </summary>
        public int Code { get; }

        public string Description { get; }

        /// <summary>
        /// Private, so no code outside this class can create codes beyond the static instances.
        /// </summary>
        private EsdCommand(int pCode, string pDescription)
        {
            Code = pCode;
            Description = pDescription;
        }

        /// <summary>
        /// The only command used in requests; its Code and Description fill Command_Code and
        /// Command_Descr.
        /// </summary>
        public static readonly EsdCommand SAVING_SALE_TRANSACTION = new EsdCommand(50, "Saving Sale Transaction");

        /// <summary>Response messages for invoice API</summary>
        public static readonly EsdCommand DUPLICATE_RECEIPT = new EsdCommand(59, "Duplicate, Receipt/Invoice Number has been signed Already");
        public static readonly EsdCommand VAT_MISMATCH = new EsdCommand(115, "Items VAT Amount summation doesn't match with the Provided Total VAT Amount");
        public static readonly EsdCommand AMOUNT_MISMATCH = new EsdCommand(116, "Items Amount summation doesn't match with the Provided Total Amount");
        public static readonly EsdCommand INVALID_TAX_CODE = new EsdCommand(117, "Invalid Tax Code");
        public static readonly EsdCommand PREVIOUS_DATE_PROVIDED = new EsdCommand(119, "Previous Date Provided");
        public static readonly EsdCommand FUTURE_DATE_PROVIDED = new EsdCommand(120, "Future Date Provided");
        public static readonly EsdCommand INCORRECT_DATE_SUPPLIED = new EsdCommand(121, "Incorrect date Supplied");
        public static readonly EsdCommand LICENSE_EXPIRED = new EsdCommand(131, "Licence Expired");
        public static readonly EsdCommand INVALID_SERIAL = new EsdCommand(132, "Invalid Serial Number");
        public static readonly EsdCommand INVALID_TIN = new EsdCommand(133, "Invalid TIN Number");
        public static readonly EsdCommand INVALID_SIGNATURE = new EsdCommand(431, "Invalid Signature");
        public static readonly EsdCommand UNKNOWN_SIGNATURE = new EsdCommand(432, "Unknown Signature");
        /// <summary>
        /// Treated as success together with DUPLICATE_RECEIPT: a response with either code is
        /// parsed again for the verification link, receipt code and VRN.
        /// </summary>
        public static readonly EsdCommand ORIGINAL_RECEIPT = new EsdCommand(502, "Original Receipt");
        public static readonly EsdCommand INVALID_USERNAME_AND_PASSWORD = new EsdCommand(531, "invalid Username and Password Combination");
        public static readonly EsdCommand INCORRECT_XML = new EsdCommand(555, "Incorrect XML format");

        /// <summary>
        /// Static fields initialise in textual order, so this list must stay below the fields it
        /// names; if it were placed above them it would hold nulls. It has 16 entries, one per
        /// instance, and because it is a mutable List, callers can still change its contents.
        /// </summary>
        public static readonly List<EsdCommand> Commands = new List<EsdCommand> { SAVING_SALE_TRANSACTION
                                                                                      , DUPLICATE_RECEIPT
                                                                                      , VAT_MISMATCH
                                                                                      , AMOUNT_MISMATCH
                                                                                      , INVALID_TAX_CODE
                                                                                      , PREVIOUS_DATE_PROVIDED
                                                                                      , FUTURE_DATE_PROVIDED
                                                                                      , INCORRECT_DATE_SUPPLIED
                                                                                      , LICENSE_EXPIRED
                                                                                      , INVALID_SERIAL
                                                                                      , INVALID_TIN
                                                                                      , INVALID_SIGNATURE
                                                                                      , UNKNOWN_SIGNATURE
                                                                                      , ORIGINAL_RECEIPT
                                                                                      , INVALID_USERNAME_AND_PASSWORD
                                                                                      , INCORRECT_XML
                                                                                    };

    }
}
