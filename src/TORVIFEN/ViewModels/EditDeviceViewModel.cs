/*
 * Turns the add-device form into an editor for one existing device. The constructor loads the
 * device's name, serial settings, Modbus address, timeout, type, registration flag and parameter
 * view models into the inherited form fields, then swaps SaveCommand for SaveEdit. SaveEdit checks
 * for an address clash on the chosen port and rebuilds the parameter list while keeping known
 * parameter ids. It hands the result to the device manager's UpdateDevice and then closes the
 * window.
 */
using System;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Registrator.Core.Models;
using Registrator.Core.Models.Managment;
using System.Collections.Generic;
using System.Linq;
using TORVIFEN.Core.Models;
using TORVIFEN.Core.Models.Template;
using TORVIFEN.Utils;

namespace TORVIFEN.ViewModels
{
    public class EditDeviceViewModel : AddDeviceViewModel
    {
        private Device existingDevice;
        /// <summary>
        /// Although existingDevice defaults to null, it is read at once, so a device must be
        /// passed.
        /// </summary>
        public EditDeviceViewModel(Action closeAction = null, Device existingDevice = null, Window parentWindow = null) : base(closeAction, parentWindow)
        {
            this.existingDevice = existingDevice;
            Title = "Изменение прибора";

            DeviceName = existingDevice.Name;

            // Any protocol other than ModbusASCII shows as RTU; SaveEdit maps the text back the
            // same way.
            SelectedCommProtocol = existingDevice.Config.Protocol == Registrator.Core.Models.Protocol.ModbusASCII ? "ASCII" : "RTU";

            SelectedPort = existingDevice.Config.InterfacePort.PortName;

            SelectedBaudRate = existingDevice.Config.SerialSpeed.ToString();

            // The first character of the setup's name is dropped for display; ConvertToSerialSetup
            // turns the selection back on save.
            SelectedCommParams = existingDevice.Config.SerialSetup.ToString().Substring(1);

            ModbusAddressValidator.Value = (int)existingDevice.Config.Address;

            TimeoutValidator.Value = (int)existingDevice.Config.ReadTimeout;

            SelectedDeviceType = existingDevice.Config.DeviceType;

            ShowOn = existingDevice.Reg;
            ShowOff = !existingDevice.Reg;

            // Entries already in the list are removed so it holds exactly the device's own
            // parameter view models.
            Parameters.Clear();
            foreach (DeviceParameter parameter in existingDevice.Parameters)
            {
                Parameters.Add(parameter.Info.ParamViewModel);
            }

            SaveCommand = new RelayCommand(SaveEdit);

            // Runs after all fields are set so the save state reflects the loaded values.
            CheckCanSave();
        }

        void SaveEdit()
        {
            IEnumerable<Device> existingDevices = App.deviceManager.GetDevices().Data;
            string portName = SelectedPort;
            int existingDeviceAddress = ModbusAddressValidator.Value;
            // The clash check runs only when the address or the port changed, so the device never
            // clashes with its own stored address.
            if (existingDevice.Config.Address != existingDeviceAddress || existingDevice.Config.InterfacePort.PortName != portName)
            {
                foreach (Device device in existingDevices)
                {
                    // A clash needs both the address and the port to match. Moving from address 5
                    // to 7 on COM3 is refused if another device already has address 7 on COM3.
                    if (device.Config.Address == existingDeviceAddress && device.Config.InterfacePort.PortName == portName)
                    {
                        var alert = AlertDialog.GetAlert("Внимание!", $"Устройство с Modbus адресом \"{existingDeviceAddress}\" уже подключено к порту \"{portName}\"");
                        // Without a parent window no alert is shown, but the save is still
                        // abandoned.
                        if (_parentWindow != null)
                            WindowHelper.ShowDialogWithBlur(_parentWindow, alert);
                        return;
                    }
                }
            }

            // An empty parameter list aborts silently; nothing is saved and the window stays open.
            if (Parameters.Count == 0)
                return;

            var protocol = SelectedCommProtocol == "ASCII" ? Protocol.ModbusASCII : Protocol.ModbusRTU;

            var newParams = Parameters.Select(x =>
            {
                // Parameters are matched by tag name, so a renamed parameter gets a fresh GUID id
                // while unchanged names keep the stored id. If two stored parameters share a tag,
                // the first one's id is used.
                var existingParam = existingDevice.Parameters.FirstOrDefault(p => p.Info.Tag == x.Name);
                string paramId = "";
                if (existingParam != null)
                    paramId = existingParam.ParamId;
                else
                    paramId = Guid.NewGuid().ToString();

                return new ParameterInfo(paramId)
                {
                    Address = x.parameter.Address,
                    ParamViewModel = x,
                    Tag = x.Name,
                    DeviceDataFormat = x.parameter.Format,
                    Multiplier = x.Mul
                };
            }).ToList();

            // uint.Parse throws if the selected baud rate text is not a non-negative number.
            var editDeviceInfo = new AddDeviceForm()
            {
                Name = DeviceName,
                Protocol = protocol,
                InterfacePort = new Registrator.Core.Models.InterfacePort(SelectedPort),
                SerialSpeed = uint.Parse(SelectedBaudRate),
                SerialSetup = ConvertToSerialSetup(SelectedCommParams),
                Address = (uint)ModbusAddressValidator.Value,
                Parameters = newParams,
                DeviceType = SelectedDeviceType,
                ReadTimeout = (uint)TimeoutValidator.Value,
                Reg = ShowOn
            };

            // The window closes only after UpdateDevice returns.
            App.deviceManager.UpdateDevice(existingDevice, editDeviceInfo);

            _closeAction?.Invoke();
        }
    }
}
