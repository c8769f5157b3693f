/*
 * Shows the device list through a view model bound to the main window, and opens an add-device
 * dialog with a blur effect when the button is clicked.
 */
using CommunityToolkit.Mvvm.Messaging;
using Avalonia.Controls;
using Avalonia.Interactivity;
using TORVIFEN.Utils;
using TORVIFEN.ViewModels;

namespace TORVIFEN;

public partial class DevicesView : UserControl
{
    public DevicesView()
    {
        InitializeComponent();
        
        DataContext = new DeviceListViewModel(UIHelper.GetMainWindow());
    }
    private void Button_Click(object sender, RoutedEventArgs e)
    {
        var owner = UIHelper.GetMainWindow();
        // Without a main window to own the dialog, the click does nothing.
        if (owner != null)
        {
            var addDevice = new AddDevice();
            WindowHelper.ShowDialogWithBlur(owner, addDevice);
        }
    }
}
