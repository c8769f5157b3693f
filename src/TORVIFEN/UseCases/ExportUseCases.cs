using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using TORVIFEN.Core.History;
using Jalmenex.Base;

namespace TORVIFEN.UseCases
{
    public static class ExportUseCases
    {
        /// <summary>
        /// Asks for a target file and writes history for every device between start and end.
        /// Cancelling the dialog writes nothing.
        /// </summary>
        public static async Task ExportExcel(DateTime start, DateTime end)
        {
            try
            {
                var saveFileDialog = new SaveFileDialog
                {
                    Title = "Сохранить данные в Excel",
                    Filters = new List<FileDialogFilter>
            {
                new FileDialogFilter { Name = "Excel Files", Extensions = new List<string> { "xlsx" } },
                new FileDialogFilter { Name = "All Files", Extensions = new List<string> { "*" } }
            },
                    DefaultExtension = "xlsx"
                };

                // Показываем диалоговое окно
                var result = await saveFileDialog.ShowAsync((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
                // ShowAsync gives null or empty when the user cancels.
                if (!string.IsNullOrEmpty(result))
                {
                    // The exporter gets a delegate and pulls each device's measurements itself
                    // instead of receiving them up front.
                    Exporter.ExportToExcel(App.deviceManager.GetDevices().Data.ToList(), GetMeasurements, start, end, result);
                }
            } catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Has the callback shape the exporter expects and reads from the history database.
        /// </summary>
        public static IEnumerable<Measurement> GetMeasurements(string deviceId, DateTime start, DateTime end)
        {
            return App.dbHistoryManager.GetMeasurements(deviceId, start, end);
        }
    }
}
