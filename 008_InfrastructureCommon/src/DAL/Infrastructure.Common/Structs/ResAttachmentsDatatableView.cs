/*
 * Row for an attachments table: file name, user name and date as strings, the table name, and the
 * underlying SdlAttachmentModel in Tag.
 */
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    public struct ResAttachmentsDatatableView
    {
        public string FileName { get; set; }

        public string UserName { get; set; }

        public string DateAdded { get; set; }

        public string TableName { get; set; }

        public SdlAttachmentModel Tag { get; set; }
    }
}
