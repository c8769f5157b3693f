/*
 * Models one polled device. The constructor wraps each ParameterInfo in a DeviceParameter that
 * points back to this device, and exposes those same objects both as Parameters and, through the
 * explicit interface member, as ICommunicationParameter. The [ObservableProperty] fields generate
 * IsOnline, LastUpdate, Name and Reg with change notification. InvokeParametersUpdated records the
 * online state and the time, then notifies ParametersUpdated subscribers.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TORVIFEN.Core.Models.Template;
using TORVIFEN.Core.Communication;
using System.Collections.ObjectModel;

namespace TORVIFEN.Core.Models
{
    // Представляет отдельное устройство, с которым работает данное приложение
    public partial class Device : ObservableObject, ICommunicationDevice
    {
        public int Id { get; set; } // Идентификатор в БД
        public DeviceConfig Config { get; } // Начальные данные конфигурации
        /// <summary>
        /// Rebuilt on every read, so it always follows Parameters without caching.
        /// </summary>
        public string ParametersTags => GetParametersTags();
        public ReadOnlyCollection<DeviceParameter> Parameters { get; }
        ReadOnlyCollection<ICommunicationParameter> ICommunicationDevice.Parameters => _communicationParameters;

        public Device(DeviceConfig config, List<ParameterInfo> parameters)
        {
            Config = config;
            Parameters = new ReadOnlyCollection<DeviceParameter>(parameters.Select(x => new DeviceParameter(x, x.ParamId, this)).ToList());
            // Built once from the same DeviceParameter instances, so the interface view and
            // Parameters share the same data.
            _communicationParameters = new ReadOnlyCollection<ICommunicationParameter>(Parameters.Cast<ICommunicationParameter>().ToList());
        }

         // Методы и поля для работы с ICommunicationDevice
        [ObservableProperty]
        private bool isOnline;

        [ObservableProperty]
        private DateTime? lastUpdate;

        [ObservableProperty]
        private string name;

        [ObservableProperty]
        private bool reg;

        private ReadOnlyCollection<ICommunicationParameter> _communicationParameters;

        public EventHandler<ReadOnlyCollection<DeviceParameter>> ParametersUpdated;

        public void InvokeParametersUpdated(bool isOnline)
        {
            // State is set before the callback runs, so handlers read the new IsOnline and
            // LastUpdate.
            IsOnline = isOnline;
            LastUpdate = DateTime.Now;
            ParametersUpdated?.Invoke(this, new(Parameters)); // Вызываем событие обновления параметров
        }

        // Возвращает тэги всех параметров одной строкой
        private string GetParametersTags()
        {
            var tags = Parameters.Select(x => x.Info.Tag).ToList();
            string res = "";
            foreach (var tag in tags)
            {
                res += tag + ", ";
            }

            if (tags.Count == 0)
            {
                return res;
            }

            // Strips the trailing ", ". For example, tags T1 and T2 build "T1, T2, " and return
            // "T1, T2". The empty case returns earlier because Remove(-2) would throw.
            return res.Remove(res.Length -2);
        }
    }
}
