using UnityEngine;

public class TrackerEventHandler : MonoBehaviour, ITrackerEventHandler
{
	/// <summary>
	/// Registers only when a TrackerBehaviour is on the same object.
	/// </summary>
	void Start ()
	{
		TrackerBehaviour trackerBehaviour = GetComponent<TrackerBehaviour>();
		if (trackerBehaviour) {
			trackerBehaviour.RegisterTrackerEventHandler(this);
		}
	}

	// Called after the Tracker has updated all Trackables
	public void OnTrackablesUpdated ()
	{
	}
}
