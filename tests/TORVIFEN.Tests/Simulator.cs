using System.Diagnostics;
using Registrator.Core.Models;
using Registrator.Core.Models.Managment;
using TORVIFEN.Core.Models.Template;
using TORVIFEN.ViewModels;

namespace TORVIFEN.Tests;

/// <summary>
/// stubs/trm_simulator.py on a pseudo-terminal of its own, for one test. A float32 register R of
/// slave A reads 10*A + (R &amp; 0xFF) ± 2; a 16-bit one holds A in its high byte.
/// </summary>
public sealed class Simulator : IDisposable
{
    private readonly Process process;

    public string Port { get; } = Path.Combine(Path.GetTempPath(), "ttyTRM-" + Guid.NewGuid().ToString("N")[..8]);

    public Simulator(string addresses, bool ascii = false)
    {
        var root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs")))
        {
            root = Path.GetDirectoryName(root);
        }
        var start = new ProcessStartInfo("python3") { RedirectStandardOutput = true };
        foreach (var argument in new[] { Path.Combine(root, "stubs", "trm_simulator.py"), "--link", Port, "--addresses", addresses }.Concat(ascii ? ["--ascii"] : []))
        {
            start.ArgumentList.Add(argument);
        }
        process = Process.Start(start);
        // The simulator prints its line once the port is linked
        process.StandardOutput.ReadLine();
    }

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
        File.Delete(Port);
    }

    // Channels of the program's templates: tag, register, format
    public static readonly (string Tag, string Register, string Format) PV1 = ("PV1", "1000", "float32");
    public static readonly (string Tag, string Register, string Format) PV2 = ("PV2", "1002", "float32");
    public static readonly (string Tag, string Register, string Format) Status = ("status", "0000", "uint16");

    /// <summary>
    /// The add-device form for a device on a port with channels (tag, register, format) of the
    /// program's templates.
    /// </summary>
    public static AddDeviceForm Form(string port, uint address, bool reg, params (string Tag, string Register, string Format)[] channels) => new()
    {
        Name = "dev" + address,
        Protocol = Protocol.ModbusRTU,
        InterfacePort = new InterfacePort(port),
        SerialSpeed = 9600,
        SerialSetup = SerialSetup._8N1,
        Address = address,
        ReadTimeout = 300,
        DeviceType = "2ТРМ1",
        Reg = reg,
        Parameters = channels.Select((c, i) => new ParameterInfo(Guid.NewGuid().ToString())
        {
            Tag = c.Tag,
            Address = c.Register,
            DeviceDataFormat = c.Format,
            Multiplier = 1,
            ParamViewModel = new ParameterViewModel { ChannelNumber = i + 1, Name = c.Tag, MesaureValue = "°C", Color = Avalonia.Media.Colors.Blue }
        }).ToList()
    };
}
