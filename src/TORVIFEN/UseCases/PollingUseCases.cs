/*
 * Starts and stops periodic device polling. StartPolling hands every device to the communication
 * manager at the log interval. Only if that succeeds does it register a logging callback that
 * reads each parameter's current display value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalmenex.Base;
using Registrator.Core.Models.Managment;
using TORVIFEN.Core.Communication;
using TORVIFEN.Core.Models;
using TORVIFEN.Core.Models.Template;
using TORVIFEN.Core.Project.Models;
using TORVIFEN.Core.Templates;
using TORVIFEN.UseCases;

namespace TORVIFEN.UseCases
{
    public static class PollingUseCases
    {
        public static Result<bool> StartPolling()
        {
            var time = App.logManager.GetLogInterval();
            var devices = App.deviceManager.GetDevices().Data;
            var devs = devices.Select(x => (ICommunicationDevice)x).ToList();
            var result = App.communicationManager.StartUpdate(devs.AsReadOnly(), time);
            // On error the result is returned at once and no log callback is registered.
            if (result.IsError)
            {
                return result;
            }

            App.logManager.SetDataRetrievalCallback(async () =>
            {
                // Uses the device collection captured at start. Each row takes Config.Name and the
                // tag, with "--" or "ERR" when a value is absent or fails to convert.
                return devices.SelectMany(dev => dev.Parameters.Select(p => new LogModel()
                {
                    DeviceName = dev.Config.Name,
                    ParamName = p.Info.Tag,
                    ParamValue = p.GetStringValue(),
                })).ToArray();
            });

            return result;
        }

        public static async Task StopPolling()
        {
            if (App.communicationManager.IsUpdating)
            {
                await App.communicationManager.StopUpdate();
            }
        }
    }
}
