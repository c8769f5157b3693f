/*
 * View model for a form that registers a new Modbus serial device from chosen port settings and a
 * list of channel parameters. The constructor fills the option lists, sets default values and
 * subscribes handlers. It must also find at least one entry in App.trmTemplates, because the
 * device type defaults to the first template name. Changes to either validator and to Parameters
 * feed CheckCanSave, which drives CanSave. Save rejects a duplicate address on the same port or a
 * full port, then builds an AddDeviceForm for App.deviceManager.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Registrator.Core.Models;
using Registrator.Core.Models.Managment;
using TORVIFEN.Core.Models;
using TORVIFEN.Core.Models.Template;
using TORVIFEN.Core.Templates;
using TORVIFEN.Validation;
using TORVIFEN.Windows;
using System.IO.Ports;
using TORVIFEN.Utils;
using System.Windows.Input;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
namespace TORVIFEN.ViewModels
{
    public partial class AddDeviceViewModel : ObservableObject
    {
        /// <summary>
        /// Null when no serial ports exist, which keeps CanSave false.
        /// </summary>
        [ObservableProperty] 
        private string selectedPort;

        [ObservableProperty]
        private bool canSave;

        /// <summary>
        /// Holds the Modbus slave address; the constructor limits it to 1..247 and starts it at 1.
        /// </summary>
        public Validator<int> ModbusAddressValidator { get; }
        /// <summary>
        /// Holds the read timeout; the constructor limits it to 1000..10000 and starts it at 1000.
        /// </summary>
        public Validator<int> TimeoutValidator { get; }

        [ObservableProperty]
        private string selectedBaudRate;

        [ObservableProperty]
        private string selectedCommProtocol;
        [ObservableProperty]
        private string selectedCommParams;
        [ObservableProperty]
        private string deviceName;
        [ObservableProperty]
        private string selectedDeviceType;
        [ObservableProperty]
        private bool saveToDatabase;

        /// <summary>
        /// Invoked only after a successful Save; it may be null.
        /// </summary>
        protected readonly Action _closeAction;
        /// <summary>
        /// Owner for the dialogs; when null, Save returns on a conflict without showing its alert.
        /// </summary>
        protected readonly Avalonia.Controls.Window _parentWindow;

        [ObservableProperty]
        private bool canAddParameter;
        /// <summary>
        /// Always the opposite of ShowOn; ToogleCommand flips both together.
        /// </summary>
        [ObservableProperty]
        private bool showOff;

        /// <summary>
        /// Passed to the form as Reg when saving.
        /// </summary>
        [ObservableProperty]
        private bool showOn;
        [ObservableProperty]
        private string title;
        public Avalonia.Controls.Window GetParentWindow { get; set; }
        public ObservableCollection<string> Ports { get; }
        public ObservableCollection<string> BaudRates { get; }
        public ObservableCollection<string> CommProtocols { get; }
        public ObservableCollection<string> CommParams { get; }
        public ObservableCollection<string> DeviceTypes { get; }
        public ObservableCollection<ParameterViewModel> Parameters { get; } = new();

        /// <summary>
        /// The setter is protected so a derived view model can assign its own save command.
        /// </summary>
        public ICommand SaveCommand { get;protected set; }
        public ICommand ToogleCommand { get;  }
        public ICommand DeleteParameterCommand { get; }
        public ICommand EditParameterCommand { get; }

        /// <summary>
        /// Both arguments are optional; the edit and delete dialogs fall back to
        /// UIHelper.GetMainWindow() when no parent window is given.
        /// </summary>
        public AddDeviceViewModel(Action closeAction = null, Avalonia.Controls.Window parentWindow = null)
        {
            _closeAction = closeAction;
            _parentWindow = parentWindow;
            ShowOff = true;
            Title = $"Добавление прибора";


            ModbusAddressValidator = new Validator<int>();
            ModbusAddressValidator.AddRule(new RangeValidationRule(1, 247));

            TimeoutValidator = new Validator<int>();
            TimeoutValidator.AddRule(new RangeValidationRule(1000, 10000));


            // The port list is read once here, so ports attached later do not appear.
            Ports = new ObservableCollection<string>(System.IO.Ports.SerialPort.GetPortNames());
            BaudRates = new ObservableCollection<string> { "9600", "19200", "38400", "57600", "115200" };
            CommParams = new ObservableCollection<string> { "8N1", "8N2", "8O1", "8O2", "8E1", "8E2" };
            CommProtocols = new ObservableCollection<string> { "RTU", "ASCII" };
            // Each template contributes its DeviceName; DeviceTypes[0] below throws if there are
            // no templates.
            DeviceTypes = new ObservableCollection<string>(App.trmTemplates.Select(x => x.DeviceName));

            // Adds a sample parameter only in the designer, so the preview list is not empty.
            if (Avalonia.Controls.Design.IsDesignMode)
            {
                Parameters.Add(new ParameterViewModel()
                {
                    ChannelNumber = 1,
                    Name = "SP1",
                    MesaureValue = "C",
                    Color = Color.Parse("#FFFFFF"),
                    Mul = 0.01
                });
            }
            // Writes the field directly, so no change notification is raised for this first value.
            canAddParameter = Parameters.Count < 2;

            SaveCommand = new RelayCommand(Save);

            SelectedPort = Ports.Count > 0 ? Ports[0] : null;
            SelectedBaudRate = BaudRates[0];
            SelectedCommProtocol = CommProtocols[0];
            ModbusAddressValidator.Value = 1;
            SelectedCommParams = CommParams[0];
            TimeoutValidator.Value = 1000;
            DeviceName = "";
            SelectedDeviceType = DeviceTypes[0];
            SaveToDatabase = true;

            // Subscribed after the defaults are set, so the default values do not trigger the
            // template lookup.
            Parameters.CollectionChanged += Parameters_CollectionChanged;


            // Final start state is ShowOn true and ShowOff false, which overrides the ShowOff
            // value set earlier.
            ShowOn = true;
            ShowOff = false;

            ToogleCommand = new RelayCommand(() =>
            {
                ShowOff = !ShowOff;
                ShowOn = !ShowOff;
            });

            EditParameterCommand = new RelayCommand<ParameterViewModel>((x) => EditParameter(x));
            DeleteParameterCommand = new RelayCommand<ParameterViewModel>((x) => 
            {
                DeleteDevice(x);
            });

            // Both validators share one handler, so any property change on either one re-runs
            // CheckCanSave.
            ModbusAddressValidator.PropertyChanged += ModbusAddressValidator_PropertyChanged;
            TimeoutValidator.PropertyChanged += ModbusAddressValidator_PropertyChanged;

            // A second handler on the same event; the first one updates CanAddParameter and this
            // one updates CanSave.
            Parameters.CollectionChanged += Parameters_CollectionChanged1;

            // Sets the first CanSave value; with no parameters it is false.
            CheckCanSave();
        }
        private void Parameters_CollectionChanged1(object? sender, NotifyCollectionChangedEventArgs e) => CheckCanSave();

        /// <summary>
        /// Обработчик изменения валидации
        /// </summary>
        private void ModbusAddressValidator_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            CheckCanSave();
        }

        /// <summary>
        /// Adds an underscore to the string and parses it as a SerialSetup member name, so "8E2"
        /// becomes _8E2. Enum.Parse throws ArgumentException for a string with no matching member.
        /// </summary>
        protected Registrator.Core.Models.SerialSetup ConvertToSerialSetup(string selectedParam)
        {
            // Преобразуем строку (например, "8N1") в перечисление
            return (SerialSetup)Enum.Parse(typeof(SerialSetup), "_" + selectedParam); // "_8N1"
        }

        /// <summary>
        ///  Определяет, можно ли добавить прибор
        /// </summary>
        protected void CheckCanSave()
        {
            var isValidPort = !string.IsNullOrEmpty(SelectedPort);
            // All four conditions must hold. For example, address 1, timeout 1000, one parameter
            // and port COM1 give true, while an empty Parameters list gives false.
            CanSave = ModbusAddressValidator.IsValid && TimeoutValidator.IsValid && Parameters.Count > 0 && isValidPort;
        }

        private async void EditParameter(ParameterViewModel parameter)
        {
            // Opens the picker for the template of the current device type with the shared
            // Parameters list, channel 0 and the parameter to edit.
            var selectParam = new SelectParameterWindow(App.trmTemplates.First(x => x.DeviceName == SelectedDeviceType), Parameters, channelNumber: 0, param: parameter);
            await WindowHelper.ShowDialogWithBlur(_parentWindow ?? UIHelper.GetMainWindow(), selectParam);
        }

        private async void DeleteDevice(ParameterViewModel parameter)
        {
            var dialog = new AlertDialog("Удаление параметра", $"Вы уверены что хотите удалить параметр прибора?", "Нет", "Да");
            await WindowHelper.ShowDialogWithBlur(_parentWindow ?? UIHelper.GetMainWindow(), dialog);
            // The parameter is removed only when the dialog's Result is true; the removal then
            // fires both collection handlers.
            if (dialog.Result)
            {
                Parameters.Remove(parameter);
            }
        }

        /// <summary>
        ///  Определяет, можно ли добавить параметр
        /// </summary>
        private void Parameters_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // First throws InvalidOperationException if SelectedDeviceType matches no template
            // name.
            TrmDevice deviceTemp = App.trmTemplates.Where(x => x.DeviceName == SelectedDeviceType).First();
            // With a two-channel template, adding is allowed at 0 or 1 parameters and blocked at
            // 2.
            CanAddParameter = Parameters.Count < deviceTemp.ChannelsCount;
        }

        private void Save()
        {
            // Loads all registered devices so the port and address checks cover every one of them.
            IEnumerable<Device> devices = App.deviceManager.GetDevices().Data;
            string selectedPort = SelectedPort;
            int v = ModbusAddressValidator.Value;

            foreach (var device in devices)
            {
                // An address may be reused on a different port; only the same address on the same
                // port stops the save.
                if (device.Config.Address == v && device.Config.InterfacePort.PortName == selectedPort)
                {
                    var dialog = AlertDialog.GetAlert("Внимание!", $"Устройство с Modbus адресом \"{v}\" уже подключено к порту \"{selectedPort}\"");
                    if (_parentWindow != null) { WindowHelper.ShowDialogWithBlur(_parentWindow, dialog);}
                    
                    return;
                }
            }
            var devicesWithPort = devices.Where(x => x.Config.InterfacePort.PortName == SelectedPort).ToList();
            // The limit counts the new device: 31 existing devices pass, giving 32 in total, while
            // 32 existing devices are refused.
            if (devicesWithPort.Count+1 > 32)
            {
                var dialog = AlertDialog.GetAlert("Внимание!", $"К порту \"{selectedPort}\" уже подключено максимальное количество (32) устройств");
                if (_parentWindow != null) { WindowHelper.ShowDialogWithBlur(_parentWindow, dialog); }
                return;
            }


            // Returns before anything is built when Parameters is empty.
            if (Parameters.Count == 0) return;

            // Reads the backing field; any value other than "ASCII" maps to ModbusRTU.
            var proto = selectedCommProtocol == "ASCII" ? Protocol.ModbusASCII : Protocol.ModbusRTU;

            // Each parameter gets a new GUID string as its id and keeps a link to its view model.
            // The tag, multiplier and the register address and format come from the chosen
            // template parameter.
            var paramList = Parameters.Select(
                x =>
                    new ParameterInfo(System.Guid.NewGuid().ToString())
                    {
                        Address = x.parameter.Address,
                        ParamViewModel = x,
                        Tag = x.Name,
                        DeviceDataFormat = x.parameter.Format,
                        Multiplier = x.Mul
                    })
                .ToList();


            // The baud rate text is converted with uint.Parse, and the validated integers are cast
            // to uint.
            var form = new AddDeviceForm
            {
                Name = DeviceName,
                Protocol = proto,
                InterfacePort = new InterfacePort(SelectedPort),
                SerialSpeed = uint.Parse(SelectedBaudRate),
                SerialSetup = ConvertToSerialSetup(SelectedCommParams),
                Address = (uint)ModbusAddressValidator.Value,
                Parameters = paramList,
                DeviceType = SelectedDeviceType,
                ReadTimeout = (uint)TimeoutValidator.Value,
                Reg = ShowOn
            };

            App.deviceManager.AddDevice(form);
            // The close callback runs only after AddDevice returns; on every early return the form
            // stays open.
            _closeAction?.Invoke();
        }
    }
}
