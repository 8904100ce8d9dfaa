// Stand-in for the uniSWF Flash player: MovieClip, built from a placeholder swf symbol
using pumpkin.swf;
using pumpkin.text;
using UnityEngine;

namespace pumpkin.display
{
	public class MovieClip : MovieClipPlayer
	{
		string _swf, _symbol;

		/// <summary>The tint of the clip (multiplied into its art).</summary>
		public Color colorTransform = Color.white;
		public Rect clipRect;
		public bool hasClipRect;
		public bool buttonMode;

		/// <summary>An empty clip: no art, one frame, no children.</summary>
		public MovieClip() { }

		/// <summary>"swf:symbol", e.g. "Flash/Empty.swf:emptyMc".</summary>
		public MovieClip(string swfAndSymbol)
		{
			int i = swfAndSymbol == null ? -1 : swfAndSymbol.LastIndexOf(':');
			if (i < 0)
				Debug.LogError("uniSWF: expected \"swf:symbol\", got \"" + swfAndSymbol + "\"");
			else
				build(swfAndSymbol.Substring(0, i), swfAndSymbol.Substring(i + 1), 0);
		}

		/// <summary>Builds the symbol with its size, frames, labels and children. The name stays unset.</summary>
		public MovieClip(string swf, string symbol)
		{
			build(swf, symbol, 0);
		}

		public string getSymbolName() { return _symbol; }

		internal string swfPath => _swf;

		/// <summary>A fresh copy of the same symbol (new timeline, new children).</summary>
		public MovieClip newInstance()
		{
			var mc = new MovieClip();
			if (_symbol != null)
				mc.build(_swf, _symbol, 0);
			return mc;
		}

		void build(string swf, string symbol, int depth)
		{
			_swf = swf;
			_symbol = symbol;
			var doc = loadContext(swf);
			if (doc == null)
				return;
			if (symbol == null || !doc.symbols.TryGetValue(symbol, out var def))
			{
				Debug.LogError($"uniSWF: symbol '{symbol}' not found in {swf}");
				return;
			}
			_fps = doc.fps;
			_totalFrames = def.frames;
			setLabels(def.labels);
			if (def.bounds.HasValue)
			{
				artBounds = def.bounds.Value;
				hasArt = true;
				// Only an atlas name is recorded here, and no texture is loaded or drawn for the
				// art, whereas uniSWF loads the atlas textures that render a symbol.
				TextureManager.instance.Register(swf);
			}
			foreach (var cd in def.children)
			{
				DisplayObject child = cd.text != null ? makeText(cd) : makeChildClip(doc, cd, depth);
				child.name = cd.name;
				child.x = cd.x;
				child.y = cd.y;
				child.scaleX = cd.scaleX;
				child.scaleY = cd.scaleY;
				child.rotation = cd.rotation;
				child.visible = cd.visible;
				addChild(child);
			}
			if (_totalFrames > 1)
				play();
		}

		static DisplayObject makeChildClip(SwfDocument doc, ChildDef cd, int depth)
		{
			var mc = new MovieClip();
			if (cd.symbol == null)
				return mc;
			if (depth > 32)
			{
				Debug.LogError($"uniSWF: symbols nest too deep at '{cd.symbol}' in {doc.path}");
				return mc;
			}
			int i = cd.symbol.LastIndexOf(':');
			if (i < 0)
				mc.build(doc.path, cd.symbol, depth + 1);
			else
				mc.build(cd.symbol.Substring(0, i), cd.symbol.Substring(i + 1), depth + 1);
			return mc;
		}

		static TextField makeText(ChildDef cd)
		{
			var tf = new TextField();
			tf.box = cd.bounds ?? new Rect(0f, 0f, 100f, cd.size * 1.25f);
			tf.textFormat = new TextFormat
			{
				font = cd.font ?? "_sans",
				size = cd.size,
				color = cd.color,
				bold = cd.bold,
				italic = cd.italic,
				align = TextFormat.parseAlign(cd.align),
			};
			tf.text = cd.text;
			return tf;
		}

		public override string ToString()
		{
			return base.ToString() + (_symbol == null ? "" : " (" + _swf + ":" + _symbol + ")");
		}
	}
}
