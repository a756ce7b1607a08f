/*
 * Extension helpers that turn images into Base64 text and back, treat null and empty collections
 * or JSON tokens the same way, format decimals with two decimal places and shorten strings. Each
 * helper is stateless and independent of the others. The JSON helpers let callers read Newtonsoft
 * tokens without first checking for null, or for a single object where an array is expected.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace BelraBex
{
    public static partial class ExtensionMethods
    {
        #region Image Related Utils

        public static string ToHtmlColor(this Color pColor)
        {
            return ColorTranslator.ToHtml(pColor);
        }
        
        /// <summary>
        /// Null or empty input returns null. Invalid Base64 throws from Convert, and if the decoded
        /// image is not a Bitmap the 'as' cast also yields null.
        /// </summary>
        public static Bitmap Base64StringToBitmap(this string pBase64String)
        {
            Bitmap lBitmapAddress = null;
            if (!string.IsNullOrEmpty(pBase64String))
            {
                byte[] clientResultBytes = Convert.FromBase64String(pBase64String);
                // The MemoryStream is not disposed because GDI+ may read from an image's source
                // stream for as long as the image exists.
                lBitmapAddress = Image.FromStream(new MemoryStream(clientResultBytes) { Position = 0 }) as Bitmap;
            }
            return lBitmapAddress;
        }

        /// <summary>
        /// PNG is the default, so a round trip through Base64StringToBitmap keeps every pixel.
        /// </summary>
        public static string ToBase64String(this Bitmap pBmp)
        {
            return pBmp.ToBase64String(ImageFormat.Png);
        }
        
        public static string ToBase64String(this Bitmap pBmp, ImageFormat pImageFormat)
        {
            // A null bitmap gives an empty string instead of an exception.
            if (pBmp == null) { return string.Empty; }

            MemoryStream lStream = new MemoryStream();
            pBmp.Save(lStream, pImageFormat);
            lStream.Position = 0;
            byte[] lBitmapBytes = lStream.ToArray();
            lStream.Close();
            return Convert.ToBase64String(lBitmapBytes);
        }

        #endregion

        #region Array Related Extensions

        public static bool IsNullOrEmpty<T>(this List<T> pList)
        {
            if (pList == null || !(pList.Count > 0))
            {
                return true;
            }

            return false;
        }

        public static bool IsNullOrEmpty<T>(this T[] pArray)
        {
            if (pArray == null || pArray.Length == 0)
            {
                return true;
            }
            return false;
        }

        public static bool IsNullOrEmpty(this ArrayList pArray)
        {
            if (pArray == null || !(pArray.Count > 0))
            {
                return true;
            }

            return false;
        }
        #endregion

        #region Number Related Extensions

        public static string CurrenceyFormat(this decimal pNumber)
        {
            return pNumber.CurrenceyFormat(string.Empty);
        }

        public static string CurrenceyFormat(this decimal pNumber, string pCurrencySymbol)
        {
            // A new en-US culture fixes the separators whatever the machine culture is. For
            // example, 1234567.891m becomes "1,234,567.89", and with the symbol "$" it becomes "$
            // 1,234,567.89".
            CultureInfo lCultureInfo = new CultureInfo("en-US");
            lCultureInfo.NumberFormat.NumberDecimalDigits = 2;
            string lFormattedValue = pNumber.ToString("N", lCultureInfo);

            if (!string.IsNullOrEmpty(pCurrencySymbol))
            {
                return pCurrencySymbol + " " + lFormattedValue;
            }
            return lFormattedValue;
        }

        /// <summary>
        /// pLength is a maximum length. A negative value makes Substring throw whenever the string
        /// is non-empty.
        /// </summary>
        public static string Truncate(this string pString, int pLength)
        {
            if (string.IsNullOrEmpty(pString)) { return pString; }

            if (pString.Length > pLength)
            {
                return pString.Substring(0, pLength);
            }
            return pString;
        }
        #endregion

        #region Newtonsoft JSON Extensions

        /// <summary>
        /// A token counts as empty when it is null, a JSON null, an empty string, or an array or
        /// object with no children. Numbers and booleans, including 0 and false, are never empty.
        /// </summary>
        public static bool IsNullOrEmpty(this JToken token)
        {
            return (token == null) ||
                (token.Type == JTokenType.Array && !token.HasValues) ||
                (token.Type == JTokenType.Object && !token.HasValues) ||
                (token.Type == JTokenType.String && token.ToString() == String.Empty) ||
                (token.Type == JTokenType.Null);
        }

        /// <summary>
        /// Normalizes a token to an array. An array is returned as the same instance, a single
        /// object is wrapped in a new one-element array, and null or any scalar gives an empty
        /// array.
        /// </summary>
        public static JArray GetArray(this JToken token)
        {
            if (token == null) { return new JArray(); }
            if (token.Type == JTokenType.Array) { return (JArray)token;}
            if (token.Type == JTokenType.Object) { return new JArray { token }; }
            return new JArray();
        }

        #endregion
    }
}
