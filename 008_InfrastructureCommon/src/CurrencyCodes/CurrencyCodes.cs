/*
 * Holds a fixed table of ISO 4217 currencies and looks up their code, symbol or name by ISO number
 * or by alphabetic code. The table is static, so every CurrencyCodes instance reads the same
 * entries, and each lookup is a linear search from the top. Lookups by number return null or an
 * empty string when the number is missing. The code lookup ignores case and surrounding spaces.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CurrencyCodes
{
    /// <summary>One ISO 4217 currency: numeric code (the venues' CurrencyNumber), alphabetic code, symbol, name.</summary>
    public class CurrencyCode
    {
        /// <summary>
        /// The ISO numeric code; it is the key that Get and the Get* helpers search on.
        /// </summary>
        public int Number { get; set; }
        /// <summary>The currency's key in this list: its ISO numeric code.</summary>
        public int CurrencyCodeID { get { return Number; } }
        /// <summary>
        /// The three-letter alphabetic code that GetByCode matches.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Symbols repeat across currencies ("$", "kr", "Rs"), so a symbol alone cannot identify a
        /// currency.
        /// </summary>
        public string Symbol { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Leaves Number at 0, which no table entry uses, and the strings at null.
        /// </summary>
        public CurrencyCode() { }

        public CurrencyCode(int pNumber, string pCode, string pSymbol, string pName)
        {
            Number = pNumber;
            Code = pCode;
            Symbol = pSymbol;
            Name = pName;
        }
    }

    /// <summary>
    /// ISO 4217 currencies, looked up by number (SdlVenueInfo.CurrencyNumber, reservation CurrencyNumber) or code.
    /// </summary>
    public class CurrencyCodes
    {
        /// <summary>
        /// The table is built once, when the class is first used, and is ordered by alphabetic
        /// code. Numbers are unique within it, so a number lookup finds at most one entry. Both
        /// Zimbabwe entries are present: 932 ZWL and 924 ZWG.
        /// </summary>
        private static readonly List<CurrencyCode> mCodes = new List<CurrencyCode>
        {
            new CurrencyCode(784, "AED", "د.إ", "UAE Dirham"),
            new CurrencyCode(971, "AFN", "؋", "Afghani"),
            new CurrencyCode(8, "ALL", "L", "Lek"),
            new CurrencyCode(51, "AMD", "֏", "Armenian Dram"),
            new CurrencyCode(973, "AOA", "Kz", "Kwanza"),
            new CurrencyCode(32, "ARS", "$", "Argentine Peso"),
            new CurrencyCode(36, "AUD", "$", "Australian Dollar"),
            new CurrencyCode(533, "AWG", "ƒ", "Aruban Florin"),
            new CurrencyCode(944, "AZN", "₼", "Azerbaijan Manat"),
            new CurrencyCode(977, "BAM", "KM", "Convertible Mark"),
            new CurrencyCode(52, "BBD", "$", "Barbados Dollar"),
            new CurrencyCode(50, "BDT", "৳", "Taka"),
            new CurrencyCode(975, "BGN", "лв", "Bulgarian Lev"),
            new CurrencyCode(48, "BHD", ".د.ب", "Bahraini Dinar"),
            new CurrencyCode(108, "BIF", "FBu", "Burundi Franc"),
            new CurrencyCode(60, "BMD", "$", "Bermudian Dollar"),
            new CurrencyCode(96, "BND", "$", "Brunei Dollar"),
            new CurrencyCode(68, "BOB", "Bs.", "Boliviano"),
            new CurrencyCode(986, "BRL", "R$", "Brazilian Real"),
            new CurrencyCode(44, "BSD", "$", "Bahamian Dollar"),
            new CurrencyCode(72, "BWP", "P", "Pula"),
            new CurrencyCode(933, "BYN", "Br", "Belarusian Ruble"),
            new CurrencyCode(84, "BZD", "$", "Belize Dollar"),
            new CurrencyCode(124, "CAD", "$", "Canadian Dollar"),
            new CurrencyCode(976, "CDF", "FC", "Congolese Franc"),
            new CurrencyCode(756, "CHF", "CHF", "Swiss Franc"),
            new CurrencyCode(152, "CLP", "$", "Chilean Peso"),
            new CurrencyCode(156, "CNY", "¥", "Yuan Renminbi"),
            new CurrencyCode(170, "COP", "$", "Colombian Peso"),
            new CurrencyCode(188, "CRC", "₡", "Costa Rican Colon"),
            new CurrencyCode(132, "CVE", "$", "Cabo Verde Escudo"),
            new CurrencyCode(203, "CZK", "Kč", "Czech Koruna"),
            new CurrencyCode(262, "DJF", "Fdj", "Djibouti Franc"),
            new CurrencyCode(208, "DKK", "kr", "Danish Krone"),
            new CurrencyCode(214, "DOP", "$", "Dominican Peso"),
            new CurrencyCode(12, "DZD", "دج", "Algerian Dinar"),
            new CurrencyCode(818, "EGP", "E£", "Egyptian Pound"),
            new CurrencyCode(232, "ERN", "Nfk", "Nakfa"),
            new CurrencyCode(230, "ETB", "Br", "Ethiopian Birr"),
            new CurrencyCode(978, "EUR", "€", "Euro"),
            new CurrencyCode(242, "FJD", "$", "Fiji Dollar"),
            new CurrencyCode(826, "GBP", "£", "Pound Sterling"),
            new CurrencyCode(981, "GEL", "₾", "Lari"),
            new CurrencyCode(936, "GHS", "GH₵", "Ghana Cedi"),
            new CurrencyCode(270, "GMD", "D", "Dalasi"),
            new CurrencyCode(324, "GNF", "FG", "Guinean Franc"),
            new CurrencyCode(320, "GTQ", "Q", "Quetzal"),
            new CurrencyCode(344, "HKD", "$", "Hong Kong Dollar"),
            new CurrencyCode(348, "HUF", "Ft", "Forint"),
            new CurrencyCode(360, "IDR", "Rp", "Rupiah"),
            new CurrencyCode(376, "ILS", "₪", "New Israeli Sheqel"),
            new CurrencyCode(356, "INR", "₹", "Indian Rupee"),
            new CurrencyCode(368, "IQD", "ع.د", "Iraqi Dinar"),
            new CurrencyCode(352, "ISK", "kr", "Iceland Krona"),
            new CurrencyCode(388, "JMD", "$", "Jamaican Dollar"),
            new CurrencyCode(400, "JOD", "د.ا", "Jordanian Dinar"),
            new CurrencyCode(392, "JPY", "¥", "Yen"),
            new CurrencyCode(404, "KES", "KSh", "Kenyan Shilling"),
            new CurrencyCode(116, "KHR", "៛", "Riel"),
            new CurrencyCode(174, "KMF", "CF", "Comorian Franc"),
            new CurrencyCode(410, "KRW", "₩", "Won"),
            new CurrencyCode(414, "KWD", "د.ك", "Kuwaiti Dinar"),
            new CurrencyCode(398, "KZT", "₸", "Tenge"),
            new CurrencyCode(422, "LBP", "ل.ل", "Lebanese Pound"),
            new CurrencyCode(144, "LKR", "Rs", "Sri Lanka Rupee"),
            new CurrencyCode(430, "LRD", "$", "Liberian Dollar"),
            new CurrencyCode(426, "LSL", "L", "Loti"),
            new CurrencyCode(434, "LYD", "ل.د", "Libyan Dinar"),
            new CurrencyCode(504, "MAD", "د.م.", "Moroccan Dirham"),
            new CurrencyCode(969, "MGA", "Ar", "Malagasy Ariary"),
            new CurrencyCode(496, "MNT", "₮", "Tugrik"),
            new CurrencyCode(446, "MOP", "MOP$", "Pataca"),
            new CurrencyCode(929, "MRU", "UM", "Ouguiya"),
            new CurrencyCode(480, "MUR", "Rs", "Mauritius Rupee"),
            new CurrencyCode(462, "MVR", "Rf", "Rufiyaa"),
            new CurrencyCode(454, "MWK", "MK", "Malawi Kwacha"),
            new CurrencyCode(484, "MXN", "$", "Mexican Peso"),
            new CurrencyCode(458, "MYR", "RM", "Malaysian Ringgit"),
            new CurrencyCode(943, "MZN", "MT", "Mozambique Metical"),
            new CurrencyCode(516, "NAD", "N$", "Namibia Dollar"),
            new CurrencyCode(566, "NGN", "₦", "Naira"),
            new CurrencyCode(578, "NOK", "kr", "Norwegian Krone"),
            new CurrencyCode(524, "NPR", "Rs", "Nepalese Rupee"),
            new CurrencyCode(554, "NZD", "$", "New Zealand Dollar"),
            new CurrencyCode(512, "OMR", "ر.ع.", "Rial Omani"),
            new CurrencyCode(590, "PAB", "B/.", "Balboa"),
            new CurrencyCode(604, "PEN", "S/", "Sol"),
            new CurrencyCode(598, "PGK", "K", "Kina"),
            new CurrencyCode(608, "PHP", "₱", "Philippine Peso"),
            new CurrencyCode(586, "PKR", "Rs", "Pakistan Rupee"),
            new CurrencyCode(985, "PLN", "zł", "Zloty"),
            new CurrencyCode(600, "PYG", "₲", "Guarani"),
            new CurrencyCode(634, "QAR", "ر.ق", "Qatari Rial"),
            new CurrencyCode(946, "RON", "lei", "Romanian Leu"),
            new CurrencyCode(941, "RSD", "дин.", "Serbian Dinar"),
            new CurrencyCode(643, "RUB", "₽", "Russian Ruble"),
            new CurrencyCode(646, "RWF", "FRw", "Rwanda Franc"),
            new CurrencyCode(682, "SAR", "ر.س", "Saudi Riyal"),
            new CurrencyCode(90, "SBD", "$", "Solomon Islands Dollar"),
            new CurrencyCode(690, "SCR", "Rs", "Seychelles Rupee"),
            new CurrencyCode(938, "SDG", "ج.س.", "Sudanese Pound"),
            new CurrencyCode(752, "SEK", "kr", "Swedish Krona"),
            new CurrencyCode(702, "SGD", "$", "Singapore Dollar"),
            new CurrencyCode(925, "SLE", "Le", "Leone"),
            new CurrencyCode(706, "SOS", "Sh", "Somali Shilling"),
            new CurrencyCode(968, "SRD", "$", "Surinam Dollar"),
            new CurrencyCode(728, "SSP", "£", "South Sudanese Pound"),
            new CurrencyCode(930, "STN", "Db", "Dobra"),
            new CurrencyCode(748, "SZL", "E", "Lilangeni"),
            new CurrencyCode(764, "THB", "฿", "Baht"),
            new CurrencyCode(788, "TND", "د.ت", "Tunisian Dinar"),
            new CurrencyCode(776, "TOP", "T$", "Pa'anga"),
            new CurrencyCode(949, "TRY", "₺", "Turkish Lira"),
            new CurrencyCode(780, "TTD", "$", "Trinidad and Tobago Dollar"),
            new CurrencyCode(901, "TWD", "$", "New Taiwan Dollar"),
            new CurrencyCode(834, "TZS", "TSh", "Tanzanian Shilling"),
            new CurrencyCode(980, "UAH", "₴", "Hryvnia"),
            new CurrencyCode(800, "UGX", "USh", "Uganda Shilling"),
            new CurrencyCode(840, "USD", "$", "US Dollar"),
            new CurrencyCode(858, "UYU", "$", "Peso Uruguayo"),
            new CurrencyCode(860, "UZS", "so'm", "Uzbekistan Sum"),
            new CurrencyCode(704, "VND", "₫", "Dong"),
            new CurrencyCode(548, "VUV", "VT", "Vatu"),
            new CurrencyCode(882, "WST", "T", "Tala"),
            new CurrencyCode(950, "XAF", "FCFA", "CFA Franc BEAC"),
            new CurrencyCode(951, "XCD", "$", "East Caribbean Dollar"),
            new CurrencyCode(952, "XOF", "CFA", "CFA Franc BCEAO"),
            new CurrencyCode(953, "XPF", "₣", "CFP Franc"),
            new CurrencyCode(886, "YER", "﷼", "Yemeni Rial"),
            new CurrencyCode(710, "ZAR", "R", "Rand"),
            new CurrencyCode(967, "ZMW", "K", "Zambian Kwacha"),
            new CurrencyCode(932, "ZWL", "$", "Zimbabwe Dollar"),
            new CurrencyCode(924, "ZWG", "ZiG", "Zimbabwe Gold"),
        };

        /// <summary>
        /// Returns the shared list itself, so anything a caller adds or removes changes the lookups
        /// for every instance.
        /// </summary>
        public List<CurrencyCode> CurrCodes { get { return mCodes; } }

        /// <summary>
        /// Returns the first entry whose number matches, or null. For example, 826 gives the GBP
        /// entry and 0 gives null.
        /// </summary>
        public CurrencyCode Get(int pNumber)
        {
            return mCodes.FirstOrDefault(c => c.Number == pNumber);
        }

        /// <summary>
        /// Same result as Get, under the name some callers use.
        /// </summary>
        public CurrencyCode GetCurrencyCode(int pNumber)
        {
            return Get(pNumber);
        }

        public CurrencyCode GetByCode(string pCode)
        {
            // Null or empty input returns null before any search.
            if (string.IsNullOrEmpty(pCode)) return null;
            // The input is trimmed and compared ordinally, ignoring case, so " usd " finds 840.
            // Input made only of spaces trims to an empty string, matches nothing and returns
            // null.
            return mCodes.FirstOrDefault(c => string.Equals(c.Code, pCode.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public string GetCode(int pNumber)
        {
            CurrencyCode code = Get(pNumber);
            // An unknown number gives an empty string rather than null, so callers can print the
            // result directly. For example, 978 gives "EUR".
            return code != null ? code.Code : string.Empty;
        }

        public string GetSymbol(int pNumber)
        {
            CurrencyCode code = Get(pNumber);
            // Symbols are shared between currencies: 36 and 124 both give "$". An unknown number
            // gives an empty string.
            return code != null ? code.Symbol : string.Empty;
        }

        public string GetName(int pNumber)
        {
            CurrencyCode code = Get(pNumber);
            // An unknown number gives an empty string; 392 gives "Yen".
            return code != null ? code.Name : string.Empty;
        }
    }
}
