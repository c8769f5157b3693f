/*
 * Holds the bindable state of a session setup form: device name, type and id, database saving,
 * live or date-range timing, legend, polling and configuration flags, registration status, and
 * per-channel parameters, temperatures, values and colours. Each field becomes a generated
 * property that raises change notifications; nothing here links the fields to each other.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using handheld_thermometer.Models;
using handheld_thermometer.Services;
using System;
using System.IO.Ports;

namespace handheld_thermometer.ViewModels
{
    public partial class SessionConfigurationViewModel : ObservableObject
    {
        // Свойства
        [ObservableProperty]
        private string? _deviceName;
        [ObservableProperty]
        private DeviceModel? _selectedDeviceType;
        /// <summary>
        /// The explicit false on SaveToDatabase, ShowOff, ShowOn and IsPolling matches the default
        /// for bool, so these start false either way.
        /// </summary>
        [ObservableProperty]
        private bool _saveToDatabase = false;

        [ObservableProperty]
        private bool _canAddParameter;

        [ObservableProperty]
        private bool _showOff = false;
        [ObservableProperty]
        private bool _showOn = false;

        /// <summary>
        /// Title starts with a fixed Russian caption and keeps it until Title is set.
        /// </summary>
        [ObservableProperty]
        private string _title = "Создание новой сессии";

        [ObservableProperty]
        private bool _isLive;
        [ObservableProperty]
        private bool _isMoveToLive;
        [ObservableProperty]
        private DateTime? _dateTimeStart;
        [ObservableProperty]
        private DateTime? _dateTimeEnd;
        [ObservableProperty]
        private DateTime[]? _datesRange;
        [ObservableProperty]
        private bool _showLegend;
        [ObservableProperty]
        private DependentValue? _selectedLiveTime;
        [ObservableProperty]
        private bool _isPolling = false;
        /// <summary>
        /// Among the flags in this class, only IsEnableConfigure starts true.
        /// </summary>
        [ObservableProperty]
        private bool _isEnableConfigure = true;
        [ObservableProperty]
        private string? _deviceId;
        /// <summary>
        /// Fields ending in 1 and 2 pair up by channel; the generated names keep the inner
        /// underscore, as Param_1 and Color_1, while _mValue1 becomes MValue1.
        /// </summary>
        [ObservableProperty]
        private string? _param_1;
        [ObservableProperty]
        private string? _param_2;
        [ObservableProperty]
        private string? _temperature1;
        [ObservableProperty]
        private string? _temperature2;
        [ObservableProperty]
        private string? _mValue1;
        [ObservableProperty]
        private string? _mValue2;
        [ObservableProperty]
        private string? _color_1;
        [ObservableProperty]
        private string? _color_2;
        [ObservableProperty]
        private string? _regStatus;
        [ObservableProperty]
        private bool _enableSecondChannel;


    }
}
