/*
 * Holds a contact's display details and two label/value text pairs, plus a jagged
 * ProfileClassInstance array whose inner arrays may differ in length and which is null until set.
 */
namespace Infrastructure.Common.Structs
{
    public struct ContactProfile
    {
        public string Title { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string TelNumberCell { get; set; }
        public string Email { get; set; }
        public string ContactText1Label { get; set; }
        public string ContactText1 { get; set; }
        public string ContactText2Label { get; set; }
        public string ContactText2 { get; set; }
        public string Comment { get; set; }
        public string[][] ProfileClassInstance { get; set; }
    }
}
