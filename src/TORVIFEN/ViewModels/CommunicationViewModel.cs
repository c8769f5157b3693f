/*
 * Exposes start and stop commands for polling through PollingUseCases and mirrors the outcome in
 * IsPolling, which becomes true only when StartPolling returns no error and false after any stop.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Jalmenex.Base;
using TORVIFEN.UseCases;

namespace TORVIFEN.ViewModels;

public partial class CommunicationViewModel : ObservableObject
{
    [ObservableProperty] private bool isPolling;

    public ICommand StartCommand { get; }
    public ICommand StopCommand { get; }

    public CommunicationViewModel()
    {
        StartCommand = new RelayCommand(StartUpdate);
        StopCommand = new RelayCommand(StopUpdate);
    }

    private async void StartUpdate()
    {
        var startResult = PollingUseCases.StartPolling();

        IsPolling = !startResult.IsError;
    }

    private async void StopUpdate()
    {
        PollingUseCases.StopPolling();
        IsPolling = false;
    }
}
