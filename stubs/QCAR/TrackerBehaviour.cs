// Stand-in for the AR tracking library's tracker on the AR camera. No camera image is read; once a
// frame it tells its handlers that the trackables were updated.
using System.Collections.Generic;
using UnityEngine;

public class TrackerBehaviour : MonoBehaviour
{
	public enum InitError { NONE, DEVICE_NOT_SUPPORTED, CAMERA_UNAVAILABLE }

	List<ITrackerEventHandler> handlers = new List<ITrackerEventHandler>();

	public void RegisterTrackerEventHandler(ITrackerEventHandler handler)
	{
		handlers.Add(handler);
	}

	void Update()
	{
		foreach (ITrackerEventHandler handler in handlers.ToArray()) {
			handler.OnTrackablesUpdated();
		}
	}
}
