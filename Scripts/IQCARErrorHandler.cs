using UnityEngine;


/// <summary>
/// Receives the outcome of QCAR initialization as separate error code and error flag calls.
/// </summary>
public interface IQCARErrorHandler 
{
	/// <summary>
	/// Sets the error code which occurred during initialization of QCAR
	/// </summary>
	void SetErrorCode(TrackerBehaviour.InitError errorCode);
    /// <summary>
    /// Sets a flag to indicate whether an error occurred during the initialization of QCAR
    /// </summary>
	void SetErrorOccurred(bool errorOccurred);	
}
