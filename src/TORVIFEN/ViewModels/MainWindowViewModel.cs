/*
 * Holds the view shown in the main window, its screen kind and title, and the system drive's
 * free-space percentage, read once at startup. SwitchView is the one place that maps an index to
 * all three. Construction opens the home view and publishes the instance through the static
 * Instance so that other code can switch views.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using TORVIFEN.Converters;
using TORVIFEN.Core.Models;
using TORVIFEN.Utils;
using TORVIFEN.Views;

namespace TORVIFEN.ViewModels
{
    public partial class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Refers to the most recently constructed instance.
        /// </summary>
        public static MainWindowViewModel Instance { get; private set; }

        [ObservableProperty] private AppScreen currentScreen;

        [ObservableProperty] private string title;
        [ObservableProperty] private int diskFreeSpacePercent;

        private UserControl _currentView;
        public UserControl CurrentView
        {
            get => _currentView;
            set
            {
                _currentView = value;
                // Raises a notification on every assignment, even when the same view is set again.
                OnPropertyChanged();
            }
        }

        public ICommand OpenLogSettingsCommand { get; }

        public MainWindowViewModel()
        {

            Instance = this;
            SwitchView(0);
            DiskFreeSpacePercent = DiskSpaceHelper.GetFreePercent();
            OpenLogSettingsCommand = new RelayCommand(() =>
            {
                WindowHelper.ShowDialogWithBlur(UIHelper.GetMainWindow(), new LogSettingsWindow());
            });
        }
        public void SwitchToCharts(IEnumerable<Device> selectedDevices)
        {
            SwitchView(1, selectedDevices);
        }


        /// <summary>
        /// Indices 0, 1 and 2 select the status, charts and devices views, and only the charts view
        /// receives devices. Any other index throws in the first switch, before CurrentView,
        /// CurrentScreen or Title changes.
        /// </summary>
        public void SwitchView(int viewIndex, IEnumerable<Device> devices = null)
        {
            CurrentView = viewIndex switch
            {
                0 => new DevicesStatusView(),
                1 => new ChartsView(devices),
                2 => new DevicesView(),
                _ => throw new ArgumentOutOfRangeException(nameof(viewIndex))
            };

            CurrentScreen = viewIndex switch
            {
                0 => AppScreen.Home,
                1 => AppScreen.Chart,
                2 => AppScreen.Devices,
                _ => throw new ArgumentOutOfRangeException(nameof(viewIndex))
            };

            Title = viewIndex switch
            {
                0 => "Показания приборов",
                1 => "Тренды приборов",
                2 => "Приборы",
                _ => "Неизвестный экран"
            };
        }
    }
}
