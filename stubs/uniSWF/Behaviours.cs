// Stand-in for the uniSWF Flash player: the MonoBehaviours (overlay camera with its Stage, world clips)
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.swf;
using UnityEngine;

/// <summary>Puts a Stage over its camera: the stage is drawn over the screen (pixels, y down) and gets the
/// pointer as Flash mouse events.</summary>
public class MovieClipOverlayCameraBehaviour : MonoBehaviour
{
	/// <summary>Name of the GameObject whose behaviour is <see cref="instance"/>.</summary>
	public static string overlayCameraName = "Main Camera";

	static readonly List<MovieClipOverlayCameraBehaviour> _live = new List<MovieClipOverlayCameraBehaviour>();
	static int _created;

	Stage _stage;
	int _order;

	/// <summary>The live behaviour on the active GameObject named overlayCameraName, or null.</summary>
	public static MovieClipOverlayCameraBehaviour instance
	{
		get
		{
			foreach (var b in _live)
				if (b != null && b.gameObject.name == overlayCameraName && b.gameObject.activeInHierarchy)
					return b;
			return null;
		}
	}

	public Stage stage
	{
		get
		{
			if (_stage == null)
			{
				_stage = new Stage();
				_order = ++_created;
				if (this != null && !_live.Contains(this))
					_live.Add(this);
				SwfRuntime.Ensure();
			}
			return _stage;
		}
	}

	public new Camera camera => GetComponent<Camera>();

	void Awake()
	{
		_ = stage;
	}

	void Update()
	{
		SwfRuntime.Tick();
	}

	void OnDestroy()
	{
		_live.Remove(this);
	}

	/// <summary>The live, active behaviours, lowest camera first (ties: the earlier-made first), so the last one
	/// is on top.</summary>
	internal static List<MovieClipOverlayCameraBehaviour> liveByDepth()
	{
		_live.RemoveAll(b => b == null);
		var list = _live.FindAll(b => SwfRuntime.isLive(b));
		list.Sort((p, q) =>
		{
			float dp = p.camera != null ? p.camera.depth : 0f, dq = q.camera != null ? q.camera.depth : 0f;
			return dp != dq ? dp.CompareTo(dq) : p._order.CompareTo(q._order);
		});
		return list;
	}
}

namespace pumpkin.swf
{
	/// <summary>A clip placed in the world at its GameObject's transform: one Flash pixel is
	/// drawScale * the camera's world units per pixel (see calcOthoScale), x right and y down from the transform.
	/// The clip sits in a root whose scale does that mapping, so movieClip.localToGlobal and getBounds(null)
	/// answer world units around the transform (y up).</summary>
	public abstract class MovieClipBehaviourBase : MonoBehaviour
	{
		internal static readonly List<MovieClipBehaviourBase> live = new List<MovieClipBehaviourBase>();

		public string swf;
		public string symbolName;
		public Vector2 drawScale = Vector2.one;
		/// <summary>Playback rate; 0 = the swf's own.</summary>
		public float fps;
		public MovieClip movieClip;
		/// <summary>World units per Flash pixel from the camera (1 until calcOthoScale).</summary>
		public float othoScale = 1f;

		internal abstract bool animates { get; }

		readonly Sprite root = new Sprite();

		/// <summary>(Re)builds movieClip from swf and symbolName; nothing while either is unset.</summary>
		public void Awake()
		{
			if (!live.Contains(this))
				live.Add(this);
			SwfRuntime.Ensure();
			if (GetComponent<Renderer>() == null)
			{
				gameObject.AddComponent<MeshFilter>();
				gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Transparent"));
			}
			if (string.IsNullOrEmpty(swf) || string.IsNullOrEmpty(symbolName))
				return;
			if (movieClip != null)
				root.removeChild(movieClip);
			movieClip = new MovieClip(swf, symbolName);
			root.addChild(movieClip);
			fitRoot();
			if (!animates)
				movieClip.stopAll();
		}

		void fitRoot()
		{
			root.scaleX = drawScale.x * othoScale;
			root.scaleY = -drawScale.y * othoScale;
		}

		/// <summary>Makes one Flash pixel (times drawScale) one screen pixel of this orthographic camera.</summary>
		public void calcOthoScale(Camera cam)
		{
			if (cam != null && cam.pixelHeight > 0)
				othoScale = 2f * cam.orthographicSize / cam.pixelHeight;
			fitRoot();
		}

		void Update()
		{
			SwfRuntime.Tick();
		}

		void OnDestroy()
		{
			live.Remove(this);
		}

		/// <summary>World position of a point in the root's space (what movieClip.getBounds(null) answers).</summary>
		internal Vector3 toWorld(Vector2 p)
		{
			return transform.TransformPoint(new Vector3(p.x, p.y, 0f));
		}
	}
}

/// <summary>An animated clip in the world.</summary>
public class MovieClipBehaviour : MovieClipBehaviourBase
{
	internal override bool animates => true;
}

/// <summary>A clip in the world drawn once: its timelines do not advance.</summary>
public class StaticMovieClipBehaviour : MovieClipBehaviourBase
{
	internal override bool animates => false;
}
