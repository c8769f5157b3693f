/*
 * Hosts a settings view model that is given a callback to close this window, and limits a text box
 * to digit, editing and navigation keys.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using TORVIFEN.ViewModels;

namespace TORVIFEN;

public partial class LogSettingsWindow : Window
{
    public LogSettingsWindow()
    {
        InitializeComponent();
        DataContext = new LogSettingsViewModel(() => Close());
    }
    
    private void TextBox_KeyDown(object? sender, KeyEventArgs e)
    {
        // Any key outside both digit ranges and the listed keys is marked handled, so the text box
        // never receives it.
        if ((e.Key < Key.D0 || e.Key > Key.D9) &&
            (e.Key < Key.NumPad0 || e.Key > Key.NumPad9) &&
            e.Key != Key.Delete &&
            e.Key != Key.Tab &&
            e.Key != Key.Enter &&
            e.Key != Key.Back &&
            e.Key != Key.Left &&
            e.Key != Key.Right)
        {
            e.Handled = true;
        }
    }
}
