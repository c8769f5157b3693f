/*
 * Holds bindable state for a measured value and its live flag, with the multiplier starting at
 * "0.1" and the colour at "#F4144A".
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace handheld_thermometer.ViewModels;

public partial class MeasureValueViewModel : ObservableObject
{
    [ObservableProperty] private string? _mesaureValue;
    [ObservableProperty] private string? _mul = "0.1";
    [ObservableProperty] private string? _color = "#F4144A";
    [ObservableProperty] private bool _isLive;
}
