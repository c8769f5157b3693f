/*
 * Keeps the Devices collection in step with App.deviceManager by rebuilding it on every
 * ConfigUpdated event, and offers edit and delete commands that open dialogs over the parent
 * window. IsEnableConfigure is the inverse of the communication manager's polling state: it is set
 * once in the constructor and again on each status event.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TORVIFEN.Core.Models;
using TORVIFEN.Core.Models.Template;
using TORVIFEN.UseCases;
using TORVIFEN.Utils;
using Registrator.Core.Models;

namespace TORVIFEN.ViewModels;

public partial class DeviceListViewModel : ObservableObject
{
    [ObservableProperty] private bool isEnableConfigure;

    public ObservableCollection<Device> Devices { get; } = new();

    public ICommand SaveProject { get; }
    public ICommand LoadProject { get; }

    public ICommand EditDeviceCommand { get; }

    public ICommand DeleteDeviceCommand { get; }

    /// <summary>
    /// Owner window for the edit and delete dialogs; when it is null, both commands do nothing.
    /// </summary>
    private Window _parentWindow;

    public DeviceListViewModel(Window parentWindow)
    {
        _parentWindow = parentWindow;

        App.deviceManager.ConfigUpdated += OnConfigUpdate;
        LoadDevices();

        SaveProject = new RelayCommand(() => { ProjectUseCases.SaveProject(); });

        LoadProject = new RelayCommand(() => { ProjectUseCases.LoadProject(); });

        EditDeviceCommand = new RelayCommand<Device>(EditDevice);

        DeleteDeviceCommand = new RelayCommand<Device>(DeleteDevice);

        App.communicationManager.OnStatusUpdated += CommunicationManager_OnStatusUpdated;

        // The status event only reports later changes, so the starting value is taken from
        // IsUpdating here.
        SetAbilityToConfig(App.communicationManager.IsUpdating);
    }

    private void CommunicationManager_OnStatusUpdated(object? sender, bool isPolling)
    {
        // Invoke runs the update on the UI thread, where the bound property is set, and blocks the
        // caller until it finishes.
        Dispatcher.UIThread.Invoke(() => { SetAbilityToConfig(isPolling); });
    }

    private void SetAbilityToConfig(bool isPolling)
    {
        IsEnableConfigure = !isPolling;
    }

    private void EditDevice(Device? device)
    {
        var deviceName = device.Config.Name;
        if (_parentWindow != null)
        {
            WindowHelper.ShowDialogWithBlur(_parentWindow, new AddDevice(device));
        }
    }

    private async void DeleteDevice(Device? device)
    {
        AlertDialog dialog = new AlertDialog("Удаление прибора", "Вы уверены что хотите удалить прибор?", "Нет", "Да");
        if (_parentWindow != null)
        {
            // The dialog is awaited, so Result is read only after the user closes it; the device
            // is removed only when the user confirms with "Да".
            await WindowHelper.ShowDialogWithBlur(_parentWindow, dialog);
            if (dialog.Result)
            {
                App.deviceManager.DeleteDevice(device);
            }
        }
    }

    private void LoadDevices()
    {
        // Clearing first makes each reload replace the list instead of appending duplicates of
        // devices already shown.
        Devices.Clear();

        var devices = App.deviceManager.GetDevices().Data;

        foreach (var e in devices)
        {
            Devices.Add(e);
        }

        // In the designer previewer a sample device with two parameters is added after the real
        // ones.
        if (Design.IsDesignMode)
        {
            var parameters = new List<ParameterInfo>()
            {
                new ParameterInfo("1") { Tag = "sp1" },
                new ParameterInfo("2") { Tag = "sp2" }
            };
            Devices.Add(new Device(new DeviceConfig()
            {
                Address = 1, InterfacePort = new InterfacePort("COM123"), Name = "Тестовый прибор",
                SerialSpeed = 9600, DeviceType = "ТРМ2"
            }, parameters));
        }
    }

    private void OnConfigUpdate(object? sender, EventArgs e)
    {
        LoadDevices();
    }

    ~DeviceListViewModel()
    {
        App.deviceManager.ConfigUpdated -= OnConfigUpdate;
    }
}
