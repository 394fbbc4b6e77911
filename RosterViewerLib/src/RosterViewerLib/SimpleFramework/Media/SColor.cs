/*
 * Stores a colour as four bytes and builds one from components, a known colour value or text;
 * equality compares all four bytes, and the hash code packs the same four bytes.
 */
using System;
using System.Globalization;

namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// An sRGB colour with alpha, one byte per channel.
    /// </summary>
    public struct SColor
    {
        public byte a;
        public byte r;
        public byte g;
        public byte b;

        public static SColor FromArgb(byte a, byte r, byte g, byte b)
        {
            return new SColor { a = a, r = r, g = g, b = b };
        }

        public static SColor FromRgb(byte r, byte g, byte b)
        {
            return FromArgb(255, r, g, b);
        }

        public static implicit operator SColor(SKnownColor knownColor)
        {
            // The known colour's value holds alpha in the top byte, then red, green and blue; each
            // cast to byte keeps the low eight bits of its shift.
            uint argb = (uint)knownColor;
            return FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        /// <summary>
        /// Reads a colour name (any case, e.g. "LightBlue") or a hex form: #RGB, #ARGB, #RRGGBB or
        /// #AARRGGBB. Throws FormatException for anything else.
        /// </summary>
        public static SColor ParseColor(string color)
        {
            // A null argument throws before any parsing, and whitespace around the text is
            // ignored.
            string text = color?.Trim() ?? throw new FormatException("No colour given");
            if (text.StartsWith("#"))
            {
                string hex = text.Substring(1);
                // The hex digits are parsed as one number first, so non-hex text fails here
                // whatever its length.
                if (!uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint value))
                    throw new FormatException("Invalid colour: " + color);
                switch (hex.Length)
                {
                    case 3:
                        // Short forms repeat each digit: multiplying a nibble by 17 maps F to 255
                        // and 8 to 136, so #F80 gives 255, 136, 0.
                        return FromArgb(255, (byte)((value >> 8 & 0xF) * 17), (byte)((value >> 4 & 0xF) * 17), (byte)((value & 0xF) * 17));
                    case 4:
                        return FromArgb((byte)((value >> 12 & 0xF) * 17), (byte)((value >> 8 & 0xF) * 17), (byte)((value >> 4 & 0xF) * 17), (byte)((value & 0xF) * 17));
                    case 6:
                        // Six digits leave alpha at 255; eight digits take alpha from the top
                        // byte, so #80FF0000 is red with alpha 128.
                        return FromArgb(255, (byte)(value >> 16), (byte)(value >> 8), (byte)value);
                    case 8:
                        return FromArgb((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
                    default:
                        throw new FormatException("Invalid colour: " + color);
                }
            }
            // Enum.TryParse also takes numbers, so only letters count as a name.
            if (text.Length > 0 && char.IsLetter(text[0]) && Enum.TryParse(text, true, out SKnownColor knownColor))
                return knownColor;
            throw new FormatException("Unknown colour: " + color);
        }

        public static bool operator ==(SColor color1, SColor color2) => color1.Equals(color2);
        public static bool operator !=(SColor color1, SColor color2) => !color1.Equals(color2);

        public override bool Equals(object obj) => obj is SColor other && a == other.a && r == other.r && g == other.g && b == other.b;
        public override int GetHashCode() => (a << 24) | (r << 16) | (g << 8) | b;
    }
}
