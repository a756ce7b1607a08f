/*
 * Describes one reservation status: a code and a description, plus font and fill colours stored as
 * separate byte components. The Color and HTML properties are recomputed from those bytes on every
 * read, so the six bytes are the only stored colour state.
 */
using System.Drawing;

namespace Infrastructure.Common.Models
{
    public class SdlReservationStatusModel
    {
        public int ReservationStatusID { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Font components default to 255 and fill components to 0. A new instance therefore yields
        /// #FFFFFF from HTMLFontColor and #000000 from HTMLFillColor.
        /// </summary>
        public byte ColFontR { get; set; } = 255;
        public byte ColFontG { get; set; } = 255;
        public byte ColFontB { get; set; } = 255;
        public byte ColFillR { get; set; }
        public byte ColFillG { get; set; }
        public byte ColFillB { get; set; }
        /// <summary>
        /// The setter discards its value; to change the colour, set ColFontR, ColFontG and
        /// ColFontB.
        /// </summary>
        public Color FontColor
        {
            get { return Color.FromArgb(this.ColFontR, this.ColFontG, this.ColFontB); }
            set { }
        }

        public string HTMLFontColor
        {
            get
            {
                var thisColor = Color.FromArgb(this.ColFontR, this.ColFontG, this.ColFontB);
                return ColorTranslator.ToHtml(thisColor);
            }
        }

        /// <summary>
        /// This setter is also a no-op; the fill colour changes only through ColFillR, ColFillG and
        /// ColFillB.
        /// </summary>
        public Color FillColor
        {
            get { return Color.FromArgb(this.ColFillR, this.ColFillG, this.ColFillB); }
            set { }
        }

        public string HTMLFillColor
        {
            get
            {
                var thisColor = Color.FromArgb(this.ColFillR, this.ColFillG, this.ColFillB);
                return ColorTranslator.ToHtml(thisColor);
            }
        }

        public bool IsActive { get; set; } = true;
        public bool Saved { get; set; }
    }
}
