/*
 * Converts Avalonia colors to and from ARGB hex text; ParseHexString reads back the format that
 * ToHexString writes.
 */
using Avalonia.Media;
using System;
using System.Globalization;

namespace TORVIFEN.Utils
{
    public static class ColorHelper
    {
        public static string ToHexString(Color color) => $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
        public static Color ParseHexString(string hex)
        {
            hex = hex.Replace("#", string.Empty);
            // Six digits mean RGB without alpha, so "1E90FF" becomes "FF1E90FF" and parses as
            // fully opaque.
            if (hex.Length == 6)
            {
                hex = "FF" + hex;
            }
            byte a = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
            byte r = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
            byte g = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
            byte b = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);

            return Color.FromArgb(a, r, g, b);
        }
    }
}
