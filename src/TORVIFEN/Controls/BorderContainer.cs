using Avalonia.Controls;

namespace TORVIFEN.Controls
{
    /// <summary>
    /// Рамка с закруглёнными углами; вид задаёт шаблон в Styles/Controls.axaml.
    /// </summary>
    public class BorderContainer : ContentControl
    {
    }
}
