/*
 * Holds notes and coins values as text rather than as numbers.
 */
namespace Infrastructure.Common.Structs
{
    public struct CashOnHandModel
    {
        public string NotesValue { get; set; }
        public string CoinsValue { get; set; }
    }
}
