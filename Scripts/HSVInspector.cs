/*
 * Redirects all scene cameras into a 480x320 render texture, shows that texture on a plane through
 * the HSVInspector shader, and views the plane with its own orthographic camera. Holding h, s, v
 * or n sets the shader's _Mode to 0–3, and l toggles scene materials between the Lightmapped and
 * Textured shaders.
 */
using System;
using UnityEngine;

public class HSVInspector : MonoBehaviour {
    private int mode;
    private Material renderTargetMaterial;
    private GameObject plane;
    private bool lightmapsOn = true;
    
    void Start() {
        RenderTexture texture = new RenderTexture(480, 320, 24);
        texture.name = "_ColorTexture";
        // Cameras are gathered before the display camera exists, so only the scene cameras draw
        // into the texture.
        UnityEngine.Object[] cameras = UnityEngine.Object.FindObjectsOfType(typeof(Camera));
        foreach (UnityEngine.Object cameraObject in cameras) {
            Camera camera = (Camera) cameraObject;
            camera.targetTexture = texture;
        }
        this.renderTargetMaterial = new Material(Shader.Find("HSVInspector"));
        this.renderTargetMaterial.mainTexture = texture;
        float planeHeight = 10f;
        int layer = 30;
        this.plane = GameObject.CreatePrimitive(PrimitiveType.Plane);
        this.plane.name = "_ColorPlane";
        this.plane.renderer.material = this.renderTargetMaterial;
        this.plane.layer = layer;
        this.plane.transform.localPosition = new Vector3(0f, 0f, 10f);
        // The built-in plane is 10 units square, so this gives 15 by 10 units, matching the
        // texture's 480:320 aspect. orthographicSize 5 is half the plane height, so the plane
        // fills the view vertically.
        this.plane.transform.localScale = new Vector3(((planeHeight * texture.width) / texture.height) / 10f, 1f, planeHeight / 10f);
        this.plane.transform.localEulerAngles = new Vector3(90f, 180f, 0f);
        GameObject colorCameraObject = new GameObject();
        colorCameraObject.name = "_ColorCamera";
        colorCameraObject.AddComponent(typeof(Camera));
        Camera colorCamera = colorCameraObject.camera;
        colorCamera.name = "_ColorCamera";
        // Only layer 30, which holds the plane, is visible to this camera.
        colorCamera.cullingMask = 1 << layer;
        colorCamera.orthographic = true;
        colorCamera.orthographicSize = planeHeight / 2f;
    }
    
    private void SetMode(int m) {
        this.mode = m;
        this.renderTargetMaterial.SetFloat("_Mode", this.mode);
        this.plane.renderer.material.SetFloat("_Mode", this.mode);
    }
    
    void Update() {
        if (Input.GetKey("h")) {
            this.SetMode(0);
        } else if (Input.GetKey("s")) {
            this.SetMode(1);
        } else if (Input.GetKey("v")) {
            this.SetMode(2);
        } else if (Input.GetKey("n")) {
            this.SetMode(3);
        }

        if (Input.GetKeyDown("l")) {
            lightmapsOn = !lightmapsOn;
        }		

        // Runs every frame over all renderers, so objects added later are switched too, and only
        // materials using the other shader change.
        Shader newShader = Shader.Find(lightmapsOn ? "Lightmapped" : "Textured");
        string oldShaderName = lightmapsOn ? "Textured" : "Lightmapped";
        var renderers = FindObjectsOfType(typeof(Renderer));
        foreach (UnityEngine.Object o in renderers) {
            Renderer renderer = (Renderer) o;
            if (renderer.material.shader.name == oldShaderName) {
                renderer.material.shader = newShader;
            }
        }
    }
}
