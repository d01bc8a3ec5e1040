/*
 * Lays out the printable ASCII characters in a TextMesh and wraps lines as the rendered text nears
 * the camera's aspect width. It also has static helpers that scan a texture for rows and columns
 * holding non-black pixels, blend colours into pixels, and save a texture as a PNG. The scanners
 * treat opaque pure black as empty.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;

public class FontRenderer : MonoBehaviour
{
	/// <summary>
	/// Rows y0 to y1, both inclusive, are the band that the column scanners read.
	/// </summary>
	class Line
	{
		public int y0;
		public int y1;
		public int bottom;
		public ArrayList chars = new ArrayList ();
	}
	
	struct Char
	{
		public char c;
		public Rect r;
	}
	
	/// <summary>
	/// Codes 33 to 126 are the 94 printable ASCII characters, not counting space.
	/// </summary>
	private const int firstChar = 33;
	private const int lastChar = 126;
	
	public Texture2D texture;
	public int charBorder;

	int frameCount;

	// Use this for initialization
	void Start ()
	{
		// Calculate screen chars

		float aspect = Camera.mainCamera.aspect;

		TextMesh tm = GetComponent<TextMesh> ();
		Renderer r = GetComponent<Renderer> ();

		String buffer = String.Empty;
		String backup = String.Empty;

		for (int i = firstChar; i <= lastChar; i++) {
			char c = Convert.ToChar (i);

			// Add character:
			buffer = buffer + c;
			tm.text = buffer;
		
			// wrap lines
			if ((r.bounds.extents.x > (aspect * 0.98F)) && i != lastChar) {
				// too long, so remove last char:
				buffer = backup + "\n" + c;
			}

			// Each character is followed by a space. backup then holds the text before the next
			// character, so an overflow rebuilds the buffer as that text plus a newline plus the
			// character.
			buffer = buffer + " ";
			backup = buffer;
		}
	}

	/// <summary>
	/// Only opaque pure black counts, so a black pixel with alpha below 1 is not black here.
	/// </summary>
	private static bool IsBlack (Color c)
	{
		return (c.r == 0) && (c.g == 0) && (c.b == 0) && (c.a == 1);
	}

	private static String ToString (Color c)
	{
		return "(" + c.r + " " + c.g + " " + c.b + " " + c.a + ")";
	}

	private void ProcessInputTexture (Texture2D tex)
	{
		int x = 0;
		int y = 0;

		while (x < tex.width) {
			Color c = tex.GetPixel (x, y);

			// This writes a mirrored red ramp into row 0. With width 4, x=0 lands on pixel 3 with
			// red 0, and x=3 lands on pixel 0 with red 0.75.
			PutPixel (tex.width - x - 1, 0, tex, new Color (x / (float)(tex.width), 0, 0));

			x ++;
		}
	}

	static int SkipEmptyLines (int y, Texture2D tex)
	{
		return SkipEmptyLines (y, 0, tex.width - 1, tex);
	}

	/// <summary>
	/// Returns the first row from y upward that has a non-black pixel in x0..x1, or tex.height if
	/// there is none.
	/// </summary>
	static int SkipEmptyLines (int y, int x0, int x1, Texture2D tex)
	{
		while (y < tex.height) {
			bool empty = true;

			for (int x = x0; x <= x1; x++) {
				Color c = tex.GetPixel (x, y);

				if (!IsBlack (c)) {
					empty = false;
					break;
				}
			}

			if (!empty)
				break;
			else
				y ++;
		}

		return y;
	}

	static int SkipNonEmptyLines (int y, Texture2D tex)
	{
		return SkipNonEmptyLines (y, 0, tex.width - 1, tex);
	}
	
	/// <summary>
	/// Returns the first row from y upward that is all black in x0..x1, or tex.height.
	/// </summary>
	static int SkipNonEmptyLines (int y, int x0, int x1, Texture2D tex)
	{
		while (y < tex.height) {
			bool empty = true;
			
			for (int x = x0; x <= x1; x++) {
				Color c = tex.GetPixel (x, y);

				if (!IsBlack (c)) {
					empty = false;
					break;
				}
			}

			if (empty)
				break;
			else
				y ++;
		}

		return y;
	}

	/// <summary>
	/// Returns the first column from x that has a non-black pixel within the line's row band, or
	/// tex.width.
	/// </summary>
	static int SkipEmptyCols (int x, Line l, Texture2D tex)
	{
		while (x < tex.width) {
			bool empty = true;

			for (int y = l.y0; y <= l.y1; y++) {
				Color c = tex.GetPixel (x, y);

				if (!IsBlack (c)) {
					empty = false;
					break;
				}
			}

			if (!empty)
				break;
			else
				x ++;
		}

		return x;
	}

	static int SkipNonEmptyCols (int x, Line l, Texture2D tex)
	{
		while (x < tex.width) {
			bool empty = true;
			
			for (int y = l.y0; y <= l.y1; y++) {
				Color c = tex.GetPixel (x, y);

				if (!IsBlack (c)) {
					empty = false;
					break;
				}
			}

			if (empty)
				break;
			else
				x ++;
		}

		return x;
	}

	/// <summary>
	/// Averages the existing colour with col. Opaque black plus opaque red gives (0.5, 0, 0, 1).
	/// </summary>
	static void PutPixel (int x, int y, Texture2D tex, Color col)
	{
		Color c = (tex.GetPixel (x, y) + col) / 2;

		tex.SetPixel (x, y, c);
	}

	public static void WriteTextureToFile (Texture2D texture, string fileName)
	{
		// Encode texture into PNG
		byte[] bytes = texture.EncodeToPNG();
		
		// No separator is added between dataPath and fileName.
		FileStream file = new FileStream (Application.dataPath + fileName, FileMode.Create);
		
		BinaryWriter binary = new BinaryWriter(file);
		binary.Write(bytes);
		binary.Close();
		file.Close();
	}
}
