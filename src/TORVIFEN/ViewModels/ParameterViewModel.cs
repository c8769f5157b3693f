/*
 * Bindable data for one channel: number, parameter name, unit, multiplier, line color and its
 * device parameter.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using TORVIFEN.Core.Templates;

namespace TORVIFEN.ViewModels
{
    public partial class ParameterViewModel : ObservableObject
    {
        public DeviceParameter parameter { get; set; }
        [ObservableProperty] private int channelNumber;
        [ObservableProperty] private string name;
        [ObservableProperty] private string mesaureValue;
        [ObservableProperty] private double mul;
        [ObservableProperty] private Color color;
        public ParameterViewModel()
        {
            // The multiplier defaults to 1.0, the same value a new channel gets in the selection
            // dialog.
            Mul = 1.0;
        }
    }
}
