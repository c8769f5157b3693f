/*
 * Names the three application screens: home, chart and devices.
 */
using TORVIFEN.Core.Communication;

namespace TORVIFEN.Converters
{
    public enum AppScreen
    {
        Home,
        Chart,
        Devices
    }
}
