/*
 * Carries one text block with its number and the block total, plus the full report typed as
 * object.
 */
namespace Infrastructure.Common.Structs
{
    public struct ReportBlockResponse
    {
        public int BlockNumber { get; set; }

        public int TotalBlocks { get; set; }

        public string Block { get; set; }
        public object FullReport { get; set; }
    }
}
