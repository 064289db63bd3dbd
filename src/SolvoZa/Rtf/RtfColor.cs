/*
 * RTF color-table entry with red, green and blue values, convertible to and from
 * System.Drawing.Color; Auto marks the automatic color with -1 in each channel.
 */
using System.Drawing;

namespace SolvoZa.Rtf
{
    [RtfEnclosingBraces(Braces=false, ClosingSemicolon=true)]
    public class RtfColor
    {
        public static readonly RtfColor Auto = new RtfColor(-1, -1, -1);

        [RtfInclude(ConditionMember="IsNotAuto")]
        [RtfControlWord]
        public int Red { get; set; }


        [RtfInclude(ConditionMember="IsNotAuto")]
        [RtfControlWord]
        public int Green { get; set; }


        [RtfControlWord]
        [RtfInclude(ConditionMember="IsNotAuto")]
        public int Blue { get; set; }


        /// <summary>
        /// False for Auto or any negative channel; each channel property names this member as its
        /// include condition.
        /// </summary>
        public bool IsNotAuto
        {
            get { return (Red >= 0 && Green >= 0 && Blue >= 0); }
        }


        public RtfColor()
        {
        }

        public RtfColor(int red, int green, int blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        /// <summary>
        /// Alpha is dropped; only R, G and B are copied.
        /// </summary>
        public RtfColor(Color color)
        {
            Red = color.R;
            Green = color.G;
            Blue = color.B;
        }


        /// <summary>
        /// Color.FromArgb throws for channel values outside 0 to 255, so Auto cannot be converted.
        /// </summary>
        public static explicit operator Color(RtfColor c)
        {
            return Color.FromArgb(c.Red, c.Green, c.Blue);
        }

        public static explicit operator RtfColor(Color c)
        {
            return new RtfColor(c);
        }
    }
}
