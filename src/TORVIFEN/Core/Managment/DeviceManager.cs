/*
 * Keeps the in-memory list of configured devices and every operation that changes it, raising
 * ConfigUpdated after each change. Devices are built from an AddDeviceForm, which carries both the
 * connection settings and the parameters. Ids follow list position: after an add or a delete,
 * ResetNumbers reassigns them as 1, 2, 3 in order. An update replaces the listed Device with a new
 * object at the same position and keeps the old id, so a caller still holding the old instance no
 * longer has the listed one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Jalmenex.Base;
using TORVIFEN.Core.Models;
using Registrator.Core.Managment;
using Registrator.Core.Models.Managment;

namespace TORVIFEN.Core.Managment
{
    public class DeviceFilter
    {
    }
    
    public class DeviceManager : IDeviceManager
    {
        /// <summary>
        /// The order of this list decides the ids that ResetNumbers assigns.
        /// </summary>
        private readonly List<Device> _devices = new();
        
        
        public Result<int, DeviceError> AddDevice(AddDeviceForm form)
        {
            var dev = new Device(new()
            {
                Name = form.Name,
                Address = form.Address,
                Protocol = form.Protocol,
                InterfacePort = form.InterfacePort,
                SerialSetup = form.SerialSetup,
                SerialSpeed = form.SerialSpeed,
                ReadTimeout = form.ReadTimeout,
                DeviceType = form.DeviceType
            },form.Parameters );
                // The value computed here is overwritten right afterwards by ResetNumbers, which
                // gives the appended device an id equal to the count. For example, with ids 1 and
                // 2 already in use, the new device gets 3 either way.
                dev.Id = _devices.Any() ? _devices.Max(d => d.Id) + 1 : 1;
                dev.Name = form.Name;
                dev.Reg = form.Reg;

                _devices.Add(dev);
                ResetNumbers();
                ConfigUpdated?.Invoke(this, EventArgs.Empty);
                // Returns the id as it stands after renumbering.
                return new(dev.Id);
        }

        /// <summary>
        /// Удаление устройства
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public Result<bool, DeviceError> DeleteDevice(Device device)
        {
            // Remove matches by equality. A device that is not in the list is ignored, yet
            // renumbering still runs, the event is still raised, and true is returned.
            _devices.Remove(device);
            ResetNumbers();
            ConfigUpdated?.Invoke(this, EventArgs.Empty);
            return new(true);
        }

        /// <summary>
        /// Подписка на обновление конфига
        /// </summary>
        public event EventHandler ConfigUpdated;

        /// <summary>
        /// Получение списка устройств
        /// </summary>
        /// <returns></returns>
        public Result<IEnumerable<Device>, DeviceError> GetDevices()
        {
            // Passes the live list itself, not a copy, so changes made by later calls show through
            // the returned sequence.
            return new(false,
                DeviceError.None,
                "",
                _devices);
        }

        /// <summary>
        /// Удаление всех устройств
        /// </summary>
        /// <returns></returns>
        public Result<bool, DeviceError> RemoveAllDevices()
        {
            // No renumbering is needed, because the list is now empty.
            _devices.Clear();
            ConfigUpdated?.Invoke(this, EventArgs.Empty);
            return new(true);
        }

        /// <summary>
        /// Сброс номеров устройств
        /// </summary>
        /// <returns></returns>
        private Result<bool, DeviceError> ResetNumbers()
        {
            int i = 1;
            foreach (var device in _devices)
            {
                // For example, deleting the device with id 2 from ids 1, 2 and 3 leaves two
                // devices that are renumbered 1 and 2.
                device.Id = i++;
            }

            return new(true);
        }

        /// <summary>
        /// Обновление параметров устройства
        /// </summary>
        /// <param name="existingDevice"></param>
        /// <param name="updatedForm"></param>
        /// <returns></returns>
        public Result<bool, DeviceError> UpdateDevice(Device existingDevice, AddDeviceForm updatedForm)
        {
            // IndexOf matches by equality. An unknown device returns NotFound, with no change made
            // and no event raised.
            var index = _devices.IndexOf(existingDevice);
            if (index == -1)
            {
                return new(false, DeviceError.NotFound, "Устройство не найдено", false);
            }

            // Создаем новый экземпляр устройства с обновлёнными данными пользователя
            var dev = new Device(new()
                {
                    Name = updatedForm.Name,
                    Address = updatedForm.Address,
                    Protocol = updatedForm.Protocol,
                    InterfacePort = updatedForm.InterfacePort,
                    SerialSetup = updatedForm.SerialSetup,
                    SerialSpeed = updatedForm.SerialSpeed,
                    ReadTimeout = updatedForm.ReadTimeout,
                    DeviceType = updatedForm.DeviceType
                },
                updatedForm.Parameters)
            {
                // The device keeps its position, so the old id is still correct and no renumbering
                // is needed.
                Id = existingDevice.Id, 
                Name = updatedForm.Name,
                Reg = updatedForm.Reg
            };

            // Заменяем старый экземпляр устройства в списке новым
            _devices.RemoveAt(index);
            // Inserting at the same index keeps the list order, and with it every other device's
            // id.
            _devices.Insert(index, dev);

            ConfigUpdated?.Invoke(this, EventArgs.Empty);
            return new(true);
        }
    }
}
