/*
 * Shows or hides all child renderers as the attached trackable gains or loses tracking. It also
 * records the latest change in a static flag shared by every instance.
 */
using UnityEngine;

public class TrackableEventHandler : MonoBehaviour, ITrackableEventHandler {
	public static int trackablesCount = 2;
	/// <summary>
	/// This flag is shared across instances, so with several trackables it reflects whichever
	/// handler changed state last.
	/// </summary>
	public static bool hasTrackingObject = false;

	private TrackableBehaviour mTrackableBehaviour;
	private bool mIsVisible = false;

	void Start ()
	{
		mTrackableBehaviour = GetComponent<TrackableBehaviour>();
		if (mTrackableBehaviour) {
			mTrackableBehaviour.RegisterTrackableEventHandler(this);
		}

		// Renderers start hidden. Because mIsVisible is false, the first DETECTED or TRACKED
		// status triggers OnTrackingFound.
		OnTrackingLost ();
	}

	public void OnTrackableStateChanged (
		TrackableBehaviour.Status previousStatus,
		TrackableBehaviour.Status newStatus)
	{
		// The handlers fire only when visibility changes, so repeated statuses of the same kind do
		// nothing.
		switch (newStatus)
		{
		case TrackableBehaviour.Status.DETECTED:
		case TrackableBehaviour.Status.TRACKED:
			if (!mIsVisible)
			{
				OnTrackingFound ();
				mIsVisible = true;
			}
			break;
		default:
			if (mIsVisible)
			{
				OnTrackingLost ();
				mIsVisible = false;
			}
			break;
		}
	}

	private void OnTrackingFound ()
	{
		hasTrackingObject = true;

		Renderer[] rendererComponents = GetComponentsInChildren<Renderer>();
		foreach (Renderer component in rendererComponents) {
			component.enabled = true;
		}
		print ("Trackable " + mTrackableBehaviour.TrackableName + " found (hasTrackingObject: " + hasTrackingObject + " trackablesCount: " + trackablesCount + ")");
	}

	private void OnTrackingLost ()
	{
		hasTrackingObject = false;

		Renderer[] rendererComponents = GetComponentsInChildren<Renderer>();
		foreach (Renderer component in rendererComponents) {
			component.enabled = false;
		}
		print ("Trackable " + mTrackableBehaviour.TrackableName + " lost (hasTrackingObject: " + hasTrackingObject + " trackablesCount: " + trackablesCount + ")");
	}
}
