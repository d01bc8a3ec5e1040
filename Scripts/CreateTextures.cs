/*
 * Builds 256x256 lighting gradient textures on the CPU, one pixel at a time, from the ambient and
 * light colours. Start creates the texture and binds it to the material's "_Reflection" slot. Each
 * frame, Update compares the current inputs with the last ones it used and, only when something
 * changed, refills the texture with one of six FillLight variants and uploads it. Save instead
 * writes variants one to five to PNG files through FontRenderer.
 */
using System;
[System.Serializable]
public partial class CreateTextures : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// The old values start as yellow and -1, which differ from the black and white defaults, so
    /// the first Update always generates a texture.
    /// </summary>
    public CreateTextures () {
        this.lightAmbient = UnityEngine.Color.black;
        this.lightColor = UnityEngine.Color.white;
        this.oldLightAmbient = UnityEngine.Color.yellow;
        this.oldLightColor = UnityEngine.Color.yellow;
        this.oldLightType = -1;
    }
    
    /// <summary>
    /// Each pixel sums three terms: ambient scaled by 0.75, a horizontal ramp lx tinted by
    /// lightColor, and a highlight ly near the top row. The first two have alpha 0, so alpha comes
    /// from ly alone. At x=128 of 256, lx = sin(pi/4)*0.5 ≈ 0.354. At z=255, ly ≈ 0.25, but at
    /// z=128 it is 0.7071^24*0.25 ≈ 0.00006.
    /// </summary>
    public virtual void FillLight1 (UnityEngine.Texture2D tex) {
        for (int z = 0; z < tex.height; z++) {
            for (int x = 0; x < tex.width; x++) {
                float width = tex.width;
                float height = tex.height;
                var rx = x / width;
                var ry = z / height;
                var lx = UnityEngine.Mathf.Sin(rx * UnityEngine.Mathf.PI / 2.0f) * 0.5f;
                var ly = UnityEngine.Mathf.Pow(UnityEngine.Mathf.Sin(ry * UnityEngine.Mathf.PI / 2.0f), 24.0f) * 0.25f;
                tex.SetPixel(x, z, this.lightAmbient * 0.75f * new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.0f) + this.lightColor * new UnityEngine.Color(lx, lx, lx, 0.0f) + new UnityEngine.Color(ly, ly, ly, ly));
            }
        }
    }
    
    /// <summary>
    /// Same as FillLight1, but rx is mirrored so the ramp peaks at the left edge (x=0 gives
    /// lx=0.5). The power of 64 confines the top highlight to fewer rows.
    /// </summary>
    public virtual void FillLight2 (UnityEngine.Texture2D tex) {
        for (int z = 0; z < tex.height; z++) {
            for (int x = 0; x < tex.width; x++) {
                float width = tex.width;
                float height = tex.height;
                var rx = 1.0f - x / width;
                var ry = z / height;
                var lx = UnityEngine.Mathf.Sin(rx * UnityEngine.Mathf.PI / 2.0f) * 0.5f;
                var ly = UnityEngine.Mathf.Pow(UnityEngine.Mathf.Sin(ry * UnityEngine.Mathf.PI / 2.0f), 64.0f) * 0.15f;
                tex.SetPixel(x, z, this.lightAmbient * 0.75f * new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.0f) + this.lightColor * new UnityEngine.Color(lx, lx, lx, 0.0f) + new UnityEngine.Color(ly, ly, ly, ly));
            }
        }
    }
    
    public virtual void FillLight3 (UnityEngine.Texture2D tex) {
        for (int z = 0; z < tex.height; z++) {
            for (int x = 0; x < tex.width; x++) {
                float width = tex.width;
                float height = tex.height;
                var rx = 1.0f - x / width;
                var ry = z / height;
                // The power of 16 makes the ramp fall off quickly away from the left edge instead
                // of following a plain sine.
                var lx = UnityEngine.Mathf.Pow(UnityEngine.Mathf.Sin(rx * UnityEngine.Mathf.PI / 2.0f), 16.0f) * 0.5f;
                var ly = UnityEngine.Mathf.Pow(UnityEngine.Mathf.Sin(ry * UnityEngine.Mathf.PI / 2.0f), 32.0f) * 0.1f;
                tex.SetPixel(x, z, this.lightAmbient * 0.75f * new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.0f) + this.lightColor * new UnityEngine.Color(lx, lx, lx, 0.0f) + new UnityEngine.Color(ly, ly, ly, ly));
            }
        }
    }
    
    public virtual void FillLight4 (UnityEngine.Texture2D tex) {
        for (int z = 0; z < tex.height; z++) {
            for (int x = 0; x < tex.width; x++) {
                float width = tex.width;
                float height = tex.height;
                var rx = x / width;
                // ry is flipped, so the highlight sits along the bottom row rather than the top.
                var ry = 1.0f - z / height;
                var lx = UnityEngine.Mathf.Pow(UnityEngine.Mathf.Sin(rx * UnityEngine.Mathf.PI / 2.0f), 1.0f) * 0.2f;
                var ly = UnityEngine.Mathf.Pow(UnityEngine.Mathf.Sin(ry * UnityEngine.Mathf.PI / 2.0f), 32.0f) * 0.5f;
                tex.SetPixel(x, z, this.lightAmbient * 0.9f * new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.0f) + this.lightColor * new UnityEngine.Color(lx, lx, lx, 0.0f) + new UnityEngine.Color(ly, ly, ly, ly));
            }
        }
    }
    
    public virtual void FillLight5 (UnityEngine.Texture2D tex) {
        for (int z = 0; z < tex.height; z++) {
            for (int x = 0; x < tex.width; x++) {
                float width = tex.width;
                float height = tex.height;
                // rx rises from 0 to 1 near 0.4 of the width, then falls, and turns negative past
                // 0.8 of the width. At x=255 of 256, rx ≈ -0.70 and lx ≈ -0.62, so lightColor is
                // subtracted in the rightmost columns.
                var rx = UnityEngine.Mathf.Sin(3.926991f * x / width);
                var ry = z / height;
                var lx = UnityEngine.Mathf.Pow(UnityEngine.Mathf.Sin(rx * UnityEngine.Mathf.PI / 2.0f), 1.0f) * 0.7f;
                var ly = UnityEngine.Mathf.Pow(UnityEngine.Mathf.Sin(ry * UnityEngine.Mathf.PI / 2.0f), 32.0f) * 0.3f;
                tex.SetPixel(x, z, this.lightAmbient * 0.1f * new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.0f) + this.lightColor * new UnityEngine.Color(lx, lx, lx, 0.0f) + new UnityEngine.Color(ly, ly, ly, ly));
            }
        }
    }
    
    public virtual void FillLight6 (UnityEngine.Texture2D tex) {
        for (int z = 0; z < tex.height; z++) {
            for (int x = 0; x < tex.width; x++) {
                float width = tex.width;
                float height = tex.height;
                var rx = UnityEngine.Mathf.Sin(3.926991f * x / width);
                var ry = z / height;
                var lx = UnityEngine.Mathf.Pow(UnityEngine.Mathf.Sin(rx * UnityEngine.Mathf.PI / 2.0f), 1.0f) * 0.7f;
                // Identical to FillLight5 except for a sharper, full-strength highlight whose
                // alpha approaches 1 on the top row.
                var ly = UnityEngine.Mathf.Pow(UnityEngine.Mathf.Sin(ry * UnityEngine.Mathf.PI / 2.0f), 128.0f) * 1.0f;
                tex.SetPixel(x, z, this.lightAmbient * 0.1f * new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.0f) + this.lightColor * new UnityEngine.Color(lx, lx, lx, 0.0f) + new UnityEngine.Color(ly, ly, ly, ly));
            }
        }
    }
    
    /// <summary>
    /// Reuses one texture for all files. This works because every fill writes every pixel, so
    /// nothing from the previous variant survives.
    /// </summary>
    public virtual void Save () {
        var tex = new UnityEngine.Texture2D(256, 256, UnityEngine.TextureFormat.ARGB32, false);
        this.FillLight1(tex);
        FontRenderer.WriteTextureToFile(tex, "/../LightTex1.png");
        this.FillLight2(tex);
        FontRenderer.WriteTextureToFile(tex, "/../LightTex2.png");
        this.FillLight3(tex);
        FontRenderer.WriteTextureToFile(tex, "/../LightTex3.png");
        this.FillLight4(tex);
        FontRenderer.WriteTextureToFile(tex, "/../LightTex4.png");
        this.FillLight5(tex);
        FontRenderer.WriteTextureToFile(tex, "/../LightTex5.png");
        UnityEngine.Debug.Log("Done");
    }
    
    public virtual void Start () {
        // Update fills this texture, so it must exist before the first Update; Unity runs Start
        // before that.
        this.texture = new UnityEngine.Texture2D(256, 256, UnityEngine.TextureFormat.ARGB32, false);
        this.material.SetTexture("_Reflection", this.texture);
    }
    
    public virtual void Update () {
        if (this.lightAmbient != this.oldLightAmbient || this.lightColor != this.oldLightColor || this.lightType != this.oldLightType) {
            UnityEngine.Debug.Log("Generating");
            this.oldLightAmbient = this.lightAmbient;
            this.oldLightColor = this.lightColor;
            this.oldLightType = this.lightType;
            // Values wrap, so lightType 7 gives key 1 and FillLight2. A negative lightType gives a
            // negative remainder in C#, which matches no branch.
            var key = this.lightType % 6;
            if (key == 0) {
                this.FillLight1(this.texture);
            }
            else if (key == 1) {
                this.FillLight2(this.texture);
            }
            else if (key == 2) {
                this.FillLight3(this.texture);
            }
            else if (key == 3) {
                this.FillLight4(this.texture);
            }
            else if (key == 4) {
                this.FillLight5(this.texture);
            }
            else if (key == 5) {
                this.FillLight6(this.texture);
            }
            // SetPixel only changes the CPU copy. Apply uploads it so the material shows the new
            // pixels.
            this.texture.Apply();
        }
    }
    
    public virtual void Main () { }
}
