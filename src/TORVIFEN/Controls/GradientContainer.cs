/*
 * Subclasses Avalonia's ContentControl without adding any members, so all of its content and
 * layout behavior is inherited.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;

namespace TORVIFEN.Controls
{
    public class GradientContainer : ContentControl
    {
        /// <summary>
        /// The empty body still runs the base ContentControl constructor implicitly.
        /// </summary>
        public GradientContainer()
        {
        }
    }
}
