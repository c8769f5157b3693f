/*
 * Code-behind for the main window that maps three buttons to view indexes 0, 1 and 2 on the view
 * model's SwitchView, and stops the shared communication manager's updates when the window closes.
 */
using Avalonia.Controls;
using TORVIFEN.ViewModels;

namespace TORVIFEN.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        button1.Click += Button1_Click;
        button2.Click += Button2_Click;
        button3.Click += Button3_Click;
    }

    /// <summary>
    /// DataContext must already be a MainWindowViewModel; otherwise the cast yields null and the
    /// call throws NullReferenceException.
    /// </summary>
    private void Button1_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        (DataContext as MainWindowViewModel)!.SwitchView(0, null);
    }

    private void Button2_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        (DataContext as MainWindowViewModel)!.SwitchView(1, null);
    }

    private void Button3_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        (DataContext as MainWindowViewModel)!.SwitchView(2, null);
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        base.OnClosing(e);
        App.communicationManager.StopUpdate();
    }
}
