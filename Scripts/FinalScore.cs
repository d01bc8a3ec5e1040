/*
 * Builds and runs the end-of-game score screen while ordinary game time is frozen. The constructor
 * sets `Time.timeScale` to zero and clones the prefab under the camera. It then fills in the
 * screenshot pictures, the total, a list of achievements and rows of stars. `Update` must be
 * called every frame by its owner. It steps the Start, Finish and picture clips by hand with real
 * elapsed time, scrolls the achievement list, zooms a picture when it is tapped, and reloads the
 * "Game" level once the Finish clip has run to its end. `PlayFinish` is reached from the button or
 * Back and starts that closing sequence.
 */
using UnityEngine;
using System.Collections;

public class FinalScore
{
	private Camera camera;
	/// <summary>
	/// Drives a picture clip's normalizedTime while it is zoomed in: target 1 zooms in, target 0
	/// zooms back out.
	/// </summary>
	private Blend animationBlend = new Blend(1.5f, 0f);
	/// <summary>
	/// Holds the achievement scroll offset; `Update` reaches its target with a speed that depends
	/// on the distance.
	/// </summary>
	private Blend achievementsOffsetBlend = new Blend(0.1f, 0f);
	GameObject finalScore;
	Transform[] pictures;
	Transform button;
	Transform foreground;
	AnimationState pictureAnimation;
    /// <summary>
    /// Screen Y where the current drag started, or -1 when the press did not start a drag.
    /// </summary>
    float dragPosY0 = -1.0f;
    /// <summary>
    /// Scroll target at the start of the drag, so each drag adds to where the previous one left
    /// off.
    /// </summary>
    float achievementsOffsetBlendTarget0;
	
	ArrayList scrollables;
	float maxAchievementsOffset;
	
	/// <summary>
	/// A negative value marks the first `Update`, which only records the clock.
	/// </summary>
	float lastRealtimeSinceStartup = -1.0f;
	
	public FinalScore(Transform parent, GameObject finalScorePrefab, Score score, Texture2D[] textures, ArrayList stars, Text2D textPrefab)
	{
		// Freezing time stops the game behind the screen, so all animation here is stepped with
		// realtimeSinceStartup instead.
		Time.timeScale = 0;
		
		camera = parent.camera;
		
		finalScore = (GameObject)GameObject.Instantiate(finalScorePrefab);
		Transform finalScoreTransform = finalScore.transform;
		finalScoreTransform.parent = parent;
		finalScoreTransform.localScale = Vector3.one * 2.0f;
		finalScoreTransform.localPosition = new Vector3(0,0,2);
		
		// The second and third slots are swapped, so textures[1] goes to Picture02 and textures[2]
		// to Picture01.
		pictures = new Transform[] 
		{ 	finalScoreTransform.Find("Picture00"),
			finalScoreTransform.Find("Picture02"), 
			finalScoreTransform.Find("Picture01") 
		};
		
		for(int iPicture=0; iPicture<3; iPicture++)
		{
			Material mat;
			
			// A missing texture removes its picture and leaves a null slot, which the later hit
			// test treats as the end of the list.
			if(textures[iPicture]==null)
			{
				GameObject.Destroy(pictures[iPicture].gameObject);
				pictures[iPicture] = null;
				continue;
			}
			
			// The material is cloned so that setting the texture does not change the shared prefab
			// material.
			mat = (Material)GameObject.Instantiate(pictures[iPicture].renderer.material);
			mat.mainTexture = textures[iPicture];
			pictures[iPicture].renderer.material = mat;
			
		}
		
		foreground = finalScoreTransform.Find("Foreground");
		
		button = foreground.Find("Button");

		Text2D text;
		text = Screenshot.DisplayText(textPrefab, foreground.Find("ScoreText").gameObject);
		text.text = "$" + score.GetTotalScore();
		text = Screenshot.DisplayText(textPrefab, foreground.Find("ScoreText02").gameObject);
		{
			Vector3 scale = text.transform.localScale;
			// Negating X mirrors this text, and left alignment then anchors it from the other
			// side.
			scale.x = -scale.x;
			text.transform.localScale = scale;
		}
		text.horizontalAlignment = Text2D.eHorizontalAlignment.Left;
		text.text = "Total:";
		
		Material textMaterial = (Material)GameObject.Instantiate(foreground.renderer.material);
		textMaterial.mainTextureOffset = new Vector2(160.0f/1024.0f, 0);
		
		ArrayList allAchievements = score.GetAchievements();
		
		int achievementDisplayCount = 0;
		
		ArrayList undiscoveredAchievements = new ArrayList();
		foreach(string achievement in Achievements.achievements)
		{
			// Only achievements reported as new are candidates, and of those, only ones not
			// already earned this game are listed as undiscovered.
			if(Score.ScoreInfo.IsAchievementNew(achievement)==false)
				continue;
			
			bool found = false;
			
			foreach(Score.ScoreInfo info in allAchievements)
				if(info.info==achievement)
			{
				found = true;
				break;
			}
			
			if(!found)
				undiscoveredAchievements.Add(achievement);
		}
		
		// At most six rows are added. The first is an empty entry and the rest are distinct random
		// picks, each removed once picked. With 9 undiscovered, 5 are picked, 4 remain, and
		// "...and more..." makes the count 7.
		achievementDisplayCount = Mathf.Min(6, undiscoveredAchievements.Count);
		
		for(int i=0; i<achievementDisplayCount; i++)
		{
			string info = "";
			if(i!=0)
			{
				info = (string)undiscoveredAchievements[Rand.RandInt(undiscoveredAchievements.Count)];
				undiscoveredAchievements.Remove(info);
			}
			
			allAchievements.Add(new Score.ScoreInfo(info, false));
		}
		
		if(undiscoveredAchievements.Count>0)
		{
			achievementDisplayCount++;
			allAchievements.Add(new Score.ScoreInfo("...and more...", false));
		}
		
		{
			
			ArrayList scrollables0 = new ArrayList();
			
			Screenshot.UpdateAchievements(textPrefab, allAchievements, achievementDisplayCount, 
				7, foreground, textMaterial, ref scrollables0);
			
			scrollables = new ArrayList();
			foreach(Transform tr in scrollables0)
				scrollables.Add(new Scrollable(tr));
			
			if(scrollables.Count>0)
			{
				// Each achievement is expected to give two scrollable transforms.
				if(scrollables.Count != allAchievements.Count*2)
					Debug.LogError("Unexpected count");
				
				// The scroll range is the distance from item min(10, last) to the last item. With
				// 16 items that is item 10 to item 15. With 11 or fewer items both indices are the
				// same, so the list cannot scroll.
				int iLastItem = scrollables.Count-1;
				int iLastEntireItem = Mathf.Min(10, iLastItem);
				
				Scrollable scrollableItem = (Scrollable)scrollables[iLastEntireItem];
				Scrollable scrollableEnd = (Scrollable)scrollables[iLastItem];
				
				Vector3 wouldBeOffcenter = scrollableItem.initialPosition - scrollableEnd.initialPosition;
				maxAchievementsOffset = wouldBeOffcenter.magnitude;
			}
			else
			{
				maxAchievementsOffset = 0;
			}
			
			{
				// Two star materials with a faint alpha of 0.1: non-negative star counts use the
				// one offset by -2*160/1024, negative counts the one offset by -160/1024.
				Material textMaterialNotFound = (Material)GameObject.Instantiate(foreground.renderer.material);
				textMaterialNotFound.color = new Color(1,1,1,0.1f);
				textMaterialNotFound.mainTextureOffset = new Vector2(-160.0f/1024.0f*2, 0);
				
				Material textMaterialShadow = (Material)GameObject.Instantiate(textMaterialNotFound);
				textMaterialShadow.color = new Color(1,1,1,0.1f);
				textMaterialShadow.mainTextureOffset = new Vector2(-160.0f/1024.0f, 0);
				
				GameObject starOriginal = foreground.Find("Star").gameObject;
				
				// The world-down direction in the foreground's frame, used to step down one row of
				// stars.
				Vector3 distance = foreground.InverseTransformDirection(-Vector3.up);
				
				Vector3 corner = new Vector3(-0.3f, 0.17f, -0.1f);
				corner.x *= ScreenUtils.GetAspectFactorFromIPhone();
				
				float spacing = 0.055f*ScreenUtils.GetAspectFactorFromIPhone();
				
				int numInline = 0;
				// Each entry's sign picks the material and its absolute value gives how many stars
				// to place. Rows hold five stars: once numInline passes 4 it resets, and the
				// corner moves down by 0.05.
				foreach(int inlineStars in stars)
				{
					bool found = inlineStars>=0;
					int absInlineStars = inlineStars>=0? inlineStars : -inlineStars;
					
					for(int i=0; i<absInlineStars; i++)
					{
						Transform star = ((GameObject)GameObject.Instantiate(starOriginal)).transform;
						
						star.parent = starOriginal.transform.parent;
						star.localPosition = corner + Vector3.right*numInline*spacing;
						star.localScale *= 2.0f;
						
						star.renderer.material = found? textMaterialNotFound : textMaterialShadow;
						
						numInline++;
						
						if(numInline>4) 
						{
							numInline = 0;
							corner = corner + distance*0.05f;
						}
					}
					
				}
				
				// The template star is destroyed once it has been cloned.
				GameObject.Destroy(starOriginal);
			}
			
			Renderer[] renderers = finalScore.GetComponentsInChildren<Renderer>();
			
			foreach(Renderer renderer in renderers)
			{
					// Every renderer gets the same render queue so the whole screen draws
					// together, after the default transparent queue.
					renderer.material.renderQueue = 3003;
			}
		}
		
		
	}
	
	/// <summary>
	/// Steps an enabled clip by hand, because time is frozen. It clamps normalizedTime to [0,1]
	/// and, when asked, disables the clip at the end, which is how the Start clip signals it has
	/// finished.
	/// </summary>
	void UpdateAnimation(AnimationState state, float deltaTime, bool disable)
	{
		if(state.enabled)
		{
			state.weight = 1;
			state.normalizedTime = Mathf.Clamp(state.normalizedTime + state.normalizedSpeed*deltaTime, 0, 1.0f);
			if(disable && state.normalizedTime>=1)
			{
				state.enabled = false;
			}
		}
	}
	
	public void Update()
	{
		if(lastRealtimeSinceStartup<0)
		{
			lastRealtimeSinceStartup = Time.realtimeSinceStartup;
			return;
		}
		
		// Real time is used because timeScale is zero while this screen is shown.
		float deltaTime = Time.realtimeSinceStartup - lastRealtimeSinceStartup;
		lastRealtimeSinceStartup = Time.realtimeSinceStartup;
		
		UpdateAnimation(finalScore.animation["Start"], deltaTime, true);
		UpdateAnimation(finalScore.animation["Finish"], deltaTime, false);
		
		// No input is taken while the opening clip is still playing.
		if(finalScore.animation["Start"].enabled)
		{
			return;
		}

		if(finalScore.animation["Finish"].enabled)
		{
			Debug.Log("t: "+finalScore.animation["Finish"].normalizedTime);
			// Once Finish reaches its end, time is restored before the level reload.
			if(finalScore.animation["Finish"].normalizedTime>=1.0f)
			{
				Time.timeScale = 1;
				Application.LoadLevel("Game");
			}   
			return;
		}
		
		{
			/// Scrollable

			Vector3 dragDirection = foreground.InverseTransformDirection(Vector3.up);
			
			float deltaOffset = 
				Mathf.Abs(achievementsOffsetBlend.value - achievementsOffsetBlend.target);
			// A speed proportional to the remaining distance gives an easing approach. The small
			// minimum keeps the speed above zero when value and target are equal.
			achievementsOffsetBlend.speed = Mathf.Max(0.000001f, deltaOffset*4.5f);
			achievementsOffsetBlend.Update(deltaTime);
			
			float pos  = achievementsOffsetBlend.value;
			foreach(Scrollable scrollable in scrollables)
			{
				scrollable.obj.transform.localPosition = scrollable.initialPosition + pos*dragDirection;
				// Items scrolled up to local Y 0.24 or above are hidden.
				scrollable.obj.SetActiveRecursively(scrollable.obj.transform.localPosition.y<0.24f);
			}
		}
		
		// While a picture is zoomed, all other input is ignored: a click or Back only starts the
		// zoom-out, and the picture is released once that blend finishes.
		if(pictureAnimation!=null)
		{
			animationBlend.Update(deltaTime);
			pictureAnimation.normalizedTime = animationBlend.value;
			
			if(animationBlend.target==1)
			{
				if(Input.GetMouseButtonDown(0) || GUIController.IsBackPressed())
				{
					GUIController.PlayClickSound();
					animationBlend.target = 0;
					animationBlend.speed = 2.5f;
				}
			}
			else
			{
				if(animationBlend.finished)
					pictureAnimation = null;
			}
			
			return;
		}
		
		if(Input.GetMouseButtonDown(0))
		{
			dragPosY0 = -1;
			
			// The button is hit when the click is within 0.2 of it, measured in world XY only.
			Vector3 localPosition = camera.ScreenToWorldPoint(Input.mousePosition);
			Vector3 dir = localPosition - button.position;
			dir.z = 0;
			
			if(dir.magnitude<0.2f)
			{
				GUIController.PlayClickSound();
				PlayFinish();
			}
			else
			{
				Vector3 foregroundPosition = foreground.InverseTransformPoint(localPosition);
				// Presses on the lower part of the foreground start a scroll drag. Presses higher
				// up are tested against the pictures, each within ±0.24 × ±0.4 of its own local
				// frame.
				if(foregroundPosition.y<0.3f)
				{
					dragPosY0 = Input.mousePosition.y;
					achievementsOffsetBlendTarget0 = achievementsOffsetBlend.target;
				}
				else
				{
					for(int i=0; i<pictures.Length; i++)
					{
						Transform picture = pictures[i];
						if(picture==null)
							break;
						
						Vector3 picturePosition = picture.InverseTransformPoint(localPosition);
						if(Mathf.Abs(picturePosition.x)<0.24f && 
						    Mathf.Abs(picturePosition.y)<0.4f)
						{
							GUIController.PlayClickSound();
							if(pictureAnimation!=null)
								Debug.LogError("Has animation already");
							
							pictureAnimation = finalScore.animation[picture.name];
							
							
							// Other clips are stopped so the picture clip has full weight. Its
							// speed is zero because animationBlend sets its time directly.
							finalScore.animation.Stop();
							
							pictureAnimation.enabled = true;
							pictureAnimation.weight = 1;
							pictureAnimation.speed = 0;
							
							animationBlend.target = 1;
							animationBlend.speed = 1.5f;
							
							break;
						}
					}
				}
			}
			
		}
		
		if(Input.GetMouseButton(0))
		{
			if(dragPosY0<0)
			{
				//Do nothing                
			}
			else
			{
				float pos = Input.mousePosition.y;
				// The drag offset is a fraction of the screen height. It is not clamped until
				// release, so the list can be pulled past its ends while held.
				float offset = (pos-dragPosY0)/Screen.height;
				
				achievementsOffsetBlend.target = achievementsOffsetBlendTarget0 + offset;
			}
		}
		
		if(Input.GetMouseButtonUp(0))
		{
			dragPosY0 = -1;
			achievementsOffsetBlend.target = Mathf.Clamp(achievementsOffsetBlend.target, 0, maxAchievementsOffset);
		}
		
		if(GUIController.IsBackPressed())
		{
			GUIController.PlayClickSound();
			PlayFinish();
		}
		
	}
	
	void PlayFinish()
	{
		// All clips are stopped before the Finish clip is cross-faded in over 0.1 s.
		finalScore.animation.Stop();
		
		finalScore.animation.CrossFade("Finish", 0.1f);
		
		
	}
}
