using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalmenex.Base;
using Registrator.Core.Models;
using TORVIFEN.Core.Managment.Protocol.ModbusRtu;

namespace TORVIFEN.Core.Communication;

/// <summary>
/// Опрос приборов по последовательным портам (Modbus RTU или ASCII) в фоновом цикле: круг за
/// кругом читает каждый параметр каждого прибора, затем ждёт остаток периода опроса.
/// </summary>
public class CommunicationManager : ICommunicationManager
{
    private readonly Dictionary<string, SerialPort> _ports = new();
    private CancellationTokenSource _cancellation;
    private Task _pollingTask;

    public bool IsUpdating { get; private set; }

    public event EventHandler<ReadOnlyCollection<ICommunicationDevice>> OnUpdated;
    public event EventHandler<bool> OnStatusUpdated;

    public Result<bool> StartUpdate(ReadOnlyCollection<ICommunicationDevice> devices, TimeSpan delayTime)
    {
        if (IsUpdating)
        {
            return new(true, "Опрос уже запущен", "Опрос уже запущен", false);
        }

        IsUpdating = true;
        _cancellation = new CancellationTokenSource();
        var token = _cancellation.Token;
        _pollingTask = Task.Run(() => PollLoop(devices, delayTime, token));
        OnStatusUpdated?.Invoke(this, true);
        return new(true);
    }

    public async Task StopUpdate()
    {
        if (!IsUpdating)
        {
            return;
        }

        _cancellation.Cancel();
        await _pollingTask;
        IsUpdating = false;
        OnStatusUpdated?.Invoke(this, false);
    }

    private async Task PollLoop(ReadOnlyCollection<ICommunicationDevice> devices, TimeSpan delayTime, CancellationToken token)
    {
        try
        {
            while (!token.IsCancellationRequested)
            {
                var round = Stopwatch.StartNew();
                foreach (var device in devices)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    PollDevice(device, token);
                }
                OnUpdated?.Invoke(this, devices);

                var rest = delayTime - round.Elapsed;
                if (rest > TimeSpan.Zero)
                {
                    await Task.Delay(rest, token);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            foreach (var port in _ports.Values)
            {
                port.Dispose();
            }
            _ports.Clear();
        }
    }

    private void PollDevice(ICommunicationDevice device, CancellationToken token)
    {
        var config = device.Config;
        var isOnline = false;
        SerialPort port = null;
        try
        {
            port = GetPort(config);
        }
        catch (Exception)
        {
            // Порт не открылся: параметры прибора в ошибке, опрос идёт дальше
        }

        foreach (var parameter in device.Parameters)
        {
            if (port == null)
            {
                parameter.UpdateError(ModbusException.PortUnavailable);
                continue;
            }
            if (token.IsCancellationRequested)
            {
                return;
            }

            try
            {
                var function = parameter.Info.Function != 0 ? (byte)parameter.Info.Function : (byte)3;
                var count = (ushort)(string.Equals(parameter.Info.DeviceDataFormat, "float32", StringComparison.OrdinalIgnoreCase) ? 2 : 1);
                var request = ModbusFrame.ReadRegistersRequest((byte)config.Address, function, Convert.ToUInt16(parameter.Info.Address, 16), count);
                var reply = config.Protocol == Protocol.ModbusASCII ? ExchangeAscii(port, request) : ExchangeRtu(port, request);
                isOnline = true;
                parameter.Update(ModbusFrame.ParseReadRegistersReply(reply, request[0], function, count));
            }
            catch (ModbusException ex)
            {
                parameter.UpdateError(ex.Code);
            }
            catch (TimeoutException)
            {
                parameter.UpdateError(ModbusException.Timeout);
            }
            catch (Exception)
            {
                parameter.UpdateError(ModbusException.PortUnavailable);
            }
        }

        device.InvokeParametersUpdated(isOnline);
    }

    /// <summary>
    /// Порт открывается при первом обращении и остаётся открытым до остановки опроса; настройки
    /// линии и тайм-аут берутся у опрашиваемого прибора.
    /// </summary>
    private SerialPort GetPort(Models.Template.DeviceConfig config)
    {
        var name = config.InterfacePort.PortName;
        if (!_ports.TryGetValue(name, out var port))
        {
            port = new SerialPort(name);
            port.Open();
            _ports[name] = port;
        }

        // Имя SerialSetup: '_', биты данных, чётность, стоповые биты (_8N1)
        var setup = config.SerialSetup.ToString();
        port.BaudRate = (int)config.SerialSpeed;
        port.DataBits = setup[1] - '0';
        port.Parity = setup[2] switch { 'O' => Parity.Odd, 'E' => Parity.Even, _ => Parity.None };
        port.StopBits = setup[3] == '2' ? StopBits.Two : StopBits.One;
        port.ReadTimeout = (int)config.ReadTimeout;
        port.WriteTimeout = (int)config.ReadTimeout;
        return port;
    }

    private static byte[] ExchangeRtu(SerialPort port, byte[] request)
    {
        port.DiscardInBuffer();
        var frame = ModbusFrame.ToRtu(request);
        port.Write(frame, 0, frame.Length);

        // Адрес, функция и счётчик байт (или код исключения), затем остаток кадра с CRC
        var head = ReadExactly(port, 3);
        var rest = ReadExactly(port, (head[1] & 0x80) != 0 ? 2 : head[2] + 2);
        return ModbusFrame.FromRtu(head.Concat(rest).ToArray());
    }

    private static byte[] ExchangeAscii(SerialPort port, byte[] request)
    {
        port.DiscardInBuffer();
        var frame = ModbusFrame.ToAscii(request);
        port.Write(frame, 0, frame.Length);
        port.NewLine = "\r\n";
        return ModbusFrame.FromAscii(port.ReadLine());
    }

    private static byte[] ReadExactly(SerialPort port, int count)
    {
        var buffer = new byte[count];
        var read = 0;
        while (read < count)
        {
            read += port.Read(buffer, read, count - read);
        }
        return buffer;
    }
}
