using System.Collections.Generic;

namespace BelraBex
{
    public static partial class ExtensionMethods
    {
        /// <summary>
        /// True when the list is null or has no items.
        /// </summary>
        public static bool ListIsNullOrEmpty<T>(this List<T> pList)
        {
            return pList == null || pList.Count <= 0;
        }
    }
}
