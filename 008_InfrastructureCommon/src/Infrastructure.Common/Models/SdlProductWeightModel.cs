/*
 * Holds a named weight with an active flag and its amount in whole milligrams, since AmountInMG is
 * an int.
 */
namespace Infrastructure.Common.Models
{
    public class SdlProductWeightModel
    {
        public int WeightID { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; }

        public int AmountInMG { get; set; }

        public bool Saved { get; set; }
    }
}
