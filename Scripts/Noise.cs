/*
 * Drives a flickering noise overlay and a noise screen. While the overlay is inactive, Update
 * reads camera health from GUIController and schedules short temporary bursts at random intervals,
 * which are shorter when health is lower. A temporary burst turns itself off when its timer
 * finishes. ActivateNoise() starts the final noise, which stays on and changes the screen's alpha
 * and the sound volume as its timer runs. IsNoiseDone reports when that timer has finished.
 */
using UnityEngine;

public class Noise
{
	GameObject noise;
	GameObject noiseScreen;
	
	Material noiseMaterial;
	Material noiseScreenMaterial;
	
	Blend noiseTimer = new Blend( 0.3f, 0 );

	bool finalNoiseActive;
	float nextNoiseTime = -1;
	GUIController guiController;
	
	public Noise( Transform transform, GUIController guiController_ )
	{
		guiController = guiController_;
		noise = transform.gameObject;
		noiseScreen = transform.Find( "NoiseScreen" ).gameObject;
		
		// NoiseScreen uses GUIController's camera.
		// Noise uses the main camera, so it needs new material.
		noiseMaterial = (Material)Object.Instantiate( noise.renderer.material );
		noiseMaterial.renderQueue = 2010;
		noise.renderer.material = noiseMaterial;
		noiseScreenMaterial = noiseScreen.renderer.material;
	}
	
	public bool IsFinalNoiseActive()
	{
		return finalNoiseActive;
	}
	
	public bool IsActive()
	{
		return noise.active;
	}
	
	public bool IsNoiseDone()
	{
		return finalNoiseActive && noiseTimer.finished;
	}
	
	void ActivateNoise( bool tempNoise )
	{
		if ( Time.timeScale == 0 ) Debug.LogError( "Noise shouldn't be activated when paused" );
		
		noise.SetActiveRecursively( true );
		noise.audio.Play();
		
		noiseTimer.target = 1;
		noiseTimer.value = 0;
		noiseTimer.speed = tempNoise ? 2f : 0.3f;
		noiseMaterial.color = new Color( 1, 1, 1, tempNoise ? 0.7f : 1 );
		
		finalNoiseActive = !tempNoise;
	}
	
	public void ActivateNoise()
	{
		ActivateNoise( false );
	}
	
	public void Deactivate()
	{
		noise.SetActiveRecursively( false );
	}
	
	public void Update()
	{  
		if ( noise.active ) {
			noiseTimer.Update();
			// A new random texture offset each frame makes the noise flicker.
			noiseMaterial.mainTextureOffset = new Vector2( Rand.RandFloat(1), Rand.RandFloat(1) );
				
			if ( finalNoiseActive ) {
				float blend = noiseTimer.value;
				noise.audio.volume = Mathf.Lerp( 0.03f, 0.003f, blend );
				noiseScreenMaterial.color = new Color( 1, 1, 1,
				                                       Mathf.Lerp( 0.5f, 0.8f, blend ) );
			}
			else if ( noiseTimer.finished ) {
				Deactivate();
			}
		}
		else {
			float health = guiController.GetCameraHealth();
			// The first drop of health below 1 only schedules a burst. A burst fires only when a
			// scheduled time has passed and the game is not paused. For example, at health 0.5 the
			// next delay is picked between 11.5 and 20 seconds.
			if ( (nextNoiseTime < 0 && health < 1)
			    || (nextNoiseTime > 0 && Time.time > nextNoiseTime) ) {
				if ( nextNoiseTime > 0 && Time.timeScale != 0 ) 
					ActivateNoise( true );
				nextNoiseTime = Rand.RandFloat(
				                               Mathf.Lerp( 3, 20, health ),
				                               Mathf.Lerp( 10, 30, health ) );
				nextNoiseTime += Time.time;
			}
		}
	}
}
