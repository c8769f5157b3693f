using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Registrator.Core.Models;
using TORVIFEN.Core.Managment;
using TORVIFEN.Core.Models;
using TORVIFEN.ViewModels;
using Xunit;

namespace TORVIFEN.Tests;

public class ConfigurationTests
{
    private const string Port = "/tmp/ttyTRM-config";

    private static Core.Templates.TrmDevice Template(string type) => App.trmTemplates.Single(t => t.DeviceName == type);

    /// <summary>
    /// The add dialog with its channels added through the channel dialog, as AddDevice joins them.
    /// </summary>
    private static AddDeviceViewModel AddDialog(string type, uint address, string port, Action close = null, Window parent = null, params string[] channels)
    {
        var dialog = new AddDeviceViewModel(close, parent) { SelectedDeviceType = type, SelectedPort = port, DeviceName = type + "-" + address };
        dialog.ModbusAddressValidator.BindableValue = address.ToString();
        foreach (var channel in channels)
        {
            var select = new SelectParameterViewModel(Template(type), dialog.Parameters, dialog.Parameters.Count + 1);
            select.Name = channel;
            select.SaveCommand.Execute(null);
        }
        return dialog;
    }

    private static Device[] Devices() => App.deviceManager.GetDevices().Data.ToArray();

    private static void ClickButtonOf(Window window, string labelName)
    {
        ((Button)window.FindControl<Label>(labelName).Parent).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
    }

    [AvaloniaFact]
    public void AddDevice_WithChannelsFromTheChannelDialog()
    {
        App.deviceManager.RemoveAllDevices();
        var closed = false;
        var dialog = AddDialog("2ТРМ1", 4, Port, () => closed = true);
        Assert.False(dialog.CanSave);

        var select = new SelectParameterViewModel(Template("2ТРМ1"), dialog.Parameters, 1);
        select.MulValidator.BindableValue = "0.5";
        select.SelectedColor = select.Colors[3];
        select.SaveCommand.Execute(null);
        new SelectParameterViewModel(Template("2ТРМ1"), dialog.Parameters, 2) { Name = "status" }.SaveCommand.Execute(null);
        new SelectParameterViewModel(Template("2ТРМ1"), dialog.Parameters, 3).CancelCommand.Execute(null);

        Assert.False(dialog.CanAddParameter);
        dialog.ModbusAddressValidator.BindableValue = "";
        Assert.Equal((false, "Поле не может быть пустым"), (dialog.CanSave, dialog.ModbusAddressValidator.ErrorMessage));
        dialog.ModbusAddressValidator.BindableValue = "4";
        Assert.True(dialog.CanSave);
        dialog.SaveCommand.Execute(null);

        var device = Assert.Single(Devices());
        Assert.True(closed);
        Assert.Equal(("2ТРМ1", 4u, Port, true), (device.Config.DeviceType, device.Config.Address, device.Config.InterfacePort.PortName, device.Reg));
        Assert.Equal(new[] { (1, "PV1", "1000", "float32", 0.5), (2, "status", "0000", "uint16", 1.0) },
            device.Parameters.Select(p => (p.Info.ParamViewModel.ChannelNumber, p.Info.Tag, p.Info.Address, p.Info.DeviceDataFormat, p.Info.Multiplier)));
        Assert.Equal(select.Colors[3].Color, device.Parameters[0].Info.ParamViewModel.Color);
    }

    [AvaloniaFact]
    public void AddDevice_SameAddressIsRefusedOnItsPortOnlyAndAPortTakes32Devices()
    {
        App.deviceManager.RemoveAllDevices();
        var parent = new Window();
        parent.Show();
        AddDialog("ТРМ1", 1, Port, channels: "PV1").SaveCommand.Execute(null);

        AddDialog("ТРМ1", 1, Port, parent: parent, channels: "PV1").SaveCommand.Execute(null);
        Assert.Single(Devices());
        Assert.Single(parent.OwnedWindows.OfType<AlertDialog>());

        AddDialog("ТРМ1", 1, Port + "-other", channels: "PV1").SaveCommand.Execute(null);
        Assert.Equal(2, Devices().Length);

        for (uint address = 2; address <= 32; address++)
        {
            AddDialog("ТРМ1", address, Port, channels: "PV1").SaveCommand.Execute(null);
        }
        AddDialog("ТРМ1", 33, Port, channels: "PV1").SaveCommand.Execute(null);
        Assert.Equal(32, Devices().Count(d => d.Config.InterfacePort.PortName == Port));
        parent.Close();
    }

    [AvaloniaFact]
    public void ChannelDialog_OffersTheChannelsNamesAndResetsTheUnit()
    {
        var select = new SelectParameterViewModel(Template("2ТРМ1"), new(), 2);

        Assert.Equal(new[] { "PV2", "status" }, select.Names);
        select.MeasaureValue = "бар";
        select.Name = "status";
        Assert.Equal(" ", select.MeasaureValue);
        select.Name = "PV2";
        Assert.Equal("°C", select.MeasaureValue);
        select.MulValidator.BindableValue = "0.0001";
        Assert.Equal((false, "0.001 - 1000"), (select.MulValidator.IsValid, select.MulValidator.ErrorMessage));
    }

    [AvaloniaFact]
    public void EditDevice_ReplacesItInPlaceAndKeepsTheIdsOfKeptChannels()
    {
        App.deviceManager.RemoveAllDevices();
        AddDialog("ТРМ1", 1, Port, channels: "PV1").SaveCommand.Execute(null);
        AddDialog("2ТРМ1", 2, Port, channels: new[] { "PV1", "PV2" }).SaveCommand.Execute(null);
        var existing = Devices()[1];
        var closed = false;

        var edit = new EditDeviceViewModel(() => closed = true, existing);
        Assert.Equal(("Изменение прибора", "2", 2), (edit.Title, edit.ModbusAddressValidator.BindableValue, edit.Parameters.Count));
        edit.ModbusAddressValidator.BindableValue = "1";
        edit.SaveCommand.Execute(null);
        Assert.Same(existing, Devices()[1]);
        // Its address kept, moved to a port where that address is taken
        AddDialog("ТРМ1", 2, Port + "-other", channels: "PV1").SaveCommand.Execute(null);
        new EditDeviceViewModel(null, Devices()[2]) { SelectedPort = Port }.SaveCommand.Execute(null);
        Assert.Equal(Port + "-other", Devices()[2].Config.InterfacePort.PortName);

        edit.ModbusAddressValidator.BindableValue = "3";
        var secondChannel = edit.Parameters[1];
        var select = new SelectParameterViewModel(Template("2ТРМ1"), edit.Parameters, 0, secondChannel) { Name = "status" };
        select.SaveCommand.Execute(null);
        edit.SaveCommand.Execute(null);

        var edited = Devices()[1];
        Assert.True(closed);
        Assert.Equal((2, 3u), (edited.Id, edited.Config.Address));
        Assert.Equal(existing.Parameters[0].ParamId, edited.Parameters[0].ParamId);
        Assert.NotEqual(existing.Parameters[1].ParamId, edited.Parameters[1].ParamId);
        Assert.Equal(("status", "0000", "uint16"), (edited.Parameters[1].Info.Tag, edited.Parameters[1].Info.Address, edited.Parameters[1].Info.DeviceDataFormat));
    }

    [AvaloniaFact]
    public void DeleteDevice_AsksAndRenumbersOnYes()
    {
        App.deviceManager.RemoveAllDevices();
        AddDialog("ТРМ1", 1, Port, channels: "PV1").SaveCommand.Execute(null);
        AddDialog("ТРМ1", 2, Port, channels: "PV1").SaveCommand.Execute(null);
        var parent = new Window();
        parent.Show();
        var list = new DeviceListViewModel(parent);

        list.DeleteDeviceCommand.Execute(list.Devices[0]);
        ClickButtonOf(parent.OwnedWindows.OfType<AlertDialog>().Single(), "first_label");
        Assert.Equal(2, list.Devices.Count);

        list.DeleteDeviceCommand.Execute(list.Devices[0]);
        ClickButtonOf(parent.OwnedWindows.OfType<AlertDialog>().Single(), "second_label");
        var left = Assert.Single(list.Devices);
        Assert.Equal((1, 2u), (left.Id, left.Config.Address));
        parent.Close();
    }

    [AvaloniaFact]
    public async Task SaveThenLoad_GivesBackTheSameDevicesIntoTheManagerHandedIn()
    {
        App.deviceManager.RemoveAllDevices();
        var dialog = AddDialog("2ТРМ1", 7, Port, channels: new[] { "PV1", "status" });
        dialog.Parameters[0].Mul = 0.1;
        dialog.Parameters[0].MesaureValue = "бар";
        dialog.SelectedCommProtocol = "ASCII";
        dialog.SaveCommand.Execute(null);
        AddDialog("ТРМ1", 8, Port + "-other", channels: "PV1").SaveCommand.Execute(null);
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

        Assert.True(await App.ProjectManager.SaveProject(App.deviceManager, path));
        var loaded = new DeviceManager();
        Assert.True(await App.ProjectManager.LoadProject(loaded, path));

        static string Shape(Device d) => (d.Name, d.Reg, d.Config.DeviceType, d.Config.Protocol, d.Config.Address, d.Config.InterfacePort.PortName, d.Config.SerialSpeed, d.Config.SerialSetup, d.Config.ReadTimeout,
            string.Join(";", d.Parameters.Select(p => (p.ParamId, p.Info.Tag, Convert.ToUInt16(p.Info.Address, 16), p.Info.DeviceDataFormat, p.Info.Multiplier, p.Info.ParamViewModel.ChannelNumber,
                p.Info.ParamViewModel.Color, p.Info.ParamViewModel.MesaureValue, p.Info.ParamViewModel.Mul, p.Info.ParamViewModel.parameter.Name)))).ToString();
        Assert.Equal(string.Join("\n", Devices().Select(Shape)), string.Join("\n", loaded.GetDevices().Data.Select(Shape)));
        Assert.Equal(2, Devices().Length);
    }

    [AvaloniaFact]
    public async Task Load_OfAMissingFileOrAFileWithoutDevicesKeepsTheList()
    {
        App.deviceManager.RemoveAllDevices();
        AddDialog("ТРМ1", 1, Port, channels: "PV1").SaveCommand.Execute(null);
        var noDevices = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        File.WriteAllText(noDevices, "{\"version\": \"1.0\"}");

        Assert.False(await App.ProjectManager.LoadProject(App.deviceManager, noDevices + ".missing"));
        Assert.False(await App.ProjectManager.LoadProject(App.deviceManager, noDevices));
        Assert.Single(Devices());
    }
}
