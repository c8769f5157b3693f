using System;
using System.Linq;
using System.Text;

namespace TORVIFEN.Core.Managment.Protocol.ModbusRtu
{
    /// <summary>
    /// Кадры Modbus для последовательной линии: RTU (двоичный, CRC-16) и ASCII (':', hex, LRC, CR LF).
    /// Сообщение здесь - адрес ведомого, функция и данные, без контрольной суммы.
    /// </summary>
    public static class ModbusFrame
    {
        /// <summary>
        /// Запрос чтения регистров: адрес, функция (3 или 4), первый регистр, число регистров.
        /// </summary>
        public static byte[] ReadRegistersRequest(byte address, byte function, ushort start, ushort count)
        {
            return new[] { address, function, (byte)(start >> 8), (byte)start, (byte)(count >> 8), (byte)count };
        }

        /// <summary>
        /// Кадр RTU: сообщение и CRC-16, младший байт первым.
        /// </summary>
        public static byte[] ToRtu(byte[] message)
        {
            var crc = Crc16(message, message.Length);
            return message.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }

        /// <summary>
        /// Кадр ASCII: ':', сообщение и LRC в hex, CR LF.
        /// </summary>
        public static byte[] ToAscii(byte[] message)
        {
            var hex = Convert.ToHexString(message.Append(Lrc(message)).ToArray());
            return Encoding.ASCII.GetBytes(":" + hex + "\r\n");
        }

        /// <summary>
        /// Сообщение из кадра RTU; неверная CRC - ошибка кадра.
        /// </summary>
        public static byte[] FromRtu(byte[] frame)
        {
            if (frame.Length < 4 || Crc16(frame, frame.Length - 2) != (frame[^2] | frame[^1] << 8))
            {
                throw new ModbusException(ModbusException.BadFrame);
            }
            return frame[..^2];
        }

        /// <summary>
        /// Сообщение из строки кадра ASCII (без CR LF); неверный LRC или не hex - ошибка кадра.
        /// </summary>
        public static byte[] FromAscii(string line)
        {
            try
            {
                var bytes = line.StartsWith(':') ? Convert.FromHexString(line.Substring(1).TrimEnd('\r', '\n')) : null;
                if (bytes != null && bytes.Length >= 3 && Lrc(bytes[..^1]) == bytes[^1])
                {
                    return bytes[..^1];
                }
            }
            catch (FormatException)
            {
            }
            throw new ModbusException(ModbusException.BadFrame);
        }

        /// <summary>
        /// Регистры из ответа на чтение. Ответ-исключение (функция | 0x80) даёт ModbusException с
        /// кодом исключения; ответ другому адресу, другой функции или не той длины - ошибку кадра.
        /// </summary>
        public static ushort[] ParseReadRegistersReply(byte[] message, byte address, byte function, ushort count)
        {
            if (message.Length >= 3 && message[0] == address && message[1] == (function | 0x80))
            {
                throw new ModbusException(message[2]);
            }
            if (message.Length != 3 + count * 2 || message[0] != address || message[1] != function || message[2] != count * 2)
            {
                throw new ModbusException(ModbusException.BadFrame);
            }
            return Enumerable.Range(0, count).Select(i => (ushort)(message[3 + i * 2] << 8 | message[4 + i * 2])).ToArray();
        }

        /// <summary>
        /// CRC-16 Modbus (полином 0xA001, начальное значение 0xFFFF) первых length байт.
        /// </summary>
        public static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// LRC: дополнение до двух суммы байт по модулю 256.
        /// </summary>
        public static byte Lrc(byte[] data)
        {
            return (byte)-data.Sum(b => b);
        }
    }

    /// <summary>
    /// Ошибка обмена: код исключения от прибора (1, 2, ...) или одна из отрицательных причин ниже.
    /// </summary>
    public class ModbusException : Exception
    {
        public const int Timeout = -1;
        public const int BadFrame = -2;
        public const int PortUnavailable = -3;

        public int Code { get; }

        public ModbusException(int code) : base($"Ошибка Modbus {code}")
        {
            Code = code;
        }
    }
}
