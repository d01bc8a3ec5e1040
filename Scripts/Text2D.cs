using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Builds a quad mesh for text from a font config and an atlas material. It runs in edit mode too,
/// so the text shows in the editor.
/// </summary>
[ExecuteInEditMode]
public class Text2D : MonoBehaviour {
    public float fontSize = 1f;
    public eHorizontalAlignment horizontalAlignment = eHorizontalAlignment.Center;
    public eVerticalAlignment verticalAlignment = eVerticalAlignment.Center;
    public TextAsset fontConfig;
    public Material material;
    public float charSpacing;
    private Mesh mesh;
    private int firstChar;
    private int lastChar;
    private Char[] chars;
    private float spaceSize;
    private float lineSpacing;
    private float borderSize;
    private float lineSize;
    private string text_;
    
    /// <summary>
    /// First line is "firstChar lastChar". Then there is one line per code in that range, whose
    /// fields 1-5 are atlas x, y, width, height and y offset in pixels. The last line is lineSize,
    /// lineSpacing, spaceSize and borderSize. Split with no separators splits on whitespace.
    /// </summary>
    private void ReadConfig() {
        Texture mainTexture = material.mainTexture;
        float width = mainTexture.width;
        float height = mainTexture.height;
        StringReader reader = new StringReader(fontConfig.text);
        string str = reader.ReadLine();
        string[] strArray = str.Split(new char[0]);
        this.firstChar = int.Parse(strArray[0]);
        this.lastChar = int.Parse(strArray[1]);
        // num3 turns atlas pixels into local units. fontSize 1 on a 512-wide texture makes a
        // 32-pixel glyph 0.0625 units.
        float num3 = fontSize / width;
        this.chars = new Char[(this.lastChar - this.firstChar) + 1];
        for (int i = 0; i < this.chars.Length; i++) {
            str = reader.ReadLine();
            strArray = str.Split(new char[0]);
            float x = int.Parse(strArray[1]);
            float y = int.Parse(strArray[2]);
            float num6 = int.Parse(strArray[3]);
            float num7 = int.Parse(strArray[4]);
            float num8 = int.Parse(strArray[5]);
            Char character = new Char {
                width = num6 * num3, 
                vertices = new Vector3[] { new Vector3(0f, num8, 0f), new Vector3(num6, num8, 0f), new Vector3(num6, num8 + num7, 0f), new Vector3(0f, num8 + num7, 0f) }, 
                uvs = new Vector2[] { new Vector2(x, y), new Vector2(x + num6, y), new Vector2(x + num6, y + num7), new Vector2(x, y + num7) }
            };
            for (int j = 0; j < 4; j++) {
                character.vertices[j] *= num3;
                character.uvs[j].x /= width;
                character.uvs[j].y /= height;
            }
            this.chars[i] = character;
        }
        str = reader.ReadLine();
        strArray = str.Split(new char[0]);
        this.lineSize = int.Parse(strArray[0]) * num3;
        this.lineSpacing = int.Parse(strArray[1]) * num3;
        this.spaceSize = int.Parse(strArray[2]) * num3;
        this.borderSize = int.Parse(strArray[3]) * num3;
    }
    
    private void Awake() {
        this.TryInit();
    }
    
    public string text {
        get {
            return this.text_;
        }
        set {
            this.SetText(value);
        }
    }
    
    private void SetText(string str) {
        if (text_ != str) {
            this.text_ = str;
            // a counts lines and c counts glyphs that need quads. Spaces and newlines get no
            // vertices.
            int a = 1;
            int c = 0;
            for (int i = 0; i < this.text_.Length; i++) {
                char ch = this.text_[i];
            	if (ch == '\n') {
            		a++;
            	} else if (ch != ' ') {
                    c++;
                }
            }
            if (this.mesh == null) {
                this.TryInit();
            }
            this.mesh.Clear();
            ArrayList list = new ArrayList();
            int num4 = c * 4;
            Vector3[] vertices = new Vector3[num4];
            Vector2[] uv = new Vector2[num4];
            float num5 = 0f;
            // y is the bottom of the first line. Top puts that line's top at 0, and Center raises
            // it by half the block height. For example, 3 lines with lineSize 1 and spacing 0.2
            // give y = -1 + 1.6 = 0.6.
            float y = -this.lineSize;
            if (this.verticalAlignment == eVerticalAlignment.Center) {
                y += ((this.lineSize * a) + (this.lineSpacing * (a - 1))) / 2f;
            } else if (this.verticalAlignment == eVerticalAlignment.Bottom) {
                y += ((this.lineSize * a) + (this.lineSpacing * (a - 1)));
            }
            bool flag = true;
            int num6 = 0;
            for (int j = 0; j < this.text.Length; j++) {
                char ch2 = this.text[j];
                if (ch2 == ' ') {
                    num5 += this.spaceSize;
                } else if (ch2 == '\n') {
                    // A Line records the pen width and the last vertex written, so alignment can
                    // shift its vertices. An empty line repeats the previous lastVertex and so
                    // covers no vertices.
                    list.Add(new Line(num5, num6 - 1));
                    y -= this.lineSize + this.lineSpacing;
                    num5 = 0f;
                    flag = true;
                } else {
                    // borderSize is taken off both sides of each glyph so atlas padding does not
                    // widen the text. charSpacing goes only between glyphs on the same line, and
                    // flag marks the line start.
                    num5 -= this.borderSize;
                    if (!flag) {
                        num5 += this.charSpacing;
                    } else {
                        flag = false;
                    }
                    int index = Convert.ToInt32(ch2);
                    if ((index < this.firstChar) || (index > this.lastChar)) {
                        Debug.LogError("Unknown sysmbol: " + ch2);
                        return;
                    }
                    index -= this.firstChar;
                    Char ch3 = this.chars[index];
                    for (int k = 0; k < 4; k++) {
                        vertices[num6 + k] = ch3.vertices[k];
                        vertices[num6 + k].x += num5;
                        vertices[num6 + k].y += y;
                        uv[num6 + k] = ch3.uvs[k];
                    }
                    num6 += 4;
                    num5 += ch3.width - this.borderSize;
                }
            }
            list.Add(new Line(num5, num6 - 1));
            // Right shifts each line left by its full width, and Center by half of it.
            if (this.horizontalAlignment != eHorizontalAlignment.Left) {
                int num8 = 0;
                foreach (Line line in list) {
                    float num9 = line.width;
                    if (this.horizontalAlignment == eHorizontalAlignment.Center) {
                        num9 /= 2f;
                    }
                    // Covers the vertices from the end of the previous line up to this line's
                    // lastVertex.
                    for (int m = num8; m <= line.lastVertex; m++) {
                        vertices[m].x -= num9;
                    }
                    num8 = line.lastVertex + 1;
                }
            }
            this.mesh.vertices = vertices;
            this.mesh.uv = uv;
            // Each quad has corners bottom-left, bottom-right, top-right and top-left. Its two
            // triangles index 0-2-1 and 2-0-3.
            int num10 = c * 6;
            int[] triangles = new int[num10];
            for (int i = 0; i < c; i++) {
                int num12 = i * 4;
                int num13 = i * 6;
                triangles[num13] = num12;
                triangles[num13 + 1] = num12 + 2;
                triangles[num13 + 2] = num12 + 1;
                triangles[num13 + 3] = num12 + 2;
                triangles[num13 + 4] = num12;
                triangles[num13 + 5] = num12 + 3;
            }
            this.mesh.triangles = triangles;
        }
    }
    
    private void TryInit() {
        if ((this.fontConfig == null) || (this.material == null)) {
            return;
        }
        // Adds whichever renderer parts are missing, so the component works on a bare object.
        if (!base.gameObject.GetComponent<MeshFilter>()) {
            base.gameObject.AddComponent<MeshFilter>();
        }
        if (!base.gameObject.GetComponent<MeshRenderer>()) {
            base.gameObject.AddComponent<MeshRenderer>();
        }
        // An existing shared mesh is reused and overwritten in place.
        Mesh sharedMesh = base.GetComponent<MeshFilter>().sharedMesh;
        if (sharedMesh == null) {
            base.GetComponent<MeshFilter>().sharedMesh = this.mesh = new Mesh();
        } else {
            this.mesh = sharedMesh;
        }
        base.renderer.material = this.material;
        // Reads the config after the material is assigned, because ReadConfig reads its texture
        // size.
        this.ReadConfig();
    }
    
    private struct Char {
        public float width;
        public Vector2[] uvs;
        public Vector3[] vertices;
    }
    
    private struct Line {
        public float width;
        public int lastVertex;
        public Line(float width_, int lastVertex_) {
            this.width = width_;
            this.lastVertex = lastVertex_;
        }
    }
    
    public enum eHorizontalAlignment {
        Left,
        Center,
        Right
    }
    
    public enum eVerticalAlignment {
        Top,
        Center,
        Bottom
    }
}
