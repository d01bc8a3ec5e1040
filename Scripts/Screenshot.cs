/*
 * Captures a frame of the game into a texture and shows it on an animated score screen, keeping
 * the three best-scoring captures. TakeShot hides the UI, pauses time and schedules the capture
 * two frames ahead. Update, which the owner has to call each frame, reads the pixels on that
 * frame, builds the score screen from the prefab and drives its animation by real time until three
 * seconds pass or back is pressed, then restores time. The public static helpers lay out a total
 * score, achievement rows and a star rating without needing an instance. Init and SetGUIController
 * must run before TakeShot, since they create the textures and supply the UI and score source.
 */
using System;
using System.Collections;
using UnityEngine;

// Set the display to a texture and call TakeShot. One that frame the play
// screen is transformed into a score screen.
// AddStars allows the amount of stars display to be modified.
[Serializable]
public class Screenshot
{
	public GameObject scoreScreenPrefab;
	public Text2D textPrefab;
	private Transform parent;
	private GameObject scoreScreenInstance;
	private Transform picture;
	private int textureCount = 0;
	private Texture2D texture;
	/// <summary>
	/// Best captures in descending score order, paired index for index with textureScores.
	/// </summary>
	private Texture2D[] textures = new Texture2D[3];
	/// <summary>
	/// Seeded with int.MinValue + 1 in Init, so the first real scores always take the empty slots.
	/// </summary>
	private int[] textureScores = new int[3];
	private ArrayList stars = new ArrayList();
	/// <summary>
	/// -1 means no score screen is animating; Update only advances the clip while this is positive.
	/// </summary>
	private float animationStartTime = -1;
	private GUIController guiController;
	/// <summary>
	/// -1 means no capture is pending; otherwise the Time.frameCount on which Update captures.
	/// </summary>
	private int screenshotFrame = -1;
	
	public ArrayList GetStars()
	{
		return stars;
	}

	public void AddStars(int count)
	{
		stars.Add(count);
	}
	
	/// <summary>
	/// Empty slots stay null: with textureCount 1, only tex[0] is filled. textureCount keeps
	/// growing past three, so the Length check caps the copy.
	/// </summary>
	public Texture2D[] GetTextures()
	{
		Texture2D[] tex = new Texture2D[3];
		for (int i = 0; i < textureCount && i < textures.Length; ++i)
			tex[i] = textures[i];
		
		return tex;
	}

	public void SetGUIController(GUIController c)
	{
		guiController = c;
	}
	
	public void Init(Transform parent_)
	{
		parent = parent_;
		
		for (int i = 0; i < textures.Length; ++i)
		{
			textures[i] = new Texture2D(Screen.width, Screen.height);
			textureScores[i] = int.MinValue + 1;
		}
		
		texture = new Texture2D(Screen.width, Screen.height);
	}

	public void TakeShot()
	{
		// Take the screenshot two frames later. Only one screenshot can be done
		// at a time.
		screenshotFrame = Time.frameCount + 2;
		guiController.SetVisibleUI(false);
		animationStartTime = -1;
		// Pausing with timeScale 0 is why the animation later runs on realtimeSinceStartup.
		Time.timeScale = 0;
	}
	
	public void Update()
	{
		if (screenshotFrame == Time.frameCount)
			ActivateScoreScreen();
		
		if (animationStartTime > 0)
		{
			float t = Time.realtimeSinceStartup - animationStartTime;
		
			// A back press ends the screen before three seconds and plays the click sound.
			if (t > 3 || GUIController.IsBackPressed())
			{
				if (GUIController.IsBackPressed())
					GUIController.PlayClickSound();
				
				DeactivateScoreScreen();
			}
			else
			{
				Animation anim = scoreScreenInstance.animation;
				// Sets the clip time directly from real elapsed seconds, since game time is frozen
				// while the screen shows.
				anim["Take 001"].time = t;
			}
		}
	}
	
	private static Text2D CreateText2D(Text2D textPrefab, Transform parent, float scale, float charSpacing)
	{
		// The text is parented under the given transform with a zeroed local transform,
		// right-aligned and vertically centred.
		Text2D text = (Text2D)UnityEngine.Object.Instantiate(textPrefab);
		text.transform.parent = parent;
		text.transform.localPosition = Vector3.zero;
		text.transform.localRotation = Quaternion.identity;
		text.transform.localScale = Vector3.one * scale;
		text.charSpacing = charSpacing;
		text.horizontalAlignment = Text2D.eHorizontalAlignment.Right;
		text.verticalAlignment = Text2D.eVerticalAlignment.Center;
		return text;
	}
	
	private void ActivateScoreScreen()
	{
		// Copy the frame pixels to the texture.
		texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		// The UI is shown again only after the pixels are read, so it stays out of the capture.
		texture.Apply(true);
		guiController.SetVisibleUI(true);
		
		screenshotFrame = -1;
		animationStartTime = Time.realtimeSinceStartup;
		
		// If an animation was already in progreess, then destroy it.
		if (scoreScreenInstance)
			UnityEngine.Object.Destroy(scoreScreenInstance);
		
		CreateScoreScreen();
	}
	
	public static Text2D DisplayText(Text2D textPrefab, GameObject textParent, bool destroyRenderer)
	{
		if (destroyRenderer)
		{
			// Removes the placeholder mesh of textParent so only the new text is drawn.
			UnityEngine.Object.Destroy(textParent.renderer);
			UnityEngine.Object.Destroy(textParent.GetComponent<MeshFilter>());
		}
		
		Text2D text = CreateText2D(textPrefab, textParent.transform, 0.5f, 0.03f);
		// A copy of the material is colored, leaving the prefab's shared material unchanged.
		Material m = (Material)UnityEngine.Object.Instantiate(text.material);
		text.renderer.material = m;
		m.color = Color.black;
		return text;
	}

	public static Text2D DisplayText(Text2D textPrefab, GameObject textParent)
	{
		return DisplayText(textPrefab, textParent, true);
	}

	private static Transform CopyAchievementGO(Transform go, string newName, Vector3 offset)
	{
		Transform newGO = ((GameObject)UnityEngine.Object.Instantiate(go.gameObject)).transform;
		newGO.name = newName;
		newGO.parent = go.parent;
		newGO.localPosition = go.localPosition;
		newGO.localRotation = go.localRotation;
		newGO.localScale = go.localScale;
		// The offset is added in world space after the local transform is copied from the source.
		newGO.position += offset;
		return newGO;
	}
	
	public static int UpdateAchievements(
		Text2D textPrefab, ArrayList achievements, int lockedAchievementCount, int textCount,
		Transform foreground, Material badMaterial, ref ArrayList scrollableObjects)
	{
		Material greenMaterial = (Material)UnityEngine.Object.Instantiate(badMaterial);
		// Variant material for locked rows, made from badMaterial with its texture shifted left.
		greenMaterial.mainTextureOffset = new Vector2(-0.15625f, 0);
		
		int newCount = 0;
		Material textMaterial = (Material)UnityEngine.Object.Instantiate(textPrefab.material);
		textMaterial.color = new Color(104f / 256, 134f / 256, 35f / 256);
		Material lockedTextMaterial = (Material)UnityEngine.Object.Instantiate(textPrefab.material);
		lockedTextMaterial.color = new Color(1, 1, 1, 0.2f);

		// Row names append the index to these names: row 3 is "ScoreInfoText03".
		const string ScoreInfoTextName = "ScoreInfoText0";
		const string GoodBadName = "GoodBad0";
		const string NewName = "New0";
		
		// Extra rows are cloned only when a scroll list is given and there are more achievements
		// than rows.
		if (scrollableObjects != null && textCount < achievements.Count)
		{
			Transform scoreInfoText = foreground.Find(ScoreInfoTextName + 0);
			Transform goodBad = foreground.Find(GoodBadName + 0);
			
			int i = textCount - 1;
			Transform lastScoreInfoText = foreground.Find(ScoreInfoTextName + i);
			// Average spacing between rows, with x zeroed so clones only move vertically. Example:
			// textCount 4, first row at y 0 and last at y -3 gives a step of -1, so row 5 lands at
			// y -5.
			Vector3 offsetLastToFirst = (lastScoreInfoText.position - scoreInfoText.position) / i;
			offsetLastToFirst.x = 0;
			
			for (i = textCount; i < achievements.Count; ++i)
			{
				Transform newScoreInfoText = CopyAchievementGO(scoreInfoText, ScoreInfoTextName + i, offsetLastToFirst * i);
				CopyAchievementGO(goodBad, GoodBadName + i, offsetLastToFirst * i);
				Transform newNew = newScoreInfoText.Find(NewName + 0);
				// The clone keeps row 0's "New0" child, so it is renamed to match its own row
				// index.
				newNew.name = NewName + i;
			}
			
			textCount = achievements.Count;
		}
		
		for (int i = 0; i < textCount; ++i )
		{
			Transform scoreInfoText = foreground.Find(ScoreInfoTextName + i);
			Transform newTransform = scoreInfoText.Find(NewName + i);
			Transform goodBad = foreground.Find(GoodBadName + i);
			
			// Rows with no matching achievement are destroyed, and the rest are handed to the
			// scroll list when one is given.
			if (i >= achievements.Count)
			{
				UnityEngine.Object.Destroy(scoreInfoText.gameObject);
				UnityEngine.Object.Destroy(goodBad.gameObject);
			}
			else if (scrollableObjects != null)
			{
				scrollableObjects.Add(scoreInfoText);
				scrollableObjects.Add(goodBad);
			}
			
			if (i >= achievements.Count)
				continue;
			
			UnityEngine.Object.Destroy(scoreInfoText.renderer);
			UnityEngine.Object.Destroy(scoreInfoText.GetComponent<MeshFilter>());
			
			Score.ScoreInfo info = (Score.ScoreInfo)achievements[i];
			// The last lockedAchievementCount rows count as locked: with textCount 6 and 2 locked,
			// rows 4 and 5.
			bool isLocked = i >= textCount - lockedAchievementCount;
			float charSpacing = 0.4f;
			
			Text2D text = CreateText2D(textPrefab, scoreInfoText.transform, 0.4f, 0.005f);
			text.renderer.material = isLocked ? lockedTextMaterial : textMaterial;
			text.text = info.info;
			
			// Unlocked positive entries keep the marker's own material.
			if (isLocked)
				goodBad.renderer.material = greenMaterial;
			else if (!info.IsPositive())
				goodBad.renderer.material = badMaterial;
			
			if (info.info == "...and more..." || info.info == string.Empty)
				goodBad.renderer.enabled = false;
			
			if (info.isNew)
			{
				++newCount;
				
				// Align the new text at the right.
				Vector3 pos = Vector3.zero;
				// Places the marker left of the right-aligned text by the text's width times the
				// local charSpacing 0.4, plus a 0.02 gap.
				pos.x -= text.GetComponent<MeshFilter>().sharedMesh.bounds.extents.x * 2 * charSpacing + 0.02f;
				newTransform.localPosition = pos;
			}
			else
				UnityEngine.Object.Destroy(newTransform.gameObject);
		}
		
		return newCount;
	}
	
	public static int DisplayScoreInfo(Text2D textPrefab, Transform scoreTransform, Score.ShotInfo shotInfo, int textCount, out int starCount)
	{
		int scoreValue = shotInfo.totalValue;
		
		// Display the total score.
		Text2D text = DisplayText(textPrefab, scoreTransform.Find("Foreground/ScoreText").gameObject);
		text.text = "$" + scoreValue;
		
		Transform foreground = scoreTransform.Find("Foreground");
		Material greenMaterial = (Material)UnityEngine.Object.Instantiate(foreground.renderer.material);
		greenMaterial.mainTextureOffset = new Vector2(0.15625f, 0);
		ArrayList scrollableObjects = null;
		// A null scroll list means no rows are cloned, and none are locked because the count is 0.
		int newCount = UpdateAchievements(textPrefab, shotInfo.values, 0, textCount, foreground, greenMaterial, ref scrollableObjects);
		
		// Adjust the stats depending of the total value.
		Transform[] stars = new Transform[] {
			foreground.Find("Star01"),
			foreground.Find("Star02"),
			foreground.Find("Star03"),
			foreground.Find("Star04"),
			foreground.Find("Star05"),
		};

		float[] factors = new float[] { 1.3f, 1.7f, 2.2f, 3 };
		int[] ranges = new int[] {10, 30, 80, 250, 1000};
		// newCount indexes factors; a score screen shows four rows, so four new rows take the last
		// factor. Example: a score of 20 with newCount 1 gives 34, which passes 10 and 30 for two stars.
		float absValue = Mathf.Abs(scoreValue * factors[Mathf.Min(newCount, factors.Length - 1)]);
		starCount = 0;

		// Check the values with the ranges and destroy the unneeded stars.
		for (int i = 0; i < stars.Length; ++i)
		{
			// Ranges ascend, so the kept stars are always a leading run. Example: a score of -50
			// with newCount 0 gives 65, which keeps two stars and sets starCount to -2.
			if (absValue < ranges[i])
				UnityEngine.Object.Destroy(stars[i].gameObject);
			else
			{
				++starCount;
				// A negative score recolors its kept stars with the shifted foreground material.
				if (scoreValue < 0)
					stars[i].renderer.material = greenMaterial;
			}
		}
		
		if (scoreValue < 0)
			starCount = -starCount;
		
		return scoreValue;
	}

	// Instantiate a score screen from the prefab.
	private void CreateScoreScreen()
	{
		scoreScreenInstance = (GameObject)UnityEngine.Object.Instantiate(scoreScreenPrefab);
		Transform t = scoreScreenInstance.transform;
		t.parent = parent;
		t.localPosition = new Vector3(0, 0, 5);
		t.localScale = Vector3.one * 2;
		
		// Look for the picture mesh.
		picture = t.Find("Picture");
		picture.renderer.material.mainTexture = texture;
		++textureCount;
		
		int starCount;
		// Four is the row count passed for the prefab's achievement rows.
		int scoreValue = DisplayScoreInfo(textPrefab, t, guiController.score.GetLastShotInfo(), 4, out starCount);
		AddStars(starCount);
        
		// Insertion into the sorted top three by swapping. Example: scores 50, 20, empty and a new
		// 30 leaves 50, 30, 20. The evicted texture becomes the buffer for the next capture, while
		// the picture keeps referencing the captured one.
		for (int i = 0; i < textures.Length; ++i)
		{
			if (scoreValue >= textureScores[i])
			{
				Texture2D tmp = textures[i];
				textures[i] = texture;
				texture = tmp;
				
				int tmpScores = textureScores[i];
				textureScores[i] = scoreValue;
				scoreValue = tmpScores;
			}
		}
	}

	public bool IsActive()
	{
		// Stays true from CreateScoreScreen until DeactivateScoreScreen clears it.
		return scoreScreenInstance != null;
	}
	
	private void DeactivateScoreScreen()
	{
		// Restores the time paused by TakeShot, and resetting animationStartTime stops Update from
		// driving the clip.
		Time.timeScale = 1;
		UnityEngine.Object.Destroy(scoreScreenInstance);
		scoreScreenInstance = null;
		animationStartTime = -1;
	}

	private void LateUpdate()
	{
		if (scoreScreenInstance)
		{
			// Resize the image depending of the aspect ratio.
			Vector3 newScale = picture.localScale;
			newScale.x *= ((float)Screen.width / Screen.height) / 0.6f;
			picture.localScale = newScale;
		}
	}
}
