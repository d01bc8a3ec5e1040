/*
 * Fades the character in and out and morphs between two characters by swapping shaders on two
 * per-instance materials and animating their _FadeMatrix and _FadeColor. SetVisible, SetCharacter
 * and SetBlink pick a FadeStage and a fadeTime; Update counts fadeTime down into a 0 to 1 factor,
 * writes it to both materials and restores normalShader when a fade-in or morph ends.
 * visibilityAlpha holds the last fade factor outside morphs and is used to resume reversed fades.
 */
using System;
using UnityEngine;
using System.Collections;

public class MaterialBlendController : MonoBehaviour 
{
	enum FadeStage { FadeIn, FadeOut, Morph, Done };
	
	private float fadeTime = 0;
	private const float kFadeTime = 0.2f;
	
    public GameObject arCamera;
    public Shader normalShader;
    public Shader fadeShader;
    public Shader fadeInverseShader;
	public Material character1Material;
	public Material character2Material;
	
	ArrayList character1Renderers = new ArrayList();
	ArrayList character2Renderers = new ArrayList();
	
	FadeStage fadeStage = FadeStage.Done;
	
	bool showCharacter1 = true;
	
	float visibilityAlpha = 0f;
	
	float fadeSpeedFactor = 1.0f;
	
	public bool GetShowCharacter1() { return showCharacter1; }
	
	// Use this for initialization
	void Start () 
	{
		// Copies the materials so shader and colour changes stay on this instance rather than on
		// the shared assets.
		character1Material = (Material) Instantiate(character1Material);
		character2Material = (Material) Instantiate(character2Material);
		
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		foreach (Renderer r in renderers) {
			// Names decide the group: Char_ or Cup go to character 1, Char02_ or Cup02 to
			// character 2; the IK helpers take material 1 but join neither group, so they are
			// never hidden.
			if (r.name.IndexOf("Char_") == 0 || r.name == "Cup") {
				character1Renderers.Add(r);
				r.material = character1Material;
			} else if (r.name.IndexOf("Char02_") == 0 || r.name == "Cup02") {
				character2Renderers.Add(r);
				r.material = character2Material;
			} else if (r.name == "CATRigLArm_IKLookAt" || r.name == "CATRigRArm_IKLookAt" || r.name == "HandsIK" || r.name == "LegsIK") {
				r.material = character1Material;
			} else {	   
				Debug.LogError("Unknown renderer type: " + r.name);
			}
		}
		SetFadeMaterial();
		SetVisible(character2Renderers, false);
		character1Material.SetColor("_FadeColor", new Color(1,1,1,0));
		character2Material.SetColor("_FadeColor", new Color(1,1,1,0));
	}
	
	void SetFadeMaterial()
	{
		SetVisible(character1Renderers, showCharacter1);
		SetVisible(character2Renderers, !showCharacter1);
		character1Material.shader = fadeShader;
		character2Material.shader = fadeShader;
	}
	
	void SetMorphMaterial()
	{
		character1Material.shader = showCharacter1 ? fadeShader : fadeInverseShader;
		character2Material.shader = showCharacter1 ? fadeInverseShader : fadeShader;
		SetVisible(character1Renderers, true);
		SetVisible(character2Renderers, true);
	}
	
	void SetNormalMaterial()
	{
		if (showCharacter1) {
			character1Material.shader = normalShader;
			SetVisible(character1Renderers, true);
			SetVisible(character2Renderers, false);
		} else {
			character2Material.shader = normalShader;
			SetVisible(character1Renderers, false);
			SetVisible(character2Renderers, true);
		}
	}
	
	void SetVisible(ArrayList renderers, bool v)
	{
		foreach (Renderer r in renderers) {
			// Switches the renderer's whole GameObject, not just the renderer.
			r.gameObject.active = v;
		}
	}
	
	public void SetVisible(bool v)	
	{
		Debug.Log("SetVisible: " + v);
		fadeStage = v ? FadeStage.FadeIn : FadeStage.FadeOut;
		SetFadeMaterial();
		// A fade already running goes on from the current visibility instead of restarting.
		if (fadeTime <= 0) {
			fadeTime = kFadeTime;
		} else {
			// E.g. reversing a fade-out at alpha 0.3 gives 0.2 * 0.7 = 0.14, and Update's first
			// factor is 1 - 0.14/0.2 = 0.3.
			fadeTime = kFadeTime * (v ? 1f - visibilityAlpha : visibilityAlpha);
		}
		fadeSpeedFactor = 1f;
	}
	
	public void SetCharacter(bool character1)
	{
		Debug.Log("SetCharacter: " + character1);
		// While fading out or invisible only the flag changes, shown on the next fade-in;
		// otherwise a morph runs at speed 0.13, about 0.2/0.13 = 1.5 seconds.
		if (fadeStage == FadeStage.FadeOut || visibilityAlpha == 0f) {
			showCharacter1 = character1;
		} else if (showCharacter1 != character1) {
			if (visibilityAlpha != 1f) {
			    Debug.LogError("Can morph only when characters are fully visible");
			}
			showCharacter1 = character1;
            SetMorphMaterial();
			fadeStage = FadeStage.Morph;
			fadeTime = kFadeTime;
			fadeSpeedFactor = 0.13f;
		}
	}
	
	public void SetBlink()
	{
		Debug.Log("SetBlink: ");
		if (fadeStage != FadeStage.Done || visibilityAlpha == 0) {
			return;
		}
		Debug.Log("SetBlink-continue");
		fadeStage = FadeStage.Morph;
        SetMorphMaterial();
		// A blink starts two thirds through and lasts 0.0667/0.2, about 0.33 seconds, without
		// changing the shown character.
		fadeTime = kFadeTime/3;
		fadeSpeedFactor = kFadeTime;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (fadeStage != FadeStage.Done) {
			fadeTime -= Time.deltaTime * fadeSpeedFactor;
			float factor = Mathf.Clamp(fadeTime/kFadeTime, 0f, 1f);
			// Fade-out runs the factor from 1 to 0, fade-in and morph from 0 to 1.
			if (fadeStage == FadeStage.FadeIn || fadeStage == FadeStage.Morph) {
				factor = 1.0f - factor;
			}
			Matrix4x4 offsetMatrix = Matrix4x4.identity;
			offsetMatrix.m00 = offsetMatrix.m11 = 1;
			
			// The world-space offset is factor*4 and factor*0.75 divided by the speed, e.g. 4 and
			// 0.75 at full factor and speed 1.
			offsetMatrix.m03 = factor * 8f/2f/fadeSpeedFactor;
			offsetMatrix.m13 = factor * 1.5f/2f/fadeSpeedFactor;
			
			Matrix4x4 newFadeMatrix = offsetMatrix * arCamera.camera.cameraToWorldMatrix;
			character1Material.SetMatrix("_FadeMatrix", newFadeMatrix);
			character1Material.SetColor("_FadeColor", new Color(1,1,1,factor));
			
			character2Material.SetMatrix("_FadeMatrix", newFadeMatrix);
			character2Material.SetColor("_FadeColor", new Color(1,1,1,factor));
			if (fadeStage != FadeStage.Morph) {
				visibilityAlpha = factor;
			}
			if (fadeTime <= 0) {
				if (fadeStage == FadeStage.FadeIn || fadeStage == FadeStage.Morph) {
					SetNormalMaterial();
					visibilityAlpha = 1f;
				}
				fadeStage = FadeStage.Done;
			}
		}
		if (UnityEngine.Application.isEditor) {
			if (Input.GetKeyDown("y")) {
				SetCharacter(!showCharacter1);
			}
		}
	}
	
	public float GetVisibilityAlpha()
	{
		return visibilityAlpha;
	}
	
    public float GetMorphFactor()
    {
		if (fadeStage != FadeStage.Morph) {
			return 0f;
		}
		return character1Material.GetColor("_FadeColor").a;
	}
}
