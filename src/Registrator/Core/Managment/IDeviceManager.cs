/*
 * Device registry operations: add, update, delete, list and clear. Each returns a Result whose
 * error type is DeviceError, and ConfigUpdated is an event for configuration changes.
 */
using System;
using System.Collections.Generic;
using Jalmenex.Base;
using Registrator.Core.Models;
using Registrator.Core.Models.Managment;
using TORVIFEN.Core.Models;

namespace Registrator.Core.Managment;

public interface IDeviceManager
{
    Result<int, DeviceError> AddDevice(AddDeviceForm form);
    Result<bool, DeviceError> DeleteDevice(Device device);
    /// <summary>
    /// Takes the existing device plus a replacement form, not a modified device.
    /// </summary>
    Result<bool, DeviceError> UpdateDevice(Device device, AddDeviceForm updatedForm);
    Result<IEnumerable<Device>, DeviceError> GetDevices();
    Result<bool, DeviceError> RemoveAllDevices();
    event EventHandler ConfigUpdated;
}
