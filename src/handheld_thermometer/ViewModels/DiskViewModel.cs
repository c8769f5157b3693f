/*
 * Holds bindable disk details: total and free size in gigabytes, both null until set, and a log
 * path, each raising change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using handheld_thermometer;
using handheld_thermometer.Models;

namespace handheld_thermometer.ViewModels
{
    public partial class DiskViewModel : ObservableObject
    {
        [ObservableProperty]
        private double? _fullSizeGb;
        [ObservableProperty]
        private double? _freeSizeGb;
        [ObservableProperty]
        private string? _logPath;
    }
}
