/*
 * Starts an update cycle over a read-only device list with a delay, stops it asynchronously, and
 * reports updated devices and status changes through events.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Jalmenex.Base;

namespace TORVIFEN.Core.Communication;

public interface ICommunicationManager
{
    Result<bool> StartUpdate(ReadOnlyCollection<ICommunicationDevice> devices, TimeSpan delayTime);
    Task StopUpdate();
    
    bool IsUpdating { get; }

    event EventHandler<ReadOnlyCollection<ICommunicationDevice>> OnUpdated;
    event EventHandler<bool> OnStatusUpdated;
}
