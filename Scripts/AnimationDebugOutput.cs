/*
 * Rebuilds a debug text overlay every frame. It shows a smoothed frame-rate line, then the static
 * rage and camera values, then one row per enabled animation state on this object. The static
 * fields are only read here, so other code must set them for the overlay to show anything but
 * their defaults. Text building sits between Profiler.debugOutput.Open and Close. The realtime
 * stamp taken at the end of Update drives the next frame's rate.
 */
using System;
using UnityEngine;

public class AnimationDebugOutput : MonoBehaviour {
    public GUIText text;
    public bool show = true;
    public bool showFps = true;
    public static bool inputIsStable;
    public static bool inputIsUnstable;
    public static bool inputIsShaking;
    public static float cameraHealth = 1f;
    public static float rage;
    public static float accumulatedRage;
    /// <summary>
    /// Starts negative so the first frame, which has no previous stamp, skips the frame-rate line.
    /// </summary>
    private float lastRealtimeSinceStartup = -1f;
    private float m_fps;
    
    void Start() {
    }
    
    /// <summary>
    /// Draws a single bar in a ten-character field at the tenth of value, capped at the last slot:
    /// 0.37 gives n=3, so the bar is the fourth character, and 1.5 gives 15, capped to 9.
    /// </summary>
    private static string FloatToProgressbar(float value) {
        string str = string.Empty;
        int n = (int) (value * 10f);
        n = ((n > 9) ? 9 : n);
        for (int i = 0; i < 10; i++) {
            str = str + ((i == n) ? "|" : " ");
        }
        return str;
    }
    
    void Update() {
        if (text == null) {
            return;
        }
        Profiler.debugOutput.Open();
        text.text = string.Empty;
        if (showFps && lastRealtimeSinceStartup > 0f) {
            float dt = Time.realtimeSinceStartup - lastRealtimeSinceStartup;
            if (dt != 0f) {
                int fps = (int) (1f / dt);
                // Eases the shown rate 3% toward each frame's instant rate, so one slow frame
                // barely moves it.
                m_fps = Mathf.Lerp(m_fps, fps, 0.03f);
            }
            int avgFps = (int) m_fps;
            text.text += avgFps + " " + dt + "\n";
        }
        if (show) {
            string output = string.Empty;
            output = output + "\nRage: " + rage.ToString("00.00") + " " + accumulatedRage.ToString("00.00");
            output = output + " Camera: "+(int)(cameraHealth*100);			
            output = output + "\n\n";
            output += "E Wght Time Time           L A Name\n";
            foreach (AnimationState state in animation) {
                if (state.enabled) {
                    // Folds the time into [0, 2) first, negatives included: -0.5 becomes 1.5,
                    // which Loop then shows as 0.5, and PingPong turns 1.3 into 0.7.
                    float f = state.normalizedTime % 2f;
                    if (f < 0f) {
                        f += 2f;
                    }
                    switch (state.wrapMode) {
                        case WrapMode.Once:
                            f = (state.normalizedTime > 1f) ? 0f : f;
                            break;

                        case WrapMode.Loop:
                            f %= 1f;
                            break;

                        case WrapMode.PingPong:
                            f = (f > 1f) ? (2f - f) : f;
                            break;

                        case WrapMode.ClampForever:
                            f = (state.normalizedTime >= 1f) ? 1f : f;
                            break;
                        default:
                            f %= 1f;
                            break;
                    }
                    // Columns are the enabled flag (always X here, as only enabled states are
                    // listed), weight, folded time, bar, layer right-aligned in three characters,
                    // X for additive blending, then the state name.
                    output +=
                          String.Format("{0} {1:0.00} {2:0.00} <{5}> {3,3:G} {6} {4}\n",
                                        (!state.enabled) ? " " : "X",
                                        state.weight,
          								f,
                                        state.layer,
                                        state.name,
                                        FloatToProgressbar(f),
                                        (state.blendMode != AnimationBlendMode.Additive) ? " " : "X");
                }
            }
            text.text += output;
        }
        Profiler.debugOutput.Close();
        lastRealtimeSinceStartup = Time.realtimeSinceStartup;
    }
}
