/*
 * Exports stored measurements to an Excel file. ExportExcel asks for a save path with the main
 * window's save picker. If a path is chosen, it passes the current devices, the time range and
 * GetMeasurements, as a lookup callback into App.dbHistoryManager, to Exporter.ExportToExcel. Any
 * exception, from the picker or the export, ends in one generic alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using TORVIFEN.Core.History;
using Jalmenex.Base;

namespace TORVIFEN.UseCases
{
    public static class ExportUseCases
    {
        public static async Task ExportExcel(DateTime start, DateTime end)
        {
            try
            {
                var saveFileOptions = new FilePickerSaveOptions
                {
                    Title = "Сохранить данные в Excel",
                    FileTypeChoices = new List<FilePickerFileType>
            {
                new FilePickerFileType("Excel Files") { Patterns = new List<string> { "*.xlsx" } },
                new FilePickerFileType("All Files") { Patterns = new List<string> { "*" } }
            },
                    DefaultExtension = "xlsx"
                };

                // Показываем диалоговое окно
                var result = (await (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow.StorageProvider.SaveFilePickerAsync(saveFileOptions))?.Path.LocalPath;
                // The picker gives null when the user cancels.
                if (!string.IsNullOrEmpty(result))
                {
                    // Copies the device list as it stands when the picker closes.
                    Exporter.ExportToExcel(App.deviceManager.GetDevices().Data.ToList(), GetMeasurements, start, end, result);
                }
            } catch (Exception ex)
            {
                // Also reached when the app has no desktop lifetime, since awaiting the resulting
                // null picker task throws.
                AlertDialog.ShowAlert("Экспорт в Excel", "Ошибка экспорта данных (неизвестная ошибка)");
            }
        }

        public static IEnumerable<Measurement> GetMeasurements(string deviceId, DateTime start, DateTime end)
        {
            return App.dbHistoryManager.GetMeasurements(deviceId, start, end);
        }
    }
}
