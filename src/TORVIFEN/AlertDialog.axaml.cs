/*
 * Builds an Avalonia modal confirmation window with two labelled buttons, or a one-button alert
 * when the button grid is hidden. Ok_Click sets Result to true and closes with true, while
 * Cancel_Click closes with false. ShowAlert opens the alert over the main window, and GetAlert
 * returns it unshown for the caller to display.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace TORVIFEN;

public partial class AlertDialog : Window
{
    /// <summary>
    /// Stays false unless Ok_Click runs, so closing by any other route reads as a refusal.
    /// </summary>
    public bool Result { get; private set; } = false;

    /// <summary>
    /// AlertDialog(Title, Text, First, Second) - 2 кнопки
    /// ShowAlert(Title, Text) - 1 кнопка
    /// </summary>
    public AlertDialog(string Title, string text, string firstButton = "Нет", string secondButton = "Да")
    {
        this.InitializeComponent();
        this.title_label.Text = Title;
        this.text_label.Text = text;
        this.first_label.Content = firstButton;
        this.second_label.Content = secondButton;
    }

    public static AlertDialog ShowAlert(string title, string text)
    {
        AlertDialog alert = new AlertDialog(title, text);
        // Swapping the two-button grid for button1 is what makes the dialog a one-button alert.
        alert.grid.IsVisible = false;
        alert.button1.IsVisible = true;
        // The ShowDialog task is not awaited, so this returns while the dialog is still open and
        // Result is not final yet.
        alert.ShowDialog(TORVIFEN.Utils.UIHelper.GetMainWindow());
        return alert;
    }

    public static Window GetAlert(string title, string text)
    {
        AlertDialog alert = new AlertDialog(title, text);
        alert.grid.IsVisible = false;
        alert.button1.IsVisible = true;
        return alert;
    }

    public AlertDialog()
    {
        InitializeComponent();
    }

    private void Cancel_Click(object? sender, RoutedEventArgs e) => this.Close(false);

    private void Ok_Click(object? sender, RoutedEventArgs e)
    {
        this.Result = true;
        this.Close(true);
    }
}
