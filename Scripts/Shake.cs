/*
 * Drives a fading overlay effect. Init clones the prefab in shakeGO, parents it, gives all its
 * renderers one shared material copy and hides it. SetActive shows it, cross-fades one of two
 * clips and resets the fade to full. Update then lowers the alpha each frame and hides the object
 * when the fade reaches zero. Init must run first, as the other methods use the clone and its
 * material.
 */
using System;
using UnityEngine;

[Serializable]
public class Shake {
    public GameObject shakeGO; // having prefab as a parameter
    Material material; // prefab material
    Color initialColor = new Color(1f,1f,1f,1f); // shake's original color
    Blend shakeBlend = new Blend(0.4f,0f); // used for fading shake effect
    
    public void Init(Transform parent) {
        // instantiating new shake game object from prefab
        shakeGO = (GameObject) GameObject.Instantiate(shakeGO);
        // setting this scale and position
        Transform transform = shakeGO.transform;
        // shakeGO now refers to the clone, so later calls act on the instance, not the prefab.
        transform.parent = parent;
        transform.localPosition = new Vector3(0.38f, 0.68f, 5f);
        transform.localScale = Vector3.one * 2.4f;
        transform.localRotation = Quaternion.identity;
        shakeBlend.target = 0f;
        
        Renderer[] renderers = shakeGO.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renderers) {
            if (material == null) {
                // initialization of material from renderer.material (instantiated new renderer's material) 
                material = (Material)GameObject.Instantiate(r.material);
                initialColor = material.color;
            }
            // All renderers share the first renderer's material copy, so one color write fades the
            // whole effect.
            r.material = material;
        }
        if (material == null) {
            Debug.LogError("Material uninitialized");
        }
        shakeGO.SetActiveRecursively(false);
    }
    
    public void SetActive(bool shake, bool shakeMore) {
        if (shake && shakeMore) {
            Debug.LogError("Trying to activate both");
        } else if (!shake && !shakeMore) {
            shakeGO.SetActiveRecursively(false);
        } else {
            if (!shakeGO.active) {
                shakeGO.SetActiveRecursively(true);
            }
            shakeGO.animation.CrossFade(shake ? "Shake1" : "ShakeMore");
            // With speed 0.4 and target 0, a fade from 1 lasts 2.5 seconds.
            shakeBlend.value = 1f;
        }
    }
    
    public void Hide() {
        shakeGO.SetActiveRecursively(false);
    }
    
    public void Update() {
        if (shakeGO.active) {
            shakeBlend.Update();
            if (shakeBlend.finished) {
                shakeGO.SetActiveRecursively(false);
            } else {
                // fading shake by altering alpha
                Color color = initialColor;
                color.a *= shakeBlend.value;
                material.color = color;
            }
        }
    }
}
