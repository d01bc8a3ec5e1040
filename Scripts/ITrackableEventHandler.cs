using UnityEngine;


/// <summary>
/// Both the old and new status are passed, so handlers can react to transitions.
/// </summary>
public interface ITrackableEventHandler
{
    /// <summary>
    /// This method is called every time the states of a tracked trackable changes
    /// </summary>
    void OnTrackableStateChanged(
        TrackableBehaviour.Status previousStatus,
        TrackableBehaviour.Status newStatus);
}
