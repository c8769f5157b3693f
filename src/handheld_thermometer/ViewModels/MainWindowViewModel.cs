/*
 * Holds the main window's bindable state: whether export is allowed, the screen object currently
 * shown, free disk space percentage and a channel number.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using handheld_thermometer.Models;
using handheld_thermometer.ViewModels;
using DocumentFormat.OpenXml.Vml;
using System.Timers;
using CommunityToolkit.Mvvm.Input;
using handheld_thermometer.Views;
using handheld_thermometer.Services;
using LiteDB;

namespace handheld_thermometer.ViewModels
{
public partial class MainWindowViewModel : ObservableObject
    {
        [ObservableProperty]
        private bool _canExport = false;
        [ObservableProperty]
        private object? _currentScreen;
        [ObservableProperty]
        private double? _diskFreeSpacePercent;
        /// <summary>
        /// Changing ChannelNumber also raises a change notification for DiskFreeSpacePercent, so
        /// its bindings re-read it even when its value stayed the same.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(DiskFreeSpacePercent))]
        private int? channelNumber;
    }
}
