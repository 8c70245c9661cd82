/*
 * Exposes two observable states of the server API: a busy flag and a float sync progress.
 */
using IxvoNo.Common.StatefulEvent;

namespace IxvoNo.Interfaces
{
    public interface IServerAPIMonitor
    {
        IStatefulEvent<bool> IsBusy { get; }
        IStatefulEvent<float> SyncProgress { get; }
    }
}
