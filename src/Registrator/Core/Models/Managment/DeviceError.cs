/*
 * Failure reasons for device management, such as address or name conflicts.
 */
namespace Registrator.Core.Models.Managment
{
    public enum DeviceError
    {
        None,
        InternalError,
        DeviceConflictAddress,
        DeviceConflictName,
        NotEnoughData,
        DeviceIsUsed,
        NotFound,
    }
}
