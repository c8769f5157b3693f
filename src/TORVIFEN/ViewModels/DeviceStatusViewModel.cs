/*
 * Presents one device as a status row. The constructor copies the device's id, name and the
 * display data of its first parameter, and of its last parameter when there is more than one, into
 * bindable properties. It then subscribes to the device's update event, and afterward only the two
 * value strings are refreshed. Tags, units and colours are read once.
 */
using System.Linq;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using TORVIFEN.Core.Models;
using Avalonia.Threading;
using System.Collections.ObjectModel;

namespace TORVIFEN.ViewModels
{
    public partial class DeviceStatusViewModel : ViewModelBase
    {
        [ObservableProperty]
        private string deviceId;

        [ObservableProperty]
        private string deviceName;

        [ObservableProperty]
        private string param_1;

        [ObservableProperty]
        private string param_2;

        [ObservableProperty]
        private string temperature1;

        [ObservableProperty]
        private string temperature2;

        [ObservableProperty]
        private string mValue1;

        [ObservableProperty]
        private string mValue2;

        [ObservableProperty]
        private IBrush color_1;

        [ObservableProperty]
        private IBrush color_2;

        [ObservableProperty]
        private string regStatus;

        [ObservableProperty]
        private bool enableSecondChannel;

        public Device Device { get; }

        public DeviceStatusViewModel(Device device)
        {
            Device = device;

            DeviceId = device.Id.ToString();
            DeviceName = device.Name;

            // First() throws if the device has no parameters, so a device must carry at least one.
            // With three or more parameters only the first and last are shown.
            Temperature1 = device.Parameters.First().GetStringValue();
            Param_1 = device.Parameters.First().Info.Tag;
            MValue1 = device.Parameters.First().Info.ParamViewModel.MesaureValue;
            Color_1 = Brush.Parse(device.Parameters.First().Info.ParamViewModel.Color.ToString());

            if (device.Parameters.Count > 1)
            {
                Temperature2 = device.Parameters.Last().GetStringValue();
                Param_2 = device.Parameters.Last().Info.Tag;
                MValue2 = device.Parameters.Last().Info.ParamViewModel.MesaureValue;
                Color_2 = Brush.Parse(device.Parameters.Last().Info.ParamViewModel.Color.ToString());
                // EnableSecondChannel stays false for a single-parameter device, so the second
                // channel's fields remain null.
                EnableSecondChannel = true;
            }

            device.ParametersUpdated += OnParametersUpdated;

            RegStatus = device.Reg ? "REG" : "";
        }

        private void OnParametersUpdated(object sender, ReadOnlyCollection<DeviceParameter> parameters)
        {
            // Invoke runs the update synchronously on the UI thread, so property change
            // notifications reach the bindings there. The event's parameters argument is ignored
            // and the values are reread from Device.
            Dispatcher.UIThread.Invoke(() =>
            {
                Temperature1 = Device.Parameters.First().GetStringValue();

                if (Device.Parameters.Count > 1)
                {
                    Temperature2 = Device.Parameters.Last().GetStringValue();
                }
            });
        }
    }
}
