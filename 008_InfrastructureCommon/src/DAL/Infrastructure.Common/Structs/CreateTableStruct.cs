/*
 * Pairs an SdhPosTabModel table with a boolean response flag and message text.
 */
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    public struct CreateTableStruct
    {
        public SdhPosTabModel Table { get; set; }

        public bool Response { get; set; }

        public string ResponseMsg { get; set; }
    }
}
