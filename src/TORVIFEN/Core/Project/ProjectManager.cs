/*
 * Saves the device manager's devices to a project JSON file and rebuilds them from one.
 * LoadProject validates the whole file first, then removes all devices and adds each file device
 * back through an AddDeviceForm. Those parameters carry view settings and the template's format.
 * SaveProject goes the other way, copying config and per-parameter view settings into the JSON
 * models. Both methods catch every exception, write it to the console and return false.
 */
using Newtonsoft.Json;
using Registrator.Core.Managment;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TORVIFEN.Core.Managment.Protocol.ModbusRtu;
using TORVIFEN.Core.Models.Template;
using TORVIFEN.Core.Project.Models;
using TORVIFEN.Core.Templates;

namespace TORVIFEN.Core.Project
{
    public class ProjectManager : IProjectManager
    {
        /// <summary>
        /// Replaces the devices with those described in the file at path. A missing file, a
        /// missing devices list or a device type with no loaded template returns false before any
        /// device is removed. Other failures are caught and also return false.
        /// </summary>
        public async Task<bool> LoadProject(IDeviceManager deviceManager, string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return false;
                }

                var jsonString = await File.ReadAllTextAsync(path);
                // If the file holds the JSON literal null, model is null and the next check throws
                // into the catch, which also returns false.
                var model = JsonConvert.DeserializeObject<ProjectModel>(jsonString);
                if (model.Devices == null)
                {
                    return false;
                }

                // Device types match template names by exact, case-sensitive string comparison.
                if (model.Devices.Any(d => !App.trmTemplates.Any(x => x.DeviceName == d.DeviceType)))
                {
                    return false;
                }

                // Удаляем все существующие приборы перед загрузкой проекта
                deviceManager.RemoveAllDevices();

                // The check above guarantees First finds a template. A failure inside this loop,
                // such as an unparsable color, an unknown serial setup or a null protocol, returns
                // false after the old devices are gone and with the earlier file devices already
                // added. A tag that names no template parameter leaves the format null, which
                // later shows as "ERR".
                foreach (var device in model.Devices)
                {
                    // Ищем шаблон
                    var trmTemplate = App.trmTemplates.Where(x => x.DeviceName == device.DeviceType).First();

                    // The file stores addresses as numbers but they are held as hex strings here,
                    // e.g. 4097 becomes "1001". SaveProject parses them back. The template
                    // parameter, and with it the format, is the one named by the channel's tag.
                    var parameters = device.Parameters.Select(x => new ParameterInfo(x.Id)
                    {
                        Address = x.Address.ToString("X"),
                        ParamViewModel = new ViewModels.ParameterViewModel()
                        { 
                            ChannelNumber = x.ChannelNumber,
                            Color = Utils.ColorHelper.ParseHexString(x.HexColor),
                            MesaureValue = x.MesaureValue,
                            Mul = x.Mul,
                            Name = x.Tag,
                            parameter = trmTemplate.Parameters.FirstOrDefault(e => e.Name == x.Tag)},
                        Tag = x.Tag,
                        DeviceDataFormat = trmTemplate.Parameters.FirstOrDefault(e => e.Name == x.Tag)?.Format,
                        Multiplier = x.Mul,
                    }).ToList();

                    // Any protocol name containing "rtu", in any case, maps to Modbus RTU.
                    // Everything else becomes Modbus ASCII, since the program has no TCP settings.
                    var addForm = new Registrator.Core.Models.Managment.AddDeviceForm()
                    {
                        Name = device.Name,
                        Protocol = device.Protocol.ToLower().Contains("rtu") ? Registrator.Core.Models.Protocol.ModbusRTU : Registrator.Core.Models.Protocol.ModbusASCII,
                        InterfacePort = new Registrator.Core.Models.InterfacePort(device.PortName),
                        SerialSpeed = device.SerialSpeed,
                        SerialSetup = ConvertToSerialSetup(device.SerialSetup),
                        Address = device.Address,
                        Parameters = parameters,
                        DeviceType = device.DeviceType,
                        ReadTimeout = device.ReadTimeout,
                        Reg = device.Reg
                    };

                    deviceManager.AddDevice(addForm);
                }

                return true;
            } catch (Exception ex)
            {
                // Only the console gets the message; callers see just false.
                Console.WriteLine($"Ошибка при загрузке проекта: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Adds back the underscore that SaveProject strips, so a stored "X" parses as member _X.
        /// Enum.Parse here is case-sensitive and throws on an unknown or null name, which
        /// LoadProject turns into false.
        /// </summary>
        private Registrator.Core.Models.SerialSetup ConvertToSerialSetup(string selectedParam)
        {
            return (Registrator.Core.Models.SerialSetup)Enum.Parse(typeof(Registrator.Core.Models.SerialSetup), "_" + selectedParam);
        }

        /// <summary>
        /// Writes every device from GetDevices to path as indented JSON, creating or overwriting
        /// the file.
        /// </summary>
        public async Task<bool> SaveProject(IDeviceManager deviceManager, string path)
        {
            try
            {
                // Преобразуем текущее состояние в модель
                var model = new ProjectModel();
                // ProjectModel leaves Devices null, so the list is created here.
                model.Devices = new List<ProjectDeviceModel>();

                // Protocol.ToString gives enum names such as ModbusRTU, which LoadProject maps
                // back through its "rtu" test. A parameter Address held as hex text is parsed back
                // to a number: "1001" becomes 4097, and non-hex text throws into the catch.
                foreach (var device in deviceManager.GetDevices().Data) 
                {
                    model.Devices.Add(new ProjectDeviceModel()
                    {
                        Address = device.Config.Address,
                        Name = device.Name,
                        PortName = device.Config.InterfacePort.PortName,
                        Protocol = device.Config.Protocol.ToString(),
                        SerialSetup = device.Config.SerialSetup.ToString().Replace("_", ""),
                        SerialSpeed = device.Config.SerialSpeed,
                        ReadTimeout = device.Config.ReadTimeout,
                        DeviceType = device.Config.DeviceType,
                        Reg = device.Reg,
                        Parameters = device.Parameters.Select(p => new ProjectParameterModel()
                        {
                            Id = p.ParamId,
                            Tag = p.Info.Tag,
                            Address = uint.Parse(p.Info.Address, System.Globalization.NumberStyles.HexNumber),
                            ChannelNumber = p.Info.ParamViewModel.ChannelNumber,
                            HexColor = Utils.ColorHelper.ToHexString(p.Info.ParamViewModel.Color),
                            MesaureValue = p.Info.ParamViewModel.MesaureValue,
                            Mul = p.Info.ParamViewModel.Mul,
                        }).ToList(),
                    });
                }

                // Indented output, with Version written as its default "1.0".
                var jsonString = JsonConvert.SerializeObject(model, Formatting.Indented);

                await File.WriteAllTextAsync(path, jsonString);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Ошибка при сохранении проекта: {ex.Message}");
                return false;
            }
        }
    }
}
