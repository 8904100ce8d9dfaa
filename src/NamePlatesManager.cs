/*
 * Builds clickable, localized nameplate clips from symbols in one Flash file. GetNamePlate picks
 * the main clip by plate type and area and fills its text field with the localized key. It then
 * stretches the plate to the measured text width and has MakeEnvironment attach the side or edge
 * pieces for that type. Non-title plates are then halved in size. The key is stored in the clip's
 * userData, and OnClick reads it back to log the click and play a matching localized voice sound.
 */
using UnityEngine;
using System;

using pumpkin.display;
using pumpkin.text;
using pumpkin.events;

public class NamePlatesManager : MonoBehaviour
{
	public enum NamePlateType
	{
		Top,
		Bottom,
		Triangle,
		Title
	}
	
	public enum TriangleType
	{
		None,
		LeftArrow,
		RightArrow
	}
	
	/// <summary>
	/// Every symbol comes from this file, named either as "prefix:Symbol" or through the
	/// two-argument MovieClip constructor.
	/// </summary>
	string _swfPrefix = "Flash/Nameplate_3.swf";

	/// <summary>
	/// Returns null only when GetMainMc gives null; otherwise mc holds the key and a click
	/// listener.
	/// </summary>
	public MovieClip GetNamePlate(string key, NamePlateType type, AnimalBase.AreaENum areaType, TriangleType triangleType)
	{		
		// Loads the active language's font textures before the text format is looked up through
		// the same Fonts object.
		Utils.instance.Fonts.LoadFontTextures(Localization.activeLanguage);
		
		MovieClip mc = GetMainMc(type, areaType);
		string text = key.Localize();
		
		if(null == mc)
		{
			return mc;
		}
		
		MovieClip plate = mc.getChildByName<MovieClip>("plate");
		TextField textField = mc.getChildByName<TextField>("txt");
		mc.addChild(textField);
		mc.userData = key;
		mc.addEventListener(MouseEvent.CLICK, OnClick);
		
		// Only Bottom plates with 7 or more characters shrink: 12 characters give 1 / (12 / 6) =
		// 0.5, while 6 characters keep 1.
		float scaleDop = 1.0f;
		if(text.Length >= 7 && type == NamePlateType.Bottom)
			scaleDop /= ((float)text.Length)/6.0f;
		
		textField.textFormat = Utils.instance.Fonts.Find(textField.textFormat);
		textField.text = text;
		// Example: glyphs summing 100.3 give ceil 101, times 1.05 = 106.05; 106.05 % 2 is 0.05,
		// not zero, so one is subtracted, leaving 105.05.
		textField.width = Mathf.Ceil(CalcTextWidth(textField)) * 1.05f;
		if(textField.width % 2 != 0)
			textField.width--;
		// Sets the plate width to the text width plus 20 (e.g. 125.05 / floor(50.4) = 2.501), then
		// scales plate and text by scaleDop.
		plate.scaleX = (textField.width + 20) / Mathf.Floor(plate.width);
		plate.scaleX *= scaleDop;
		textField.scaleX *= scaleDop;
		textField.scaleY *= scaleDop;
		
		// plate.x is treated as the horizontal centre, so the text starts half its scaled width to
		// its left.
		textField.x = plate.x - ( textField.width * textField.scaleX ) / 2;
		// Only non-Polar Top plates return a nonzero value: plate.y 0, side piece height 30 and
		// plate height 20 give -5, moving the plate to y 5 before the text is centred on it.
		float yepsilon = 0.0f;
		MakeEnvironment(mc, plate, type, areaType, ref yepsilon, triangleType, scaleDop);
		plate.y -= yepsilon;
		textField.y = plate.y - textField.height * textField.scaleY / 2;
		
		if(type != NamePlateType.Title)
			mc.SetScale(0.5f, false);
		
		return mc;
	}
	
	/// <summary>
	/// Area matters only for Top plates, where Polar selects its own symbol.
	/// </summary>
	MovieClip GetMainMc (NamePlateType type, AnimalBase.AreaENum area)
	{
		string itemName = string.Empty;
		
		switch (type) {
		case NamePlateType.Top:
			if(area != AnimalBase.AreaENum.Polar)
				itemName = "NameplateTop";
			else
				itemName = "NameplatePolarTop";
			break;
		case NamePlateType.Bottom:
			itemName = "NameplateBottomCenter";
			break;
		case NamePlateType.Triangle:
			itemName = "NameplateTriangle";
			break;
		case NamePlateType.Title:
			itemName = "NameplateTitleCenter";
			break;
		default:
			itemName = string.Empty;
			break;
		}
		
		return new MovieClip(_swfPrefix, itemName);
	}
	
	/// <summary>
	/// Sums each glyph's charWidth; a missing glyph or NaN width is logged and adds 0, and empty
	/// text gives 0.
	/// </summary>
	float CalcTextWidth (TextField tf)
	{
		float acc = 0;
		
		for( int i = 0; i < tf.text.Length; i++ )
		{
			char ch = tf.text[i];
			float charWidth = 0;
			if(null == tf.getGlyph(ch))
				D.LogError(string.Format("[NamePlatesManager] GlyphInfo for char '{0}' is null",ch));
			else
				charWidth = tf.getGlyph(ch).charWidth;
			if(float.IsNaN(charWidth))
				D.LogError(string.Format("[NamePlatesManager] width of char '{0}' is {1}",ch,charWidth));
			else
				acc += charWidth;
		}
		
		return acc;
	}
	
	/// <summary>
	/// Writes the chosen builder's offset into yepsilon; an unlisted type leaves it unchanged.
	/// </summary>
	void MakeEnvironment (MovieClip mc, MovieClip plate, NamePlateType type, AnimalBase.AreaENum area, ref float yepsilon, TriangleType triangleType, float dopScale)
	{
		switch (type) {
		case NamePlateType.Top:
			yepsilon = MakeEnviromentForTop(mc, plate, area);
			break;
		case NamePlateType.Bottom:
			yepsilon = MakeEnviromentForBottom(mc, plate, area, dopScale);
			break;
		case NamePlateType.Triangle:
			yepsilon = MakeEnvironmentForTriangle(mc, plate, triangleType);
			break;
		case NamePlateType.Title:
			yepsilon = MakeEvironmentForTitle(mc, plate);
			break;
		default:
			break;
		}
	}
	
	/// <summary>
	/// Places side pieces just outside the plate's edges, overlapping it by 1 unit. Only the
	/// non-Polar branch sets epsilon; the Polar branch instead raises the shorter piece by half the
	/// height gap, e.g. left 30 and right 20 move right up by 5.
	/// </summary>
	float MakeEnviromentForTop (MovieClip mc, MovieClip plate, AnimalBase.AreaENum area)
	{
		MovieClip left = null;
		MovieClip right = null;
		float epsilon = 0;
		if(area != AnimalBase.AreaENum.Polar)
		{
			right = new MovieClip(_swfPrefix+":NameplateRight");
			right.x = plate.x + plate.width / 2 + right.width / 2 - 1;
			epsilon = plate.y - (right.height - plate.height) / 2;
			mc.addChild(right);
			left = new MovieClip(_swfPrefix+":NameplateLeft");
			left.x = plate.x - plate.width / 2 - left.width / 2 + 1;
			mc.addChild(left);
		}
		else
		{
			right = new MovieClip(_swfPrefix+":NameplatePolarRight");
			right.x = plate.x + plate.width / 2 + right.width / 2 - 1;
			left = new MovieClip(_swfPrefix+":NameplatePolarLeft");
			left.x = plate.x - plate.width / 2 - left.width / 2 + 1;
			if(left.height > right.height)
				right.y -= (left.height - right.height) / 2;
			else
				left.y -= (right.height - left.height) / 2;
			mc.addChild(right);
			mc.addChild(left);
		}
		
		return epsilon;
	}
	
	/// <summary>
	/// Side pieces are scaled by dopScale and offset by floored half widths; top and bottom sit on
	/// the plate's floored half height. Always returns 0.
	/// </summary>
	float MakeEnviromentForBottom (MovieClip mc, MovieClip plate, AnimalBase.AreaENum area, float dopScale)
	{
		MovieClip right = null;
		MovieClip left = null;
		MovieClip top = null;
		MovieClip bottom = null;
		//Make environment lenes
		//right
		right = new MovieClip(_swfPrefix+":NameplateBottomRight");
		right.scaleX *= dopScale;
		right.x = plate.x;
		right.x += Mathf.Floor(plate.width) / 2;
		right.x += Mathf.Floor(right.width * dopScale) / 2;
		right.x -= 1.0f;
		mc.addChild(right);
		//left
		left = new MovieClip(_swfPrefix+":NameplateBottomLeft");
		left.scaleX *= dopScale;
		left.x = plate.x;
		left.x -= Mathf.Floor(plate.width/2);
		left.x -= Mathf.Floor(left.width * dopScale/2);
		left.x += 1.0f;
		mc.addChild(left);
		//top
		top = new MovieClip(_swfPrefix+":NameplateBottomTop");
		top.y = plate.y;
		top.y -= Mathf.Floor(plate.height / 2);
		top.y -= Mathf.Floor(top.height / 2);
		top.x = plate.x;
		mc.addChild(top);
		//bottom
		bottom = new MovieClip(_swfPrefix+":NameplateBottom"+area.ToString());
		bottom.y = plate.y;
		bottom.y += Mathf.Floor(plate.height / 2);
		bottom.y += Mathf.Floor(bottom.height / 2);
		bottom.x = plate.x;
		mc.addChild(bottom);
		
		float yepsilon = 0;
		return yepsilon;
	}
	
	/// <summary>
	/// None adds no pieces; each arrow type pairs an arrow piece on one side with a plain piece on
	/// the other, overlapping the plate by 6 units.
	/// </summary>
	float MakeEnvironmentForTriangle (MovieClip mc, MovieClip plate, TriangleType triangleType)
	{
		MovieClip right = null;
		MovieClip left = null;
		
		switch (triangleType) {
		case TriangleType.None:
			break;
		case TriangleType.LeftArrow:
			//right
			right = new MovieClip(_swfPrefix, "NameplateTriangleRight");
			left = new MovieClip(_swfPrefix, "NameplateTriangleLeftArrow");
			right.x = plate.x;
			right.x += Mathf.Floor(plate.width) / 2;
			right.x += Mathf.Floor(right.width) / 2;
			right.x -= 6.0f;
			mc.addChild(right);
			//left
			left.x = plate.x;
			left.x -= Mathf.Floor(plate.width/2);
			left.x -= Mathf.Floor(left.width/2);
			left.x += 6.0f;
			mc.addChild(left);
			break;
		case TriangleType.RightArrow:
			//right
			left = new MovieClip(_swfPrefix, "NameplateTriangleLeft");
			right = new MovieClip(_swfPrefix, "NameplateTriangleRightArrow");
			right.x = plate.x;
			right.x += Mathf.Floor(plate.width) / 2;
			right.x += Mathf.Floor(right.width) / 2;
			right.x -= 6.0f;
			mc.addChild(right);
			//left
			left.x = plate.x;
			left.x -= Mathf.Floor(plate.width/2);
			left.x -= Mathf.Floor(left.width/2);
			left.x += 6.0f;
			mc.addChild(left);
			break;
		default:
			break;
		}

		float yepsilon = 0;
		return yepsilon;
	}
	
	/// <summary>
	/// Caps overlap the plate by 1 unit; the right offset uses floored widths, the left does not.
	/// </summary>
	float MakeEvironmentForTitle (MovieClip mc, MovieClip plate)
	{
		MovieClip right = null;
		MovieClip left = null;
		
		//right
		right = new MovieClip(_swfPrefix+":NameplateTitleRight");
		mc.addChild(right);
		right.x = plate.x;
		right.x += Mathf.Floor(plate.width) / 2;
		right.x += Mathf.Floor(right.width) / 2;
		right.x -= 1;
		//left
		left = new MovieClip(_swfPrefix+":NameplateTitleLeft");
		mc.addChild(left);
		left.x = plate.x;
		left.x -= plate.width / 2;
		left.x -= left.width / 2;
		left.x += 1;
		
		float yepsilon = 0;
		return yepsilon;
	}
	
	/// <summary>
	/// Handles a click on a plate: logs the key with its first letter uppercased and plays the
	/// localized "&lt;key&gt;_soundname" as a voice sound.
	/// </summary>
	void OnClick (CEvent e)
	{
		MovieClip mc = e.currentTarget as MovieClip;
		if(null != mc && !string.IsNullOrEmpty(mc.userData.ToString()))
		{
			string key = mc.userData as string;
			var soundName = string.Format("{0}_soundname",key);
			R.appManager.LogNameplateClicked(key.UppercaseFirst());
			// Playback errors are only logged, so a failed sound does not escape the click
			// handler.
			try {
				R.soundManager.AddAndPlay(soundName.Localize(),false,false,SoundType.SoundTypes.Voice);
			} catch (Exception e2) {
				D.Log(e2.ToString());
			}
		}
	}
}
