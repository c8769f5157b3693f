using Avalonia.Controls;
using Avalonia.Input;
using TORVIFEN.Utils;

namespace TORVIFEN.Controls;

/// <summary>
/// Плитка главного экрана, пока приборов нет: нажатие открывает окно добавления прибора.
/// </summary>
public partial class AddDeviceControl : UserControl
{
    public AddDeviceControl()
    {
        InitializeComponent();
        PointerPressed += AddDeviceControl_PointerPressed;
    }

    private void AddDeviceControl_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        var owner = UIHelper.GetMainWindow();
        if (owner != null)
        {
            WindowHelper.ShowDialogWithBlur(owner, new AddDevice());
        }
    }
}
