/*
 * Describes a product status with its name, check-in, check-out and daily-reset flags, and
 * foreground and background RGB colours that are also exposed as text.
 */
using System.ComponentModel.DataAnnotations;
using System.Drawing;

namespace Infrastructure.Common.Models
{
    public class SdhProductStatusModel
    {
        public int ProductStatusID { get; set; } = -1;
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;

        public bool OnCheckIn { get; set; }
        public bool OnCheckOut { get; set; }
        public bool ResetDaily { get; set; }
        public bool IsActive { get; set; } = true;
        public byte ForeColorR { get; set; } = 255;
        public byte ForeColorG { get; set; } = 255;
        public byte ForeColorB { get; set; } = 255;
        /// <summary>
        /// Builds an opaque Color and returns Color.ToString, so the default foreground gives
        /// "Color [A=255, R=255, G=255, B=255]" rather than an HTML hex code.
        /// </summary>
        public string ForeColorStr => Color.FromArgb(ForeColorR, ForeColorG, ForeColorB).ToString();
        public byte BackColorR { get; set; }
        public byte BackColorG { get; set; }
        public byte BackColorB { get; set; }
        public string BackColorStr => Color.FromArgb(BackColorR, BackColorG, BackColorB).ToString();

        public bool Saved { get; set; }

        public SdhProductStatusModel()
        {
        }
    }
}
