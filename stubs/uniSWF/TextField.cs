// Stand-in for the uniSWF Flash player: TextField, TextFormat and glyph metrics
using pumpkin.display;
using pumpkin.geom;
using UnityEngine;

namespace pumpkin.text
{
	public enum TextFormatAlign { Left, Center, Right, Justify }

	public class TextFormat
	{
		public string font = "_sans";
		public float size = 12f;
		public Color color = Color.black;
		public TextFormatAlign align = TextFormatAlign.Left;
		public bool bold, italic;

		internal static TextFormatAlign parseAlign(string s)
		{
			switch (s?.ToLowerInvariant())
			{
				case "center": return TextFormatAlign.Center;
				case "right": return TextFormatAlign.Right;
				case "justify": return TextFormatAlign.Justify;
				default: return TextFormatAlign.Left;
			}
		}

		public override string ToString() { return $"{font} {size}{(bold ? " bold" : "")}{(italic ? " italic" : "")}"; }
	}

	/// <summary>Metrics of one character of a text field's font.</summary>
	public class GlyphInfo
	{
		public char character;
		/// <summary>Advance width in the field's pixels.</summary>
		public float charWidth;
	}

	/// <summary>A text box. Its box is its art for bounds and hits; it is not a mouse target itself by default,
	/// so a press on a button's caption goes to the button.</summary>
	public class TextField : DisplayObject
	{
		internal Rect box = new Rect(0f, 0f, 100f, 20f);
		string _text = "";

		public TextFormat textFormat = new TextFormat();
		public bool multiline;

		public TextField()
		{
			mouseEnabled = false;
		}

		public string text
		{
			get { return _text; }
			set { _text = value ?? ""; }
		}

		/// <summary>Metrics of ch in the current format, or null for characters that have no glyph (controls).
		/// No font is drawn, so widths follow a fixed proportional table scaled by the size.</summary>
		public GlyphInfo getGlyph(char ch)
		{
			if (char.IsControl(ch))
				return null;
			float em;
			if (ch == ' ')
				em = 0.28f;
			else if ("iIl.,:;'!|j".IndexOf(ch) >= 0)
				em = 0.27f;
			else if ("mwMW@".IndexOf(ch) >= 0)
				em = 0.85f;
			else if (char.IsUpper(ch) || char.IsDigit(ch))
				em = 0.62f;
			else
				em = 0.52f;
			var f = textFormat ?? new TextFormat();
			return new GlyphInfo { character = ch, charWidth = em * f.size * (f.bold ? 1.06f : 1f) };
		}

		internal override bool ownArt(out Rect r)
		{
			r = box;
			return true;
		}

		/// <summary>Setting the width or height of a text field resizes its box, as in Flash.</summary>
		public override float width
		{
			get { return base.width; }
			set
			{
				if (scaleX != 0f)
					box.width = Mathf.Max(0f, value / scaleX);
			}
		}

		public override float height
		{
			get { return base.height; }
			set
			{
				if (scaleY != 0f)
					box.height = Mathf.Max(0f, value / scaleY);
			}
		}
	}
}
