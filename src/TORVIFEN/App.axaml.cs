/*
 * Starts the Avalonia app and wires up its process-wide services. The static managers are created
 * with the type. The device templates, the storage path and the history store are set up in
 * OnFrameworkInitializationCompleted, which also opens the main window on desktop. Only after that
 * is a handler subscribed to communication updates. Each update turns the non-error parameters of
 * registered devices into timestamped measurements that are written to history.
 */
using System;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using Registrator.Core.Managment;
using TORVIFEN.Core.Managment;
using TORVIFEN.ViewModels;
using TORVIFEN.Core.Communication;
using TORVIFEN.Core.Models;
using TORVIFEN.Core.Project;
using TORVIFEN.Core.Templates;
using TORVIFEN.Utils;
using TORVIFEN.Core.History;
using System.Collections.ObjectModel;

namespace TORVIFEN;

public partial class App : Application
{
    public static IDeviceManager deviceManager = new DeviceManager();
    public static ICommunicationManager communicationManager = new CommunicationManager();
    public static IProjectManager ProjectManager = new ProjectManager();
    /// <summary>
    /// Null until OnFrameworkInitializationCompleted fills it. Its five entries keep the order of
    /// the resource loads there.
    /// </summary>
    public static TrmDevice[] trmTemplates;
    public static ILogManager logManager = new LogManager();
    /// <summary>
    /// Assigned once during startup, before the update handler that uses it is subscribed.
    /// </summary>
    public static IHistoryManager dbHistoryManager { get; private set; }
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        string json_trm0 = ResLoader.LoadDevicesFromResources("Templates.2trm0.json");
        string json_trm1 = ResLoader.LoadDevicesFromResources("Templates.2trm1.json");
        string json_trm2 = ResLoader.LoadDevicesFromResources("Templates.trm1.json");
        string json_trm10 = ResLoader.LoadDevicesFromResources("Templates.trm10.json");
        string json_trm12 = ResLoader.LoadDevicesFromResources("Templates.trm12.json");
        // All five JSON strings are parsed here at every start, so the templates are ready before
        // any view model is created.
        trmTemplates = new TrmDevice[] { TrmDevice.ParseFromJson(json_trm0), TrmDevice.ParseFromJson(json_trm1), TrmDevice.ParseFromJson(json_trm2), TrmDevice.ParseFromJson(json_trm10), TrmDevice.ParseFromJson(json_trm12) };

        string databasePath = InitializeDatabase("TORVIFEN", "storage.db");

        // The log manager is given the same path as the history database.
        logManager.SetLogFilePath(databasePath);

        dbHistoryManager = new LiteDbHistoryManager(databasePath);

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime mainWin)
        {
            // Data-annotation validation of bindings is off unless the app builder asks for it,
            // so validation errors are not reported twice next to the toolkit's own validation.
            mainWin.MainWindow = new Views.MainWindow
            {
                DataContext = new MainWindowViewModel(),
            };
        }
        base.OnFrameworkInitializationCompleted();
        // Subscribing last means that updates raised before this point are not recorded.
        communicationManager.OnUpdated += CommunicationManager_OnUpdated;
    }
    private void CommunicationManager_OnUpdated(object? sender, ReadOnlyCollection<ICommunicationDevice> e)
    {
        var devList = e.Select(x => x as Device).ToList();
        // Read once per update, so every measurement from one update shares the same timestamp.
        var date = DateTime.Now;
        // Only devices with Reg set contribute, and parameters flagged IsError are skipped. The
        // query is lazy and runs only when enumerated.
        var measureList = devList.Where(ddev => ddev.Reg).SelectMany(dev => dev.Parameters.Where(p => !p.IsError).Select(
                p => new Measurement()
                {
                    ParamId = p.ParamId,
                    Timestamp = date,
                    Value = p.GetDoubleValue()
                }
        ));

        dbHistoryManager.RecordMeasurements(measureList);
    }

    /// <summary>
    /// Only the folder is created, never the database file, e.g.
    /// LocalApplicationData\TORVIFEN\storage.db.
    /// </summary>
    public static string InitializeDatabase(string programName, string databaseName)
    {
        // Получаем путь к папке LocalApplicationData
        string userDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), programName);

        // Проверяем, существует ли папка для сохранения файлов программы
        if (!Directory.Exists(userDataPath))
        {
            // Если папка не существует, создаем её
            Directory.CreateDirectory(userDataPath);
        }

        // Формируем полный путь к файлу базы данных
        string databasePath = Path.Combine(userDataPath, databaseName);

        return databasePath;
    }

}
