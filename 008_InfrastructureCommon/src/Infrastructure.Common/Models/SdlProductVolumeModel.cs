/*
 * Holds a named volume with an active flag and its amount in whole millilitres, since AmountInML
 * is an int.
 */
namespace Infrastructure.Common.Models
{
    public class SdlProductVolumeModel
    {
        public int VolumeID { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; }

        public int AmountInML { get; set; }

        public bool Saved { get; set; }
    }
}
