using Infrastructure.Common.Models;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct Email
    {
        public string Body { get; set; }
        public string Subject { get; set; }
        public List<string> TO { get; set; }
        public List<string> CC { get; set; }
        public List<string> BCC { get; set; }
        public List<string> AttachFile { get; set; }
        public List<SdhHTMLDocModel> AttachHTML { get; set; }
    }
}
