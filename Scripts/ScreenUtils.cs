/*
 * Gives scale factors from a 480x320 layout to the current screen and applies them to GUI
 * rectangles: x and width by the horizontal factor, y and height by the vertical one.
 */
using UnityEngine;

public class ScreenUtils {
    public static float GetScreenHFactor() {
        return (Screen.width / 480f);
    }
    
    public static float GetScreenVFactor() {
        return (Screen.height / 320f);
    }
    
    public static float GetScreenAspectRatio() {
        return (((float) Screen.width) / Screen.height);
    }
    
    public static float GetAspectFactorFromIPhone() {
        return (GetScreenAspectRatio() / 0.6666667f);
    }
    
    public static float GetAspectFactorFromNexusOne() {
        return (GetScreenAspectRatio() / 0.6f);
    }
    
    /// <summary>
    /// Example: on a 960x640 screen, Rect(10, 20, 100, 50) becomes (20, 40, 200, 100).
    /// </summary>
    public static void Scale(ref Rect r) {
        float screenHFactor = GetScreenHFactor();
        float screenVFactor = GetScreenVFactor();
        r.x *= screenHFactor;
        r.y *= screenVFactor;
        r.width *= screenHFactor;
        r.height *= screenVFactor;
    }
    
    public static void Scale(GUITexture tex) {
        // pixelInset is a struct copy, so it is changed locally and written back.
        Rect pixelInset = tex.pixelInset;
        Scale(ref pixelInset);
        tex.pixelInset = pixelInset;
    }
    
    public static void ScaleGUITexture(GameObject go) {
        GUITexture component = (GUITexture) go.GetComponent(typeof(GUITexture));
        Scale(component);
    }
}
