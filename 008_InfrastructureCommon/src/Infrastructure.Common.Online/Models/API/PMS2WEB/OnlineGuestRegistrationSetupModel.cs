/*
 * Gathers a venue's guest registration setup: field rules, products offered, and header and footer
 * text.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineGuestRegistrationSetupModel
    {
        public OnlineGuestRegistrationSetupModel()
        {

        }

        public int VenueID { get; set; } = -1;
        public struct HeadFoot
        {
            public string Header { get; set; }

            public string Footer { get; set; }
        }

        public struct EGFieldInfo
        {
            public int FieldID { get; set; }

            public bool Display { get; set; }

            public bool Enforce { get; set; }

            public string DisplayText { get; set; }

            public string WhereSaved { get; set; }
        }

        public struct EGProductInfo
        {
            public int ProductID { get; set; }

            public string Name { get; set; }

            public int MaxQty { get; set; }

            public decimal UnitPrice { get; set; }
        }

        /// <summary>
        /// EGFieldInfo and EGProductInfo are structs, so Fields[i] returns a copy and
        /// Fields[i].Display = true does not compile; change an entry by building a new value and
        /// assigning it back.
        /// </summary>
        public List<EGFieldInfo> Fields { get; set; } = new List<EGFieldInfo>();
        public List<EGProductInfo> Products { get; set; } = new List<EGProductInfo>();
        /// <summary>
        /// A default HeadFoot has null Header and Footer.
        /// </summary>
        public HeadFoot HeaderAndFooter { get; set; }
        public bool Saved { get; set; }
    }
}
