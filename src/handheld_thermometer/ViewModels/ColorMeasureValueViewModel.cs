/*
 * Holds bindable state for one measured value: its multiplier, the chosen colour model and an
 * enable flag, each exposed as a generated property that raises change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using handheld_thermometer.Models;

namespace handheld_thermometer.ViewModels
{
    public partial class ColorMeasureValueViewModel : ObservableObject
    {
        [ObservableProperty] private string? _measaureValue;
        [ObservableProperty] private string? _mul;
        [ObservableProperty] private MeasureColorModel _selectedColor;
        [ObservableProperty] private bool _enableMeasureValue;
    }
}
