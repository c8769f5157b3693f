/*
 * Blurs a window while something covers it and clears the effect afterwards; both methods ignore a
 * null window.
 */
using Avalonia.Controls;
using Avalonia.Media;

namespace TORVIFEN.Utils
{
    public static class BlurHelper
    {
        public static void ApplyBlur(Window window, double radius = 5d)
        {
            if (window != null)
            {
                window.Effect = new BlurEffect { Radius = radius };
            }
        }

        public static void RemoveBlur(Window window)
        {
            if (window != null)
            {
                window.Effect = null;
            }
        }
    }
}
