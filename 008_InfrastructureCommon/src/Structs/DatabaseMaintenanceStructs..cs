/*
 * One backup name with flags for cloud and local copies.
 */
namespace Infrastructure.Common.Structs
{
    public struct BackupDetails
    {
        public string BackupName { get; set; }
        public bool onCloud { get; set; }
        public bool onLocal { get; set; }
    }
}
