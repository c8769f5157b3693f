/*
 * Connects the project file dialogs to ProjectManager. SaveProject picks a .json path with the
 * save picker and writes the current devices there. LoadProject picks one file and rebuilds the
 * devices from it, alerting when loading fails. ProjectManager catches its own exceptions, so the
 * catch blocks here mainly cover the file pickers, for example a null picker task when there is no
 * desktop lifetime.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;

namespace TORVIFEN.UseCases
{
    public static class ProjectUseCases
    {
        public static async Task SaveProject()
        {
            try
            {
                var saveFileOptions = new FilePickerSaveOptions
                {
                    Title = "Сохранить проект",
                    FileTypeChoices = new List<FilePickerFileType>
                {
                    new FilePickerFileType("TRM OPM Шаблоны") { Patterns = new List<string> { "*.json" } }
                },
                    DefaultExtension = "json"
                };

                // Показываем диалоговое окно
                var result = (await (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow.StorageProvider.SaveFilePickerAsync(saveFileOptions))?.Path.LocalPath;
                // A null result means the user cancelled.
                if (!string.IsNullOrEmpty(result))
                {
                    await App.ProjectManager.SaveProject(App.deviceManager, result);
                }
            } catch (Exception ex)
            {
                AlertDialog.ShowAlert("Экспорт шаблона", "Ошибка сохранения шаблона (неизвестная ошибка)");
            }
        }

        public static async Task LoadProject()
        {
            try
            {
                var openFileOptions = new FilePickerOpenOptions
                {
                    Title = "Открыть проект",
                    FileTypeFilter = new List<FilePickerFileType>
                {
                    new FilePickerFileType("TRM OPM Шаблоны") { Patterns = new List<string> { "*.json" } }
                },
                    AllowMultiple = false
                };

                var result = (await (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow.StorageProvider.OpenFilePickerAsync(openFileOptions))?.Select(f => f.Path.LocalPath).ToArray();
                // Both null and an empty selection skip loading.
                if (result != null && result.Length > 0)
                {
                    // AllowMultiple is false, so only the first path matters.
                    var path = result[0];
                    // False covers a nonexistent file, no devices list, an unknown device type and
                    // any error ProjectManager caught; the user sees one alert for all of them.
                    if (!await App.ProjectManager.LoadProject(App.deviceManager, path))
                    {
                        Console.WriteLine("Не удалось загрузить проект.");
                        AlertDialog.ShowAlert("Импорт шаблона", "Ошибка загрузки шаблона");
                    }
                }
            } catch (Exception ex)
            {
                // Separate message for failures outside ProjectManager, such as the picker itself
                // throwing.
                AlertDialog.ShowAlert("Импорт шаблона", "Не удалось загрузить проект (неизвестная ошибка)");
            }
        }
    }
}
