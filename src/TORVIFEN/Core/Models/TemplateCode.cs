/*
 * Joins a device code and a UDID into FullCode with an underscore, and Parse splits such a string
 * back.
 */
using System;
using System.Linq;

namespace TORVIFEN.Core.Models
{
    // Представление кода шаблона и UDID
    public class TemplateCode
    {
        public TemplateCode(string code, string udid = "")
        {
            DeviceCode = code;
            Udid = udid;
            FullCode = DeviceCode + "_" + Udid;
        }

        public string DeviceCode { get; } // Код устройства
        public string Udid { get; } // УДИД устройства
        public string FullCode { get; set; } // Полный код

        /// <summary>
        /// Takes the first and last '_' pieces, so "A_B" gives A and B and any middle pieces are
        /// dropped. A string with no underscore is used for both parts, so "A" becomes "A_A".
        /// </summary>
        public static TemplateCode Parse(string fullCode)
        {
            var splitted = fullCode.Split('_');
            var deviceCode = splitted.FirstOrDefault();
            var udid = splitted.LastOrDefault();
            return new TemplateCode(deviceCode, udid);
        }

        public override string ToString()
        {
            return FullCode;
        }
    }
}
