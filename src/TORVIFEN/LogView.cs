/*
 * Avalonia user control whose constructor only loads the layout declared in its markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Styling;

namespace TORVIFEN;

public partial class LogView : UserControl
{
    public LogView()
    {
        this.InitializeComponent();
    }
}
