/*
 * One room type offered in a wizard, with max pax, availability, the quantity picked and its room
 * list; nothing here caps QtySelected at Available.
 */
namespace Infrastructure.Common.Structs
{
    using System.Collections.Generic;

    public struct WizardRoomTypeSelect
    {
        public int ProductTypeID { get; set; }
        public string ProductTypeName { get; set; }
        public string ProductTypeDescription { get; set; }
        public int MaxPax { get; set; }
        public int Available { get; set; }
        public int QtySelected { get; set; }
        public List<WizardRoom> Rooms { get; set; }
    }
}
