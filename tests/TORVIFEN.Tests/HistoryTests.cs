/*
 * Checks how readings are stored, read back and written out. A saved poll period restarts polling
 * at the new pace. The Excel export gives one sheet per device with one row per stored timestamp.
 * The history file returns inclusive ranges per parameter and writes its CSV with a dot for
 * decimals, and the CSV log puts each value under its header column. Tests that use App share its
 * static managers across the run, so each one clears the device list first; the others build their
 * own LiteDbHistoryManager or LogManager on a fresh temporary file.
 */
using System.Globalization;
using Avalonia.Headless.XUnit;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using TORVIFEN.Core.History;
using TORVIFEN.UseCases;
using TORVIFEN.Utils;
using TORVIFEN.ViewModels;
using Xunit;

namespace TORVIFEN.Tests;

public class HistoryTests
{
    /// <summary>
    /// Builds a Measurement for one parameter at one time; ParamId is its only link to a device
    /// parameter.
    /// </summary>
    private static Measurement Reading(string paramId, DateTime time, double value) => new() { ParamId = paramId, Timestamp = time, Value = value };

    [AvaloniaFact]
    public async Task Settings_SaveRestartsPollingAtTheNewPeriod()
    {
        // App's managers live for the whole run, so devices left by earlier tests are removed
        // first.
        App.deviceManager.RemoveAllDevices();
        App.deviceManager.AddDevice(Simulator.Form("/tmp/none", 1, false, Simulator.PV1));
        // Polling starts at 100 ms, so the one-second gap measured below can only come from the
        // saved setting.
        App.logManager.SetLogInterval(TimeSpan.FromMilliseconds(100));
        Assert.False(PollingUseCases.StartPolling().IsError);
        var closed = new TaskCompletionSource();
        // Save is expected to call this close callback; the test waits on it before measuring
        // rounds.
        var settings = new LogSettingsViewModel(() => closed.TrySetResult());

        // The text "1" is taken as seconds: the interval asserted below is one second.
        settings.PollTimeValidator.BindableValue = "1";
        settings.SaveCommand.Execute(null);
        await closed.Task.WaitAsync(TimeSpan.FromSeconds(10));
        var rounds = new List<DateTime>();
        var twoRounds = new TaskCompletionSource();
        EventHandler<System.Collections.ObjectModel.ReadOnlyCollection<Core.Communication.ICommunicationDevice>> onUpdated = (_, _) =>
        {
            // The lock keeps the add and the count check together in case the event fires on
            // another thread; the second round ends the wait.
            lock (rounds) { rounds.Add(DateTime.Now); if (rounds.Count == 2) twoRounds.TrySetResult(); }
        };
        App.communicationManager.OnUpdated += onUpdated;
        await twoRounds.Task.WaitAsync(TimeSpan.FromSeconds(10));
        App.communicationManager.OnUpdated -= onUpdated;
        await PollingUseCases.StopPolling();

        Assert.Equal(TimeSpan.FromSeconds(1), App.logManager.GetLogInterval());
        // Two consecutive rounds must lie 0.9 to 1.5 s apart, so polling still at 100 ms would
        // fail here.
        Assert.InRange((rounds[1] - rounds[0]).TotalSeconds, 0.9, 1.5);
    }

    [AvaloniaFact]
    public void Export_WritesASheetPerDeviceWithARowPerStoredTimestamp()
    {
        App.deviceManager.RemoveAllDevices();
        // Device 1 has two channels and device 2 has one; both have reg set to true, so their
        // readings are exported.
        App.deviceManager.AddDevice(Simulator.Form("/tmp/none", 1, true, Simulator.PV1, Simulator.PV2));
        App.deviceManager.AddDevice(Simulator.Form("/tmp/none", 2, true, Simulator.PV1));
        // Names Excel takes for no sheet: too long with forbidden characters, the same once cut
        foreach (var address in new uint[] { 3, 4 })
        {
            var form = Simulator.Form("/tmp/none", address, true, Simulator.PV1);
            // This name is 32 characters, one over Excel's limit of 31, and holds '/', '[', ']'
            // and ':', which sheet names forbid. The expected sheets show each of these replaced
            // by '_' and the last character cut. That makes devices 3 and 4 the same, so the
            // second one gets its address and a space in front and is cut to 31 again.
            form.Name = "Печь/цех [1]: сушильная камера " + address;
            App.deviceManager.AddDevice(form);
        }
        var devices = App.deviceManager.GetDevices().Data.ToList();
        var day = new DateTime(2021, 3, 4);
        // PV2 of device 1 has a reading only at the second time, so its cell in the first row is
        // empty.
        var (first, second) = (day.AddHours(9), day.AddHours(9).AddSeconds(1));
        // The reading a day later lies past the export's end, one second before the next midnight,
        // so device 2's sheet ends with its 09:00:00 row.
        App.dbHistoryManager.RecordMeasurements(new[]
        {
            Reading(devices[0].Parameters[0].ParamId, first, 1.5), Reading(devices[0].Parameters[0].ParamId, second, 2.5),
            Reading(devices[0].Parameters[1].ParamId, second, 7), Reading(devices[1].Parameters[0].ParamId, first, 3),
            Reading(devices[1].Parameters[0].ParamId, day.AddDays(1), 4),
        });
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

        Exporter.ExportToExcel(devices, ExportUseCases.GetMeasurements, day, day.AddDays(1).AddSeconds(-1), path);

        using var workbook = SpreadsheetDocument.Open(path, false);
        var sheets = workbook.WorkbookPart.Workbook.Sheets.Elements<Sheet>().ToList();
        Assert.Equal(new[] { "dev1", "dev2", "Печь_цех _1__ сушильная камера ", "4 Печь_цех _1__ сушильная камер" }, sheets.Select(s => s.Name.Value));
        // Reads every row of a sheet as the text of its cells, finding the sheet's part by its
        // relationship id.
        string[][] Rows(Sheet sheet) => ((WorksheetPart)workbook.WorkbookPart.GetPartById(sheet.Id)).Worksheet.Descendants<Row>()
            .Select(r => r.Elements<Cell>().Select(c => c.CellValue.Text).ToArray()).ToArray();
        // First a row with the device name and type, then the column headings, then one row per
        // timestamp with numbers written with a dot.
        Assert.Equal(new[]
        {
            new[] { "Устройство:", "dev1", "2ТРМ1" },
            new[] { "Дата", "Значение параметра PV1", "Значение параметра PV2" },
            new[] { "2021-03-04 09:00:00", "1.5", "" },
            new[] { "2021-03-04 09:00:01", "2.5", "7" },
        }, Rows(sheets[0]));
        Assert.Equal(new[] { "2021-03-04 09:00:00", "3", "" }, Rows(sheets[1]).Last());
    }

    [Fact]
    public void FreeDiskPercent_IsMeasuredHere()
    {
        // Measures the disk the test runs on; only the range of the percent is checked.
        Assert.InRange(DiskSpaceHelper.GetFreePercent(), 0, 100);
    }

    [Fact]
    public void HistoryFile_RangeIsInclusiveAndFilteredByParameter()
    {
        // A fresh file in the temp folder, so readings stored by other tests cannot show up.
        var history = new LiteDbHistoryManager(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"));
        var start = new DateTime(2022, 5, 6, 12, 0, 0);
        history.RecordMeasurements(new[]
        {
            Reading("a", start.AddSeconds(-1), 0), Reading("a", start, 1), Reading("a", start.AddSeconds(5), 2),
            Reading("a", start.AddSeconds(6), 3), Reading("b", start, 9),
        });

        // The readings at start-1 s and start+6 s fall outside, while the ones at both ends are
        // kept, so the range is inclusive. Order() is used because the return order is not
        // checked.
        Assert.Equal(new[] { 1.0, 2.0 }, history.GetMeasurements("a", start, start.AddSeconds(5)).Select(m => m.Value).Order());
        // Without a parameter id, the same range returns readings of every parameter, here a and b
        // at start.
        Assert.Equal(new[] { 1.0, 9.0 }, history.GetMeasurements(start, start).Select(m => m.Value).Order());

        // A decimal comma would split the value into two columns
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
        var culture = CultureInfo.CurrentCulture;
        // ru-RU writes 1.5 as "1,5", which the CSV line must not contain.
        CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
        try
        {
            history.ExportMeasurements(path, new[] { Reading("a", start, 1.5) });
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        // The second line holds the reading: the parameter, the round-trip "O" timestamp, and the
        // value with a dot.
        Assert.Equal("a,2022-05-06T12:00:00.0000000,1.5", File.ReadAllLines(path)[1]);
    }

    [Fact]
    public async Task CsvLog_ValuesStandUnderTheColumnsOfTheHeader()
    {
        // A LogManager of its own, writing to a fresh file and fed by a callback instead of live
        // devices.
        var log = new Core.Managment.LogManager();
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
        log.SetLogFilePath(path);
        log.SetDataRetrievalCallback(() => Task.FromResult(new[]
        {
            new Jalmenex_Monitor.Models.LogModel { DeviceName = "A", ParamName = "T", ParamValue = "1" },
            new Jalmenex_Monitor.Models.LogModel { DeviceName = "B", ParamName = "T", ParamValue = "2" },
            new Jalmenex_Monitor.Models.LogModel { DeviceName = "A", ParamName = "P", ParamValue = "3" },
        }));

        // The header goes first, so the value line is the second line of the file.
        await log.WriteHeaderAsync();
        await log.LogDataAsync();

        var lines = File.ReadAllLines(path).Select(l => l.Split(';')).ToArray();
        // Pairs each column name with the value under it. Names join device and parameter with
        // '_', and columns are grouped by device, so A's P comes before B's T even though the
        // callback gives B first.
        Assert.Equal(new[] { "A_T=1", "A_P=3", "B_T=2" }, lines[0].Zip(lines[1], (column, value) => column + "=" + value));
    }
}
