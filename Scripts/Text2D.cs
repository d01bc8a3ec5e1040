/*
 * Builds a mesh of textured quads that spells text using a bitmap font, where fontConfig lists
 * glyph rectangles in the atlas texture of material. TryInit runs on Awake (also in the editor) or
 * on the first SetText. It ensures a MeshFilter and MeshRenderer, reuses or creates the mesh,
 * assigns the material and calls ReadConfig to precompute per-glyph quads and UVs. Setting text
 * rebuilds vertices, UVs and triangles only when the string changes, laying glyphs out line by
 * line and then shifting each line for the chosen alignment.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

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
    /// The config is whitespace-separated. Its first line holds the first and last character codes.
    /// Then comes one line per code with x, y, width, height and vertical offset in fields 1–5
    /// (field 0 is not read). The last line holds line height, line spacing, space width and border
    /// size, all in pixels.
    /// </summary>
    private void ReadConfig() {
        Texture mainTexture = material.mainTexture;
        float width = mainTexture.width;
        float height = mainTexture.height;
        StringReader reader = new StringReader(fontConfig.text);
        string str = reader.ReadLine();
        // Split with an empty separator array splits on whitespace.
        string[] strArray = str.Split(new char[0]);
        this.firstChar = int.Parse(strArray[0]);
        this.lastChar = int.Parse(strArray[1]);
        // pixelSize turns atlas pixels into local units. fontSize 1 on a 512-wide texture makes a
        // 32-pixel glyph 0.0625 units.
        float pixelSize = fontSize / width;
        // Holds one entry per code from firstChar to lastChar inclusive, and SetText indexes it by
        // code minus firstChar.
        this.chars = new Char[(this.lastChar - this.firstChar) + 1];
        for (int i = 0; i < this.chars.Length; i++) {
            str = reader.ReadLine();
            strArray = str.Split(new char[0]);
            float x = int.Parse(strArray[1]);
            float y = int.Parse(strArray[2]);
            float glyphWidth = int.Parse(strArray[3]);
            float glyphHeight = int.Parse(strArray[4]);
            float glyphOffsetY = int.Parse(strArray[5]);
            Char character = new Char {
                width = glyphWidth * pixelSize, 
                vertices = new Vector3[] { new Vector3(0f, glyphOffsetY, 0f), new Vector3(glyphWidth, glyphOffsetY, 0f), new Vector3(glyphWidth, glyphOffsetY + glyphHeight, 0f), new Vector3(0f, glyphOffsetY + glyphHeight, 0f) }, 
                uvs = new Vector2[] { new Vector2(x, y), new Vector2(x + glyphWidth, y), new Vector2(x + glyphWidth, y + glyphHeight), new Vector2(x, y + glyphHeight) }
            };
            for (int j = 0; j < 4; j++) {
                // Positions become local units and UVs become 0–1 fractions: a glyph at x=64 with
                // width 32 on a 512x256 atlas spans u 0.125 to 0.1875.
                character.vertices[j] *= pixelSize;
                character.uvs[j].x /= width;
                character.uvs[j].y /= height;
            }
            this.chars[i] = character;
        }
        str = reader.ReadLine();
        strArray = str.Split(new char[0]);
        this.lineSize = int.Parse(strArray[0]) * pixelSize;
        this.lineSpacing = int.Parse(strArray[1]) * pixelSize;
        this.spaceSize = int.Parse(strArray[2]) * pixelSize;
        this.borderSize = int.Parse(strArray[3]) * pixelSize;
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
            // Spaces and newlines get no vertices, so only other glyphs are counted for quads.
            int lineCount = 1;
            int glyphCount = 0;
            for (int i = 0; i < this.text_.Length; i++) {
                char ch = this.text_[i];
            	if (ch == '\n') {
            		lineCount++;
            	} else if (ch != ' ') {
                    glyphCount++;
                }
            }
            // Covers the case where Awake's TryInit returned early because fontConfig or material
            // was unset.
            if (this.mesh == null) {
                this.TryInit();
            }
            this.mesh.Clear();
            ArrayList list = new ArrayList();
            int vertexCount = glyphCount * 4;
            Vector3[] vertices = new Vector3[vertexCount];
            Vector2[] uv = new Vector2[vertexCount];
            float penX = 0f;
            // y is the bottom of the first line. Top puts it one line height below the origin, and
            // Center and Bottom raise it by half or all of the block height. Example: lineSize 1,
            // lineSpacing 0.5 and two lines give a height of 2.5, so y is -1, 0.25 or 1.5.
            float y = -this.lineSize;
            if (this.verticalAlignment == eVerticalAlignment.Center) {
                y += ((this.lineSize * lineCount) + (this.lineSpacing * (lineCount - 1))) / 2f;
            } else if (this.verticalAlignment == eVerticalAlignment.Bottom) {
                y += ((this.lineSize * lineCount) + (this.lineSpacing * (lineCount - 1)));
            }
            bool lineStart = true;
            int vertexIndex = 0;
            for (int j = 0; j < this.text.Length; j++) {
                char ch = this.text[j];
                if (ch == ' ') {
                    penX += this.spaceSize;
                } else if (ch == '\n') {
                    // Records the finished line's pen width and the index of its last vertex. A
                    // line with no glyphs repeats the previous index, so the alignment pass shifts
                    // nothing for it.
                    list.Add(new Line(penX, vertexIndex - 1));
                    y -= this.lineSize + this.lineSpacing;
                    penX = 0f;
                    lineStart = true;
                } else {
                    // borderSize is taken off both sides of each glyph so atlas padding does not
                    // widen the text. charSpacing goes only between glyphs on the same line.
                    penX -= this.borderSize;
                    if (!lineStart) {
                        penX += this.charSpacing;
                    } else {
                        lineStart = false;
                    }
                    int index = Convert.ToInt32(ch);
                    if ((index < this.firstChar) || (index > this.lastChar)) {
                        Debug.LogError("Unknown sysmbol: " + ch);
                        return;
                    }
                    index -= this.firstChar;
                    Char glyph = this.chars[index];
                    for (int k = 0; k < 4; k++) {
                        vertices[vertexIndex + k] = glyph.vertices[k];
                        vertices[vertexIndex + k].x += penX;
                        vertices[vertexIndex + k].y += y;
                        uv[vertexIndex + k] = glyph.uvs[k];
                    }
                    vertexIndex += 4;
                    penX += glyph.width - this.borderSize;
                }
            }
            list.Add(new Line(penX, vertexIndex - 1));
            if (this.horizontalAlignment != eHorizontalAlignment.Left) {
                int firstVertex = 0;
                foreach (Line line in list) {
                    float shift = line.width;
                    if (this.horizontalAlignment == eHorizontalAlignment.Center) {
                        shift /= 2f;
                    }
                    for (int m = firstVertex; m <= line.lastVertex; m++) {
                        vertices[m].x -= shift;
                    }
                    firstVertex = line.lastVertex + 1;
                }
            }
            // Vertices and UVs are assigned before triangles, since the mesh was cleared and
            // triangle indices must refer to existing vertices.
            this.mesh.vertices = vertices;
            this.mesh.uv = uv;
            int[] triangles = new int[glyphCount * 6];
            // Each quad's corners run bottom-left, bottom-right, top-right, top-left, and both
            // triangles share the bottom-left to top-right diagonal with the same winding.
            for (int i = 0; i < glyphCount; i++) {
                int vertex = i * 4;
                int triangle = i * 6;
                triangles[triangle] = vertex;
                triangles[triangle + 1] = vertex + 2;
                triangles[triangle + 2] = vertex + 1;
                triangles[triangle + 3] = vertex + 2;
                triangles[triangle + 4] = vertex;
                triangles[triangle + 5] = vertex + 3;
            }
            this.mesh.triangles = triangles;
        }
    }
    
    private void TryInit() {
        if ((this.fontConfig == null) || (this.material == null)) {
            return;
        }
        if (!base.gameObject.GetComponent<MeshFilter>()) {
            base.gameObject.AddComponent<MeshFilter>();
        }
        if (!base.gameObject.GetComponent<MeshRenderer>()) {
            base.gameObject.AddComponent<MeshRenderer>();
        }
        Mesh sharedMesh = base.GetComponent<MeshFilter>().sharedMesh;
        if (sharedMesh == null) {
            // A new mesh is stored both in the filter and in this.mesh, so later rebuilds edit the
            // displayed mesh directly, while an existing shared mesh is reused and overwritten in
            // place.
            base.GetComponent<MeshFilter>().sharedMesh = this.mesh = new Mesh();
        } else {
            this.mesh = sharedMesh;
        }
        base.renderer.material = this.material;
        this.ReadConfig();
    }
    
    private struct Char {
        public float width;
        public Vector2[] uvs;
        public Vector3[] vertices;
    }
    
    /// <summary>
    /// width is the pen position at the line's end, and lastVertex is the index of that line's
    /// final vertex.
    /// </summary>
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
