using UnityEngine;


/// <summary>
/// Implementers are notified once the tracker update has completed.
/// </summary>
public interface ITrackerEventHandler
{
    /// <summary>
    /// This method is called after the tracker has been updated
    /// </summary>
    void OnTrackablesUpdated();
}
