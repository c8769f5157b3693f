/*
 * Holds the latest raw register words read for one parameter of a Device and turns them into a
 * display string or a double. Update stores new words and clears IsError, while UpdateError drops
 * them and sets IsError. Both getters read DeviceDataFormat and Multiplier from Info. "float32",
 * in any case, decodes a float, and any other format decodes a 16-bit unsigned value. The result
 * is multiplied and rounded to one decimal.
 */
using Registrator.Core.Common;
using System;
using TORVIFEN.Core.Communication;
using TORVIFEN.Core.Models.Template;

namespace TORVIFEN.Core.Models
{
    /// <summary>
    /// Представляет параметр устройства
    /// </summary>
    public class DeviceParameter : ICommunicationParameter
    {
        public ParameterInfo Info { get; set; }
        public Device device { get; set; }
        public ushort[] Data { get; private set; }
        public DateTime? LastUpdate { get; set; }
        public string ParamId { get; }
        public bool IsError { get; set; }

        public DeviceParameter(ParameterInfo info, string paramId, Device device)
        {
            Info = info;
            ParamId = paramId;
            this.device = device;
        }

        private EventHandler<DeviceParameter> ValueUpdated;

        public void Update(ushort[] data)
        {
            Data = data;
            IsError = false;
        }

        public void UpdateError(int code)
        {
            // With Data null, both getters report no value: "--" from GetStringValue and 0 from
            // GetDoubleValue.
            Data = null;
            IsError = true;
        }

        /// <summary>
        /// Возвращает значение параметра
        /// <para>На основе формата данных <see cref="Registrator.Core.Common.ModbusDataConverter"/> конвертирует параметр в double или в uint </para>
        /// <para>Множителем для конвертации выступает <see cref="ParameterInfo.Multiplier"/></para>
        /// </summary>
        public string GetStringValue()
        {
            try
            {
                if (Data == null)
                {
                    return "--";
                }

                var format = Info.DeviceDataFormat;
                var mult = Info.Multiplier;

                // A null format throws here and ends in the catch. ProjectManager leaves it null
                // when no template parameter matches the channel tag.
                if (format.ToLower() == "float32")
                {
                    var flValue = ModbusDataConverter.ToFloat(Data, MiscUtil.Conversion.Endianness.BigEndian, MiscUtil.Conversion.Endianness.LittleEndian);
                    if (double.IsNaN(flValue))
                    {
                        return "|--|";
                    }

                    // For example, 23.456 with multiplier 1 gives "23.5". The replace keeps a dot
                    // even where the culture uses a comma.
                    return Math.Round((double)flValue * mult, 1).ToString().Replace(',', '.');
                }
                else
                {
                    // For example, register value 1234 with multiplier 0.1 gives 123.4. This
                    // branch has no comma replacement, so the decimal separator follows the
                    // current culture.
                    return Math.Round(ModbusDataConverter.ToUint16(Data, MiscUtil.Conversion.Endianness.BigEndian, MiscUtil.Conversion.Endianness.LittleEndian) * mult, 1).ToString();
                }
            } catch (Exception ex)
            {
                // Any exception, including a null Info or format, becomes "ERR" instead of
                // propagating.
                return "ERR";
            }
        }

        /// <summary>
        /// Возвращает значение параметра в формате double
        /// <para>На основе формата данных <see cref="Registrator.Core.Common.ModbusDataConverter"/> конвертирует параметр в double или в uint </para>
        /// <para>Множителем для конвертации выступает <see cref="ParameterInfo.Multiplier"/></para>
        /// </summary>
        public double GetDoubleValue()
        {
            try
            {
                // No data, NaN and exceptions all give 0 here, so callers see the same value as a
                // real zero reading.
                if (Data == null)
                {
                    return 0;
                }

                var format = Info.DeviceDataFormat;
                var mult = Info.Multiplier;

                if (format.ToLower() == "float32")
                {
                    var flValue = ModbusDataConverter.ToFloat(Data, MiscUtil.Conversion.Endianness.BigEndian, MiscUtil.Conversion.Endianness.LittleEndian);
                    if (double.IsNaN(flValue))
                    {
                        return 0;
                    }

                    return Math.Round((double)flValue * mult, 1);
                }
                else
                {
                    return Math.Round(ModbusDataConverter.ToUint16(Data, MiscUtil.Conversion.Endianness.BigEndian, MiscUtil.Conversion.Endianness.LittleEndian) * mult, 1);
                }
            } catch (Exception ex)
            {
                return 0;
            }
        }
    }
}
