using UnityEngine;


/// <summary>
/// Both callbacks pass the button, so one handler can serve several buttons.
/// </summary>
public interface IVirtualButtonEventHandler
{
    /// <summary>
    /// Called when the virtual button has been pressed
    /// </summary>
    void OnButtonPressed(VirtualButtonBehaviour vb);

    /// <summary>
    /// Called when the virtual button has been released
    /// </summary>
    void OnButtonReleased(VirtualButtonBehaviour vb);
}
