/*
 * Runs the polling loop against simulated instruments and checks what it leaves on devices, in
 * history and on screen. AddDevices resets App's shared device list and makes rounds short.
 * PollRounds subscribes to OnUpdated, starts polling, waits for the asked number of rounds, then
 * unsubscribes and stops even on timeout, so polling is off for the next test. Expected values
 * follow the Simulator's rule: PV1 of slave A reads about 10 times A, and the status register
 * holds A in its high byte.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Registrator.Core.Models;
using TORVIFEN.Controls;
using TORVIFEN.Core.Communication;
using TORVIFEN.Core.Managment.Protocol.ModbusRtu;
using TORVIFEN.Core.Models;
using TORVIFEN.UseCases;
using TORVIFEN.ViewModels;
using TORVIFEN.Views;
using Xunit;

namespace TORVIFEN.Tests;

public class PollingTests
{
    private static Device[] AddDevices(params Registrator.Core.Models.Managment.AddDeviceForm[] forms)
    {
        App.deviceManager.RemoveAllDevices();
        // 100 ms between rounds keeps each test short; the setting stays for later tests because
        // the log manager is shared.
        App.logManager.SetLogInterval(TimeSpan.FromMilliseconds(100));
        foreach (var form in forms)
        {
            App.deviceManager.AddDevice(form);
        }
        // Returned in the order the forms were given, which the tests rely on when they index.
        return App.deviceManager.GetDevices().Data.ToArray();
    }

    /// <summary>
    /// Polls until the given number of rounds has ended, then stops.
    /// </summary>
    private static async Task PollRounds(int rounds)
    {
        var done = new TaskCompletionSource();
        EventHandler<ReadOnlyCollection<ICommunicationDevice>> onUpdated = (_, _) =>
        {
            // Counts rounds down from the caller's number. Only the round that reaches zero
            // completes the wait; later rounds go below zero and do nothing.
            if (Interlocked.Decrement(ref rounds) == 0) done.TrySetResult();
        };
        App.communicationManager.OnUpdated += onUpdated;
        try
        {
            Assert.False(PollingUseCases.StartPolling().IsError);
            await done.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }
        finally
        {
            App.communicationManager.OnUpdated -= onUpdated;
            await PollingUseCases.StopPolling();
        }
    }

    [AvaloniaFact]
    public async Task StartPolling_ReadsTheInstrumentAndReportsItsState()
    {
        using var simulator = new Simulator("1");
        // Slave 1 answers on the simulator's port for both PV1 and the status register.
        var device = AddDevices(Simulator.Form(simulator.Port, 1, false, Simulator.PV1, Simulator.Status)).Single();
        var statuses = new List<bool>();
        var deviceUpdates = 0;
        EventHandler<bool> onStatus = (_, polling) => statuses.Add(polling);
        App.communicationManager.OnStatusUpdated += onStatus;
        device.ParametersUpdated += (_, _) => Interlocked.Increment(ref deviceUpdates);
        var rounds = new TaskCompletionSource();
        EventHandler<ReadOnlyCollection<ICommunicationDevice>> onUpdated = (_, _) => rounds.TrySetResult();
        App.communicationManager.OnUpdated += onUpdated;

        Assert.False(PollingUseCases.StartPolling().IsError);
        await rounds.Task.WaitAsync(TimeSpan.FromSeconds(20));
        // A second start while polling runs must return an error; this is checked after stopping.
        var second = PollingUseCases.StartPolling();
        await PollingUseCases.StopPolling();
        App.communicationManager.OnStatusUpdated -= onStatus;
        App.communicationManager.OnUpdated -= onUpdated;

        Assert.True(second.IsError);
        // OnStatusUpdated fires once with true when polling starts and once with false when it
        // stops.
        Assert.Equal(new[] { true, false }, statuses);
        var temperature = device.Parameters[0];
        Assert.InRange(temperature.GetDoubleValue(), 8, 12);
        // The string form equals the double printed in invariant culture.
        Assert.Equal(temperature.GetDoubleValue().ToString(CultureInfo.InvariantCulture), temperature.GetStringValue());
        // The high byte of the status register is the slave address.
        Assert.Equal(1, (int)device.Parameters[1].GetDoubleValue() >> 8);
        Assert.True(device.IsOnline);
        Assert.True(deviceUpdates > 0);
        Assert.False(App.communicationManager.IsUpdating);
    }

    [AvaloniaFact]
    public async Task AsciiFraming_ReadsTheInstrumentInAsciiMode()
    {
        using var simulator = new Simulator("3", ascii: true);
        var form = Simulator.Form(simulator.Port, 3, false, Simulator.PV1, Simulator.Status);
        form.Protocol = Protocol.ModbusASCII;
        var device = AddDevices(form).Single();

        await PollRounds(1);

        Assert.InRange(device.Parameters[0].GetDoubleValue(), 28, 32);
        Assert.Equal(3, (int)device.Parameters[1].GetDoubleValue() >> 8);
    }

    [AvaloniaFact]
    public async Task UnansweredAddressAndUnopenablePort_MarkTheirParametersAndTheLoopGoesOn()
    {
        using var simulator = new Simulator("1");
        // The simulator answers slave 1 only. Address 5 gets no reply, the second port does not
        // exist, and the third device is served.
        var devices = AddDevices(
            Simulator.Form(simulator.Port, 5, false, Simulator.PV1, Simulator.Status),
            Simulator.Form(simulator.Port + "-missing", 1, false, Simulator.PV1),
            Simulator.Form(simulator.Port, 1, false, Simulator.PV1));

        await PollRounds(2);

        // Both failed devices end up offline with every parameter in error and showing "--", while
        // polling still reads the third device.
        foreach (var failed in devices[..2])
        {
            Assert.False(failed.IsOnline);
            Assert.All(failed.Parameters, p => Assert.Equal((true, "--"), (p.IsError, p.GetStringValue())));
        }
        Assert.InRange(devices[2].Parameters[0].GetDoubleValue(), 8, 12);
    }

    [AvaloniaFact]
    public async Task History_KeepsReadingsOfRecordedDevicesOnly()
    {
        // Slaves 1 and 2 answer but slave 7 does not, so recorded device 7 stores nothing.
        using var simulator = new Simulator("1,2");
        var start = DateTime.Now;
        var devices = AddDevices(
            Simulator.Form(simulator.Port, 1, true, Simulator.PV1, Simulator.Status),
            Simulator.Form(simulator.Port, 2, false, Simulator.PV1),
            Simulator.Form(simulator.Port, 7, true, Simulator.PV1));

        await PollRounds(2);

        // One list per channel of device 1, each covering the time from before the devices were
        // added until now.
        var recorded = devices[0].Parameters.Select(p => App.dbHistoryManager.GetMeasurements(p.ParamId, start, DateTime.Now).ToList()).ToArray();
        Assert.True(recorded[0].Count >= 2);
        // One timestamp per poll, shared by all readings of that poll
        Assert.Equal(recorded[0].Select(m => m.Timestamp).Order(), recorded[1].Select(m => m.Timestamp).Order());
        Assert.All(recorded[0], m => Assert.InRange(m.Value, 8, 12));
        // Device 2 answers but is not recorded.
        Assert.Empty(App.dbHistoryManager.GetMeasurements(devices[1].Parameters[0].ParamId, start, DateTime.Now));
        Assert.Empty(App.dbHistoryManager.GetMeasurements(devices[2].Parameters[0].ParamId, start, DateTime.Now));
    }

    [AvaloniaFact]
    public void HomeScreen_ShowsAnAddedDeviceWhoseTileFollowsItsReadings()
    {
        AddDevices();
        // The view exists before the device is added, so its tile must come from the add itself.
        var view = new DevicesStatusView();

        App.deviceManager.AddDevice(Simulator.Form("/tmp/none", 1, true, Simulator.PV1, Simulator.PV1));
        var tile = (DeviceStatusViewModel)Assert.Single(view.FindControl<Grid>("MainGrid").Children.OfType<DeviceStatusControl>()).DataContext;
        Assert.Equal("--", tile.Temperature1);

        tile.Device.Parameters[0].Update(new ushort[] { 0xCCCD, 0x3F8C });
        tile.Device.Parameters[1].UpdateError(ModbusException.Timeout);
        // Raising ParametersUpdated is what pushes the new values to the tile.
        tile.Device.InvokeParametersUpdated(true);

        Assert.Equal(("1.1", "--"), (tile.Temperature1, tile.Temperature2));
    }
}
