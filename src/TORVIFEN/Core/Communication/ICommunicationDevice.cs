/*
 * A device exposes its configuration and a read-only parameter list, and can raise a parameter
 * update flagged online or offline.
 */
using System.Collections.ObjectModel;
using TORVIFEN.Core.Models.Template;

namespace TORVIFEN.Core.Communication;

public interface ICommunicationDevice
{
    DeviceConfig Config { get; }
    ReadOnlyCollection<ICommunicationParameter> Parameters { get; }

    void InvokeParametersUpdated(bool isOnline);
}
