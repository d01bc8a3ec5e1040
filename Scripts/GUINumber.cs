/*
 * Renders a short string as a row of quads, each a clone of prefabQuad showing one cell of a
 * character atlas chosen by texture offset. Start builds digitNumber quads leftward from the
 * origin. SetText then writes the string from its last character backward, so createdDigits[0]
 * holds the rightmost character and extra leading characters are dropped.
 */
using System;
using System.Collections;
using UnityEngine;

public class GUINumber : MonoBehaviour {
    public float scale = 1f;
    public float characterSpacing = 1f;
    private ArrayList createdDigits;
    private string lastText;
    public int digitNumber;
    public GameObject prefabQuad;
    private static float symbolUvScaleX = 0.22222222f;
    private static float symbolUvScaleY = 0.22222222f;
    
    void Start() {
        createdDigits = new ArrayList();
        for (int i = 0; i < digitNumber; i++) {
            GameObject digit = (GameObject) Instantiate(prefabQuad, Vector3.zero, Quaternion.identity);
            digit.layer = base.gameObject.layer;
            // Each quad gets its own material copy so changing one quad's texture offset leaves
            // the others unchanged.
            Material material = new Material(digit.renderer.material);
            digit.renderer.material = material;
            digit.transform.parent = base.transform;
            digit.transform.localPosition = new Vector3(-i * characterSpacing, 0f, 0f);
            digit.transform.localScale = Vector3.one * scale;
            createdDigits.Add(digit);
        }
        // lastText is still null here, so the empty string differs from it and every quad is set
        // to the space cell.
        SetText(string.Empty);
    }
    
    public void SetText(string text) {
        if (lastText != text) {
            lastText = text;
            for (int i = 0; i < createdDigits.Count; i++) {
                GameObject go = (GameObject) createdDigits[i];
                // Blanks all quads first, so a shorter text leaves no characters from the previous
                // one.
                PrintChar(go.renderer.material, 32);
            }
            for (int i = 0; (i < text.Length) && (i < createdDigits.Count); i++) {
                char c = text[(text.Length - i) - 1];
                if ((c >= '0') && (c <= '9')) {
                    // Digits become their values 0–9 to match SymbolUvOffset, while ':', '*' and '
                    // ' pass as their character codes.
                    c = (char) (c - '0');
                }
                GameObject digit = (GameObject) createdDigits[i];
                PrintChar(digit.renderer.material, c);
            }
        }
    }

    /// <summary>
    /// Maps a code to a cell in a four-wide grid, rows counted from the top of the texture, and
    /// codes with no case keep cell (0,0), the same as 0. Example: 5 is cell (1,1), giving offset
    /// (0.2222, 1 - 2*0.2222 = 0.5556).
    /// </summary>
    private static Vector2 SymbolUvOffset(int v) {
        Vector2 symbolUv = new Vector2(0,0);
        switch (v) {
            case 0:
                symbolUv = new Vector2(0, 0);
                break;
            case 1:
                symbolUv = new Vector2(1, 0);
                break;
            case 2:
                symbolUv = new Vector2(2, 0);
                break;
            case 3:
                symbolUv = new Vector2(3, 0);
                break;
            case 4:
                symbolUv = new Vector2(0, 1);
                break;
            case 5:
                symbolUv = new Vector2(1, 1);
                break;
            case 6:
                symbolUv = new Vector2(2, 1);
                break;
            case 7:
                symbolUv = new Vector2(3, 1);
                break;
            case 8:
                symbolUv = new Vector2(0, 2);
                break;
            case 9:
                symbolUv = new Vector2(1, 2);
                break;
            case ':':
                symbolUv = new Vector2(2, 2);
                break;
            case '*':
                symbolUv = new Vector2(3, 2);
                break;
            case ' ':
                symbolUv = new Vector2(0, 3);
                break;
        }
        return new Vector2(symbolUv.x * symbolUvScaleX, 1f - (symbolUv.y + 1f) * symbolUvScaleY);
    }

    private static void PrintChar(Material m, int c) {
        m.mainTextureOffset = SymbolUvOffset(c);
        m.mainTextureScale = new Vector2(symbolUvScaleX, symbolUvScaleY);
    }
}
