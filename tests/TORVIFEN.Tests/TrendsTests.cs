/*
 * Checks ChartsViewModel's plot lines, one per device parameter, kept in its lines map. In live
 * mode the lines start from stored readings of the chosen window, each OnUpdated call adds the
 * current value, and NaN breaks mark where readings lie far apart. Loading a history period
 * replaces the lines with stored readings of that period and stops live updates. Readings go
 * through App's shared history manager and device list, which AddDevice resets to one recorded
 * device.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using ScottPlot.Avalonia;
using TORVIFEN.Core.History;
using TORVIFEN.Core.Models;
using TORVIFEN.ViewModels;
using Xunit;

namespace TORVIFEN.Tests;

public class TrendsTests
{
    /// <summary>
    /// 1.1f in registers, low word first.
    /// </summary>
    private static readonly ushort[] Float11 = { 0xCCCD, 0x3F8C };

    private static Device AddDevice()
    {
        App.deviceManager.RemoveAllDevices();
        App.deviceManager.AddDevice(Simulator.Form("/tmp/none", 1, true, Simulator.PV1));
        var device = App.deviceManager.GetDevices().Data.Single();
        // A colour of its own, so the line colour can be traced back to this parameter.
        device.Parameters[0].Info.ParamViewModel.Color = Colors.OrangeRed;
        return device;
    }

    private static void Store(DeviceParameter parameter, params (DateTime Time, double Value)[] readings) =>
        App.dbHistoryManager.RecordMeasurements(readings.Select(r => new Measurement { ParamId = parameter.ParamId, Timestamp = r.Time, Value = r.Value }));

    /// <summary>
    /// The Y values of a parameter's line in plotted order; NaN marks a break.
    /// </summary>
    private static double[] Values(ChartsViewModel charts, DeviceParameter parameter) => charts.lines[parameter].Data.Coordinates.Select(c => c.Y).ToArray();

    [AvaloniaFact]
    public async Task Live_LinesFromStoredReadingsThenAPointAPollAndABreakAGap()
    {
        var device = AddDevice();
        var parameter = device.Parameters[0];
        var now = DateTime.Now;
        // Stored out of order. The reading at -10 min lies outside the 5-minute window, and 101
        // and 102 are a minute apart, so a NaN goes between them.
        Store(parameter, (now.AddMinutes(-3), 102), (now.AddMinutes(-4), 101), (now.AddMinutes(-10), 99));
        var plot = new AvaPlot();

        var charts = new ChartsViewModel(plot, new[] { device });
        charts.StartLive.Execute(null);

        // The readings of the last 5 minutes, a break where they lie over 30 s apart, a break at the end
        Assert.Equal(new[] { 101, double.NaN, 102, double.NaN }, Values(charts, parameter));
        // The Y axis covers the plotted values.
        Assert.True(plot.Plot.Axes.GetLimits().Bottom < 101 && plot.Plot.Axes.GetLimits().Top > 102);
        Assert.Equal(ScottPlot.Color.FromARGB(Colors.OrangeRed.ToUInt32()), charts.lines[parameter].LineColor);

        parameter.Update(Float11);
        charts.CommunicationManager_OnUpdated(null, new(new List<Core.Communication.ICommunicationDevice> { device }));
        // A poll appends the parameter's current value.
        Assert.Equal(1.1, Values(charts, parameter)[^1]);

        var coordinates = charts.lines[parameter].Data.Coordinates;
        // Moves the last point 45 s into the past, more than 30 s before the next poll, so that
        // poll ends the line with a break after it.
        coordinates[^1] = new ScottPlot.Coordinates(DateTime.Now.AddSeconds(-45).ToOADate(), 1.1);
        charts.CommunicationManager_OnUpdated(null, new(new List<Core.Communication.ICommunicationDevice> { device }));
        Assert.Equal(new[] { 1.1, double.NaN }, Values(charts, parameter)[^2..]);

        // A poll from the polling thread changes the lines only on the UI thread, where the plot renders
        var count = Values(charts, parameter).Length;
        var poll = Task.Run(() => charts.CommunicationManager_OnUpdated(null, new(new List<Core.Communication.ICommunicationDevice> { device })));
        // Sleeping holds the UI thread, so work posted to it from the task cannot run yet and the
        // count stays the same.
        Thread.Sleep(300);
        Assert.Equal(count, Values(charts, parameter).Length);
        await poll.WaitAsync(TimeSpan.FromSeconds(10));
        // Awaiting frees the UI thread, and the posted change then adds one value.
        Assert.Equal(count + 1, Values(charts, parameter).Length);
    }

    [AvaloniaFact]
    public void Live_WindowChoiceSetsTheMinutesShown()
    {
        var plot = new AvaPlot();
        var charts = new ChartsViewModel(plot, new[] { AddDevice() });

        var minutes = charts.LiveTimes.Select(choice =>
        {
            charts.SelectedLiveTime = choice;
            var limits = plot.Plot.Axes.GetLimits();
            // Axis limits are OLE dates in days; multiplying by 24*60 gives minutes.
            return (int)Math.Round((limits.Right - limits.Left) * 24 * 60);
        });

        Assert.Equal(new[] { 5, 30, 60, 240, 1440 }, minutes);
    }

    [AvaloniaFact]
    public void History_DrawsTheStoredReadingsOfThePeriodInTimeOrderAndStopsLive()
    {
        var device = AddDevice();
        var parameter = device.Parameters[0];
        var day = new DateTime(2020, 1, 1);
        // Stored poll by poll beside another channel, as polling stores them; the file gives them
        // back out of time order then
        var times = Enumerable.Range(0, 60).Select(i => day.AddHours(10).AddSeconds(10 * i)).Append(day.AddHours(11)).ToList();
        foreach (var time in times)
        {
            // Each value is the time's second (0, 10 up to 50, repeating) and 0 for 11:00.
            App.dbHistoryManager.RecordMeasurements(new[] { new Measurement { ParamId = parameter.ParamId, Timestamp = time, Value = time.Second }, new Measurement { ParamId = "other", Timestamp = time } });
        }
        // A reading on the next day lies past the period's end and must not be drawn.
        Store(parameter, (day.AddDays(1), 9));
        var plot = new AvaPlot();
        var charts = new ChartsViewModel(plot, new[] { device });
        charts.StartLive.Execute(null);

        // The period ends one second before the next midnight.
        charts.InitHistoricalLines(day, day.AddDays(1).AddSeconds(-1));

        // Only the archive lines stay on the plot, each named by its device and tag
        Assert.Equal(charts.lines.Values, plot.Plot.GetPlottables());
        Assert.Equal("2ТРМ1(dev1): PV1", charts.lines[parameter].LegendText);

        // Each reading of the day in time order, and a break before the one after the hour's gap
        Assert.Equal(times.Take(60).Select(t => (double)t.Second).Append(double.NaN).Append(0), Values(charts, parameter));
        // Both dates are written as dd.MM.yyyy, and live mode is off.
        Assert.Equal(("01.01.2020 - 01.01.2020", false), (charts.DatesRange, charts.IsLive));
        parameter.Update(Float11);
        charts.CommunicationManager_OnUpdated(null, new(new List<Core.Communication.ICommunicationDevice> { device }));
        // The 61 readings plus one break: a live poll after loading history adds nothing.
        Assert.Equal(times.Count + 1, Values(charts, parameter).Length);
    }
}
