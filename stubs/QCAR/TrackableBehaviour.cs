// Stand-in for the AR tracking library's trackable (the printed marker). The camera and the marker
// are a device: the host or a test reports each new status, which is passed to the registered
// handlers with the previous one.
using System.Collections.Generic;
using UnityEngine;

public class TrackableBehaviour : MonoBehaviour
{
	public enum Status { NOT_FOUND, DETECTED, TRACKED }

	public string TrackableName { get; set; }

	Status status = Status.NOT_FOUND;
	List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();

	public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
	{
		handlers.Add(handler);
	}

	public void ReportStatus(Status newStatus)
	{
		Status previousStatus = status;
		status = newStatus;
		foreach (ITrackableEventHandler handler in handlers.ToArray()) {
			handler.OnTrackableStateChanged(previousStatus, newStatus);
		}
	}
}
