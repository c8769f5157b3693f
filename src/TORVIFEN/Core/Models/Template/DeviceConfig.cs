/*
 * Carries a device's identity and connection settings: protocol, port, serial speed and setup, bus
 * address, timeouts, template code and device type. Device exposes it as Config, and SaveProject
 * reads its address, port, protocol, serial setup, speed, read timeout and device type.
 */
using Newtonsoft.Json;
using Registrator.Core.Models;
using System;

namespace TORVIFEN.Core.Models.Template
{
    // Сериализуемый вид конфигурации прибора
    public class DeviceConfig
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Registrator.Core.Models.Protocol Protocol { get; set; }
        public InterfacePort InterfacePort { get; set; }
        public DateTime CreationDateTime { get; set; }
        public uint SerialSpeed { get; set; }
        public SerialSetup SerialSetup { get; set; }
        public uint Address { get; set; }
        public uint ReadTimeout { get; set; }
        public uint WriteTimeout { get; set; }
        public bool AllowPacketRead { get; set; }
        public TemplateCode TemplateCode { get; set; } // Код шаблона и УДИД
        public string DeviceType { get; set; } // Тип устройства (TRM138, TRM151, ...)
    }
}
