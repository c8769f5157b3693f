using System;
using Avalonia;

namespace TORVIFEN;

internal class Program
{
    // Avalonia не должна быть инициализирована до вызова AppMain
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace();
}
