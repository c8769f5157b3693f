using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Input;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using ScottPlot;
using ScottPlot.Avalonia;
using ScottPlot.Plottables;
using TORVIFEN.Core.Communication;
using TORVIFEN.Core.Models;

namespace TORVIFEN.ViewModels;

public partial class ChartsViewModel : ObservableObject
{
    /// <summary>
    /// The order of these entries sets the minutes chosen in getMinutesLiveTime, so reordering or
    /// inserting an entry changes the window each choice gives.
    /// </summary>
    public ObservableCollection<string> LiveTimes { get; } = new ObservableCollection<string>([
        "5 мин.",
        "30 мин.",
        "1 ч.",
        "4 ч.",
        "24 ч.",
    ]);

    [ObservableProperty] private bool isLive;
    [ObservableProperty] private bool isMoveToLive;
    [ObservableProperty] private bool dateTimeStart;
    [ObservableProperty] private bool dateTimeEnd;
    [ObservableProperty] private string datesRange;
    [ObservableProperty] private string selectedLiveTime;
    [ObservableProperty] private bool showLegend;
    private readonly AvaPlot avaPlot;
    private Device[] devices;
    public Dictionary<DeviceParameter, DataLogger> lines = new();
    
    /// <summary>
    /// Static, so the legend choice carries over to the next ChartsViewModel instance, which
    /// restores it in the constructor.
    /// </summary>
    private static bool oldShowLegend = false;

    private int getMinutesLiveTime()
    {
        // The mapping goes by position, not text. A null or unknown selection gives -1 and falls
        // back to 30 minutes.
        return LiveTimes.IndexOf(SelectedLiveTime) switch
        {
            0 => 5,
            1 => 30,
            2 => 60,
            3 => 240,
            4 => 1440,
            _ => 30
        };
    }


    public ICommand StartLive
    {
        get
        {
            return new RelayCommand(() =>
            {
                // This raises PropertyChanged and rebuilds the lines only when the value changes.
                // The explicit call below covers the case where it was already the first entry.
                SelectedLiveTime = LiveTimes.First();
                InitLiveLines();
                // Set only after lines holds an entry for every parameter, because the update
                // handler does nothing while IsLive is false.
                IsLive = true;
                IsMoveToLive = true;
            });
        }
    }

    public ICommand ToogleLegendCommand
    {
        get
        {
            return new RelayCommand(() =>
            {
                if (ShowLegend)
                {
                    avaPlot.Plot.ShowLegend();
                }
                else
                {
                    avaPlot.Plot.HideLegend();
                }

                // Remembered for the next instance of this view model.
                oldShowLegend = ShowLegend;
                avaPlot.Refresh();
            });
        }
    }

    /// <summary>
    /// Остановка обновления графиков по "живым" данным
    /// </summary>
    public void StopLive()
    {
        IsLive = false;
        IsMoveToLive = false;
    }


    /// <summary>
    /// Время в секундах, которое считается максимальным временем, которое может быть между измерениями
    /// в режиме "живого" отображения.
    /// </summary>
    /// Эта переменная нужна, потому что библиотека не умеет автоматически добавлять разрывы на графиках
    private double thresholdSeconds = 30;

    /// <summary>
    /// Обновление живых данных
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void CommunicationManager_OnUpdated(object sender, ReadOnlyCollection<ICommunicationDevice> e)
    {
        // Polling raises this off the UI thread. The whole handler runs on the UI thread, where the
        // plot renders and the lines are rebuilt, and Invoke blocks the caller until it finishes.
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Invoke(() => CommunicationManager_OnUpdated(sender, e));
            return;
        }

        // Updates that arrive outside live mode are dropped, which leaves a history view
        // untouched.
        if (!IsLive)
        {
            return;
        }

        // Each entry is expected to be a Device, since the loop below reads Parameters directly.
        var updatedDevices = e.Select((x) => x as Device).ToList();

        // OLE dates count days, so one second is 1/86400. The 30 s threshold is about 0.000347
        // days.
        var currentTime = DateTime.Now.ToOADate();
        var timeLimit = DateTime.Now.AddMinutes(-1 * getMinutesLiveTime()).ToOADate();

        foreach (var device in updatedDevices)
        {
            foreach (var p in device.Parameters)
            {
                // Если произошла ошибка при чтении данных, то в этом режиме такие случаи мы не показываем
                if (p.IsError)
                {
                    continue;
                }

                try
                {
                    var value = Double.Parse(p.GetStringValue(), NumberStyles.Float,
                        NumberFormatInfo.InvariantInfo);
                    // A parameter missing from lines, such as one added after InitLiveLines,
                    // throws KeyNotFoundException here, and the catch below handles it.
                    var dataExists = lines[p].Data.Coordinates.Count > 0;
                    // After a NaN break, LastCord.X is NaN, so the comparison below is false and
                    // the next reading is plotted as the start of a new segment.
                    var LastCord = lines[p].Data.Coordinates.LastOrDefault();
                    if (dataExists)
                    {
                        // For example, a last point at 10:00:00 and now at 10:00:45 gives 45 > 30.
                        // Only the break is added, and this tick's reading is not plotted.
                        if ((currentTime - LastCord.X) * 24 * 60 * 60 > thresholdSeconds)
                        {
                            lines[p].Add(Double.NaN, Double.NaN);
                        }
                        else
                        {
                            lines[p].Add(currentTime, value);
                        }
                    }
                    else
                    {
                        lines[p].Add(currentTime, value);
                    }

                    // Удаляем все точки, которые не входят в диапазон доступный для показа
                    lines[p].Data.Coordinates.RemoveAll(coord => coord.X < timeLimit);
                }
                catch (Exception exception)
                {
                    // A parse or lookup failure skips only this parameter. The others still
                    // update.
                    Console.WriteLine(exception.ToString());
                }
            }
        }

        Dispatcher.UIThread.Invoke(() =>
        {
            // в видимом диапазоне сдвигается вещественное время в зависимости от "живых" данных
            var xMin = DateTime.Now.AddMinutes(-1 * getMinutesLiveTime()).ToOADate();
            var xMax = currentTime;
            // When following is off, the user's pan and zoom are kept and the plot only redraws.
            if (IsMoveToLive)
            {
                avaPlot.Plot.Axes.SetLimitsX(xMin, xMax);
                AutoScaleY();
            }

            // перерисовываем графики
            avaPlot.Refresh();
        });
    }

    /// <summary>
    /// Обработка события выбора исторического периода
    /// </summary>
    /// <param name="dateTimeStart">Начало выбранного периода</param>
    /// <param name="dateTimeEnd">Конец выбранного периода</param>
    public void ShowHistoryData(DateTime dateTimeStart, DateTime dateTimeEnd)
    {
        IsLive = false;
    }


    /// <summary>
    /// The library's AutoScaleY leaves out a line that holds NaN breaks, so the Y range is taken
    /// from the points of the lines themselves.
    /// </summary>
    private void AutoScaleY()
    {
        var values = lines.Values.SelectMany(l => l.Data.Coordinates).Select(c => c.Y).Where(y => !double.IsNaN(y)).ToList();
        if (values.Count > 0)
        {
            var margin = Math.Max((values.Max() - values.Min()) * 0.1, 1);
            avaPlot.Plot.Axes.SetLimitsY(values.Min() - margin, values.Max() + margin);
        }
    }

    public ChartsViewModel(AvaPlot avaPlot, Device[] devices)
    {
        this.avaPlot = avaPlot;
        this.devices = devices;
        this.PropertyChanged += ChartsViewModel_PropertyChanged;

        ShowLegend = oldShowLegend;
        if (ShowLegend)
        {
            avaPlot.Plot.ShowLegend();
        }
        else
        {
            avaPlot.Plot.HideLegend();
        }
    }

    private void ChartsViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
       // Changing the window reloads every line from stored history.
       if (e.PropertyName == nameof(this.SelectedLiveTime))
        {
            InitLiveLines();
        }
    }

    private void InitLiveLines()
    {
        // The plot and the dictionary are cleared together so each key points to a plottable that
        // is still on the plot.
        avaPlot.Plot.Clear();
        lines.Clear();

        DatesRange = DateTime.Now.Date.ToString("dd.MM.yyyy");

        var stopwatch = new Stopwatch();
        stopwatch.Start();
        // Пример инициализации линий для каждого устройства
        foreach (var device in devices)
        {
            foreach (var p in device.Parameters)
            {
                // Sorted because the break detection below compares consecutive timestamps.
                var values = App.dbHistoryManager
                    .GetMeasurements(p.ParamId, DateTime.Now.AddMinutes(-1 * getMinutesLiveTime()), DateTime.Now)
                    .OrderBy(x => x.Timestamp).ToList();

                var scatter = avaPlot.Plot.Add.DataLogger();

                lines[p] = scatter;
                scatter.LegendText = p.device.Config.DeviceType + "(" + p.device.Name + "): " + p.Info.Tag;

                // Null for the first point, so a line never starts with a break.
                double? lastId = null;

                // Добавляем точки в график
                foreach (var measurement in values)
                {
                    var currentId = measurement.Timestamp.ToOADate();

                    // Если модуль между предыдущим временем измерения (если он был)
                    // и текущим временем больше порогового значения, то нужно добавлять на графике разрыв
                    if (lastId != null && (currentId - (double) lastId) * 24 * 60 * 60 > thresholdSeconds)
                    {
                        scatter.Add(Double.NaN, Double.NaN);
                    }


                    scatter.Add(currentId, measurement.Value);

                    lastId = currentId;
                }

                var wpfColor = p.Info.ParamViewModel.Color.ToUInt32();
                scatter.LineColor = Color.FromARGB(wpfColor);
                scatter.LineWidth = 3;
                // Axis limits are set explicitly below, so the logger must not adjust them on its
                // own.
                scatter.ManageAxisLimits = false;
                // Добваляем разрыв, чтобы новые значения не соединялись линиями
                // со старыми при обработке в процессе функционирования приложения
                scatter.Add(Double.NaN, Double.NaN);
            }
        }

        stopwatch.Stop();

        var xMin = DateTime.Now.AddMinutes(-1 * getMinutesLiveTime()).ToOADate();
        var xMax = DateTime.Now.ToOADate();
        avaPlot.Plot.Axes.SetLimitsX(xMin, xMax);
        AutoScaleY();
        avaPlot.Refresh();
    }

    public void InitHistoricalLines(DateTime startDateTime, DateTime endDateTime)
    {
        DatesRange = startDateTime.Date.ToString("dd.MM.yyyy") + " - " + endDateTime.Date.ToString("dd.MM.yyyy");

        // Stops the live handler from appending to the lines built here.
        IsLive = false;


        // Пример инициализации линий для каждого устройства
        var devices = App.deviceManager.GetDevices().Data;
        // The plot and the dictionary are cleared together, as in InitLiveLines.
        avaPlot.Plot.Clear();
        lines.Clear();

        foreach (var device in devices)
        {
            foreach (var p in device.Parameters)
            {
                // Sorted because the break detection below compares consecutive timestamps and the
                // logger takes points in ascending time only.
                var values =
                    App.dbHistoryManager.GetMeasurements(p.ParamId, startDateTime, endDateTime).OrderBy(x => x.Timestamp);

                var scatter = avaPlot.Plot.Add.DataLogger();
                lines[p] = scatter;
                scatter.LegendText = p.device.Config.DeviceType + "(" + p.device.Name + "): " + p.Info.Tag;

                double? lastId = null;
                // History uses a 60 s threshold, about 0.000694 days, which is wider than the live
                // 30 s.
                double threshold = 60;
                // Добавляем точки в график
                foreach (var measurement in values)
                {
                    var currentId = measurement.Timestamp.ToOADate();

                    // Если модуль между предыдущим временем измерения (если он был)
                    // и текущим временем больше 60 секунд, то нужно добавлять на графике разрыв
                    if (lastId != null && (currentId - (double) lastId) * 24 * 60 * 60 > threshold)
                    {
                        scatter.Add(Double.NaN, Double.NaN);
                    }


                    scatter.Add(currentId, measurement.Value);
                    lastId = currentId;
                }

                var wpfColor = p.Info.ParamViewModel.Color.ToUInt32();
                scatter.LineColor = Color.FromARGB(wpfColor);
                scatter.LineWidth = 3;
                scatter.ManageAxisLimits = false;
            }
        }

        // The X range is the requested period exactly, however sparse the data is.
        var xMin = startDateTime.ToOADate();
        var xMax = endDateTime.ToOADate();
        avaPlot.Plot.Axes.SetLimitsX(xMin, xMax);
        AutoScaleY();
        avaPlot.Refresh();
    }
}
