// Stand-in for the uniSWF Flash player: host-side inspection of what would be drawn (not a uniSWF API)
using System.Globalization;
using System.Text;
using pumpkin.swf;
using pumpkin.text;
using pumpkin.tweener;
using UnityEngine;

namespace pumpkin.display
{
	public static class StageInspector
	{
		/// <summary>Every visible object on every stage (lowest camera first, topmost stage last), one line each:
		/// indented path of names, symbol, screen rect [x,y,w,h] in pixels (y down), frame label, text. Then the
		/// world clips with their screen rects through the overlay camera (or Camera.main).</summary>
		public static string Dump()
		{
			var sb = new StringBuilder();
			foreach (var cam in MovieClipOverlayCameraBehaviour.liveByDepth())
			{
				var c = cam.camera;
				sb.Append("stage ").Append(cam.gameObject.name).Append(" (depth ").Append(F(c != null ? c.depth : 0f)).Append(")\n");
				foreach (var child in cam.stage._children)
					dump(sb, child, "", 1);
			}
			var view = MovieClipOverlayCameraBehaviour.instance?.camera ?? Camera.main;
			foreach (var wb in MovieClipBehaviourBase.live)
			{
				if (wb == null || wb.movieClip == null || !SwfRuntime.isLive(wb) || !wb.movieClip.visible)
					continue;
				sb.Append("world ").Append(wb.gameObject.name).Append(' ').Append(describe(wb.movieClip));
				if (view != null)
					sb.Append(' ').Append(R(worldScreenRect(wb, view)));
				sb.Append('\n');
			}
			return sb.ToString();
		}

		static void dump(StringBuilder sb, DisplayObject o, string path, int depth)
		{
			if (!o.visible)
				return;
			string p = path.Length == 0 ? nameOf(o) : path + "/" + nameOf(o);
			sb.Append(' ', depth * 2).Append(p).Append(' ').Append(describe(o)).Append(' ').Append(R(ScreenRect(o))).Append('\n');
			if (o is DisplayObjectContainer c)
				foreach (var child in c._children)
					dump(sb, child, p, depth + 1);
		}

		static string nameOf(DisplayObject o)
		{
			return string.IsNullOrEmpty(o.name) ? "<" + o.GetType().Name + ">" : o.name;
		}

		static string describe(DisplayObject o)
		{
			var sb = new StringBuilder();
			if (o is MovieClip mc)
			{
				sb.Append(mc.getSymbolName() == null ? "(empty)" : mc.swfPath + ":" + mc.getSymbolName());
				if (mc.totalFrames > 1)
					sb.Append(" frame ").Append(mc.currentFrame).Append('/').Append(mc.totalFrames);
				if (mc.currentLabel != null)
					sb.Append(" @").Append(mc.currentLabel);
			}
			else if (o is TextField tf)
				sb.Append("text \"").Append(tf.text.Replace("\n", "\\n")).Append('"');
			else
				sb.Append(o.GetType().Name);
			if (o.alpha < 1f)
				sb.Append(" alpha=").Append(F(o.alpha));
			return sb.ToString();
		}

		/// <summary>The topmost visible object with that name: stages from the top, and on a stage the objects
		/// drawn last first (children over their parent).</summary>
		public static DisplayObject FindVisible(string name)
		{
			var cams = MovieClipOverlayCameraBehaviour.liveByDepth();
			for (int i = cams.Count - 1; i >= 0; i--)
			{
				var found = find(cams[i].stage, name);
				if (found != null)
					return found;
			}
			return null;
		}

		static DisplayObject find(DisplayObject o, string name)
		{
			if (!o.visible)
				return null;
			if (o is DisplayObjectContainer c)
				for (int i = c._children.Count - 1; i >= 0; i--)
				{
					var f = find(c._children[i], name);
					if (f != null)
						return f;
				}
			return o.name == name && !(o is Stage) ? o : null;
		}

		/// <summary>The object's box (its art and its children's) in stage pixels, y down.</summary>
		public static Rect ScreenRect(DisplayObject o)
		{
			return o == null ? new Rect() : o.getBounds(null).rect;
		}

		/// <summary>Forgets tweens, loaded swfs, textures and the pointer state (between tests).</summary>
		public static void Reset()
		{
			Tweener.Clear();
			MovieClipPlayer.clearContextCache();
			MovieClipPlayer.rootResourceLoader.Clear();
			TextureManager.instance.Clear();
			SwfRuntime.Reset();
		}

		static Rect worldScreenRect(MovieClipBehaviourBase wb, Camera cam)
		{
			var r = wb.movieClip.getBounds(null).rect;
			var bb = new pumpkin.geom.BoundsBuilder();
			foreach (var corner in new[] { new Vector2(r.xMin, r.yMin), new Vector2(r.xMax, r.yMin), new Vector2(r.xMin, r.yMax), new Vector2(r.xMax, r.yMax) })
			{
				var s = cam.WorldToScreenPoint(wb.toWorld(corner));
				bb.Add(new Vector2(s.x, Screen.height - s.y));
			}
			return Rect.MinMaxRect(bb.minX, bb.minY, bb.maxX, bb.maxY);
		}

		static string R(Rect r)
		{
			return "[" + F(r.x) + "," + F(r.y) + "," + F(r.width) + "," + F(r.height) + "]";
		}

		static string F(float v)
		{
			return System.Math.Round(v, 1).ToString(CultureInfo.InvariantCulture);
		}
	}
}
