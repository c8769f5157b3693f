/*
 * Shows one device's status by binding the control to a DeviceStatusViewModel built around that
 * device, and opens the charts for that device when the control is clicked. Either constructor
 * must run InitializeComponent before setting DataContext and subscribing the pointer handler.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Registrator.Core.Models;
using System.Collections.Generic;
using TORVIFEN.Core.Models;
using TORVIFEN.Core.Models.Template;
using TORVIFEN.ViewModels;
using TORVIFEN.Views;

namespace TORVIFEN.Controls;

public partial class DeviceStatusControl : UserControl
{
    public DeviceStatusControl()
    {
        InitializeComponent();
        // Only the designer previewer gets this sample device with two parameters; at runtime this
        // constructor leaves DataContext unset.
        if (Design.IsDesignMode)
        {
            ParameterInfo p1 = new ParameterInfo("1") { Tag = "sp1", Multiplier = 0.2 };
            p1.ParamViewModel = new ParameterViewModel() { Color = Avalonia.Media.Colors.Blue, MesaureValue = "T*" };
            ParameterInfo p2 = new ParameterInfo("2") { Tag = "sp2", Multiplier = 0.1 };
            p2.ParamViewModel = new ParameterViewModel() { Color = Avalonia.Media.Colors.Red, MesaureValue = "C*" };
            List<ParameterInfo> parameterInfos = [p1, p2];
            Device _device = new(new DeviceConfig() { Address = (uint)1, Name = "Тестовый прибор", SerialSpeed = 9600, DeviceType = "ТРМ2", InterfacePort = new InterfacePort("COM123") }, parameterInfos);
            DataContext = new DeviceStatusViewModel(_device);
        }

        PointerPressed += DeviceStatusControl_PointerPressed;

    }
    /// <summary>
    /// Runtime path: the given device is wrapped in a new view model.
    /// </summary>
    public DeviceStatusControl(Device device)
    {
        InitializeComponent();
        DataContext = new DeviceStatusViewModel(device);
        PointerPressed += DeviceStatusControl_PointerPressed;
    }

    private void DeviceStatusControl_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // The device is read from the current DataContext rather than a stored field, then passed
        // alone as a one-item collection.
        MainWindowViewModel.Instance.SwitchToCharts([(DataContext as DeviceStatusViewModel).Device]);
    }

}
