using Registrator.Core.Models;
using Registrator.Core.Models.Managment;
using TORVIFEN.Core.Managment;
using TORVIFEN.Core.Models;
using TORVIFEN.Core.Models.Template;
using Xunit;

namespace TORVIFEN.Tests;

public class DeviceManagerTests
{
    private static AddDeviceForm Form(string name, uint address) => new()
    {
        Name = name,
        Address = address,
        InterfacePort = new InterfacePort("/tmp/ttyTRM0"),
        SerialSpeed = 9600,
        ReadTimeout = 1000,
        DeviceType = "ТРМ1",
        Parameters = new List<ParameterInfo> { new("id-" + name) { Tag = "PV1", Address = "1000", DeviceDataFormat = "float32" } }
    };

    [Fact]
    public void AddUpdateDelete_KeepIdsInListOrderAndRaiseConfigUpdated()
    {
        var manager = new DeviceManager();
        var raised = 0;
        manager.ConfigUpdated += (_, _) => raised++;

        Assert.Equal(new[] { 1, 2, 3 }, new[] { "A", "B", "C" }.Select((n, i) => manager.AddDevice(Form(n, (uint)i + 1)).Data));
        manager.UpdateDevice(manager.GetDevices().Data.ElementAt(1), Form("B2", 5));
        var updated = manager.GetDevices().Data.ElementAt(1);
        Assert.Equal(("B2", 2, 5u), (updated.Name, updated.Id, updated.Config.Address));

        manager.DeleteDevice(manager.GetDevices().Data.First());

        Assert.Equal(new[] { (1, "B2"), (2, "C") }, manager.GetDevices().Data.Select(d => (d.Id, d.Name)));
        Assert.Equal(5, raised);
    }

    [Fact]
    public void UpdateOfUnknownDevice_IsNotFoundAndLeavesTheList()
    {
        var manager = new DeviceManager();
        manager.AddDevice(Form("A", 1));

        var result = manager.UpdateDevice(new Device(new DeviceConfig(), new List<ParameterInfo>()), Form("X", 9));

        Assert.Equal(DeviceError.NotFound, result.Error);
        Assert.Equal("A", Assert.Single(manager.GetDevices().Data).Name);
    }
}
