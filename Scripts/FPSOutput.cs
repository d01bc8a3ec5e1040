/*
 * Smooths the instant rate 1/deltaTime with a 3% lerp each frame and, while show is set, logs the
 * whole-number result plus that frame's delta every 100 frames.
 */
using UnityEngine;

public class FPSOutput : MonoBehaviour {
    public bool show = true;
    float fps;
    int frameCount;
    
    void Update() {
        if (show) {
            float dt = Time.deltaTime;
            if (dt != 0f) {
                float currFps = 1f / dt; // instant fps
                fps = Mathf.Lerp(fps, currFps, 0.03f); // average fps
            }
            frameCount++;
            if (frameCount == 100) {
                frameCount = 0;
                int avgFps = (int) fps;
                Debug.Log("FPS: " + avgFps + " " + dt);
            }
        }
    }
}
