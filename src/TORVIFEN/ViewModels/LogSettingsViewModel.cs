/*
 * Backs the log settings dialog. It loads the current log file path and log interval from the log
 * manager and shows total and free disk space for the path's drive. It exposes commands to open
 * the log folder, pick a new log file, save, close, or start an Excel export. Saving writes the
 * interval and, when polling is active, stops and restarts it. Export closes this dialog and opens
 * a date range window whose callback runs the export.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using TORVIFEN.Core.Managment;
using TORVIFEN.UseCases;
using TORVIFEN.Utils;
using TORVIFEN.Validation;

namespace TORVIFEN.ViewModels
{
    public partial class LogSettingsViewModel : ObservableObject
    {
        [ObservableProperty]
        string fullSizeGb;
        [ObservableProperty]
        string freeSizeGb;

        [ObservableProperty]
        private string logPath;

        [ObservableProperty]
        public bool canExport;
        /// <summary>
        /// Holds the log interval in seconds, accepted only between 1 and 3600.
        /// </summary>
        public Validator<int> PollTimeValidator { get; }


        private ILogManager logManager = App.logManager;
        public ICommand OpenLogPathCommand { get; }
        public ICommand ChangeLogPathCommand { get; }
        public ICommand CloseCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand ExportCommand { get; }

        public LogSettingsViewModel(Action closeAction)
        {
            PollTimeValidator = new Validator<int>();
            PollTimeValidator.AddRule(new RangeValidationRule(1, 3600));

            LogPath = logManager.GetLogFilePath();
            // The cast truncates, so an interval of 90.7 seconds shows as 90.
            PollTimeValidator.Value = (int)logManager.GetLogInterval().TotalSeconds;

            var sizeInfo = DiskSpaceHelper.GetDiskSpaceInfo(LogPath);
            // Sizes are rounded to one decimal, so 465.76 becomes 465.8, and are formatted with
            // the current culture.
            FreeSizeGb = Math.Round(sizeInfo.FreeSpaceGb, 1).ToString();
            FullSizeGb = Math.Round(sizeInfo.TotalSpaceGb, 1).ToString();

            OpenLogPathCommand = new RelayCommand(OpenLogPath);
            ChangeLogPathCommand = new RelayCommand(ChangeLogPath);
            SaveCommand = new RelayCommand(async () =>
            {
                logManager.SetLogInterval(TimeSpan.FromSeconds(PollTimeValidator.Value));

                // Polling is restarted only if it was running, and the restart waits for the stop
                // to finish.
                if (App.communicationManager.IsUpdating)
                {
                    await PollingUseCases.StopPolling();
                    PollingUseCases.StartPolling();
                }

                closeAction?.Invoke();
            });
            CloseCommand = new RelayCommand(() => closeAction?.Invoke());
            ExportCommand = new RelayCommand(() =>
            {
                var parentWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

                // This dialog is closed before the date range window opens; the range window is
                // owned by the main window.
                closeAction?.Invoke();

                var dialog = new DateRangeWindow((start, end) =>
                {
                    var startDateTime = start.Date;
                    // The end date is widened to its last second, so picking day D to day E
                    // exports from D at 00:00:00 to E at 23:59:59.
                    var endDateTime = end.Date.AddDays(1).AddSeconds(-1);


                    ExportUseCases.ExportExcel(startDateTime, endDateTime);
                });

                dialog.ShowDialog(parentWindow);
            });

            // Export is offered only when at least one device exists.
            CanExport = App.deviceManager.GetDevices().Data.Count() > 0;
        }

        /// <summary>
        /// As async void, this method applies the picker result when the picker completes, and its
        /// exceptions are not returned to the caller.
        /// </summary>
        public async void ChangeLogPath()
        {
            var options = new FilePickerSaveOptions
            {
                Title = "Выберите путь и имя файла для сохранения лога",
                FileTypeChoices = new[]
                {
                    new FilePickerFileType("CSV files")
                    {
                        Patterns = new[] { "*.csv" }
                    },
                    new FilePickerFileType("All files")
                    {
                        Patterns = new[] { "*" }
                    }
                },
                DefaultExtension = ".csv"
            };

            var parentWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            IStorageFile file = await parentWindow.StorageProvider.SaveFilePickerAsync(options);

            // A null file means the picker was cancelled, leaving the path and sizes unchanged.
            if (file != null)
            {
                LogPath = file.Path.LocalPath;
                var sizeInfo = DiskSpaceHelper.GetDiskSpaceInfo(LogPath);
                FreeSizeGb = Math.Round(sizeInfo.FreeSpaceGb, 1).ToString();
                FullSizeGb = Math.Round(sizeInfo.TotalSpaceGb, 1).ToString();
            }
        }

        public void OpenLogPath()
        {
            if (!string.IsNullOrEmpty(LogPath))
            {
                string directory = Path.GetDirectoryName(LogPath);

                if (directory != null && Directory.Exists(directory))
                {
                    // UseShellExecute lets the operating system open the directory in its file
                    // browser; starting a folder path directly as a process would fail.
                    var psi = new ProcessStartInfo
                    {
                        FileName = directory,
                        UseShellExecute = true,
                        Verb = "open"
                    };

                    Process.Start(psi);
                }
                else
                {
                    // Missing folders and unset paths are only reported on the console; nothing is
                    // shown in the dialog.
                    Console.WriteLine("Указанная папка не существует.");
                }
            }
            else
            {
                Console.WriteLine("Путь к лог файлу не установлен.");
            }
        }
    }
}
