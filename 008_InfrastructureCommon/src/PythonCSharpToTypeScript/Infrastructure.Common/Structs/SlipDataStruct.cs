/*
 * A class, so it is shared by reference: printer and slip names, slip text, a raw-print flag,
 * queue ID and slip type.
 */
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    public class SlipDataStruct
    {
        public string PrinterName { get; set; }
        public string SlipName { get; set; }
        public string SlipText { get; set; }
        public bool PrintRaw { get; set; }
        public int SlipQueueID { get; set; }
        public SlipTypes SlipType { get; set; }
    }
}
