// Stand-in for the uniSWF Flash player: DisplayObject (position, scale, rotation, bounds, coordinate conversion)
using pumpkin.events;
using pumpkin.geom;
using UnityEngine;

namespace pumpkin.display
{
	public class DisplayObject : EventDispatcher
	{
		public string name;
		public object userData;

		float _x, _y, _scaleX = 1f, _scaleY = 1f, _rotation, _alpha = 1f;
		bool _visible = true;
		internal DisplayObjectContainer _parent;
		Stage _assignedStage;

		/// <summary>The placeholder art's box in local space, when the symbol has own art.</summary>
		internal Rect artBounds;
		internal bool hasArt;

		public float x { get { return _x; } set { _x = value; } }
		public float y { get { return _y; } set { _y = value; } }
		public float scaleX { get { return _scaleX; } set { _scaleX = value; } }
		public float scaleY { get { return _scaleY; } set { _scaleY = value; } }
		/// <summary>Degrees, clockwise on screen.</summary>
		public float rotation { get { return _rotation; } set { _rotation = value; } }
		public float alpha { get { return _alpha; } set { _alpha = value; } }
		public bool visible { get { return _visible; } set { _visible = value; } }
		public bool mouseEnabled { get; set; } = true;

		public DisplayObjectContainer parent => _parent;

		/// <summary>The stage this object sits on (through its parents). A root that is on no stage answers the
		/// stage assigned to it, or null.</summary>
		public Stage stage
		{
			get
			{
				DisplayObject o = this;
				while (o._parent != null)
					o = o._parent;
				return o as Stage ?? o._assignedStage;
			}
			set { _assignedStage = value; }
		}

		internal override EventDispatcher bubbleParent => _parent;

		internal Matrix2D localMatrix => Matrix2D.Compose(_x, _y, _scaleX, _scaleY, _rotation);

		/// <summary>Local space to the root's parent space (the stage for objects on a stage).</summary>
		internal Matrix2D globalMatrix
		{
			get
			{
				var m = localMatrix;
				for (var p = _parent; p != null; p = p._parent)
					m = p.localMatrix.Then(m);
				return m;
			}
		}

		/// <summary>Own art that can be hit and measured (placeholder box, or a text field's box).</summary>
		internal virtual bool ownArt(out Rect r)
		{
			r = artBounds;
			return hasArt;
		}

		internal virtual void accumulateBounds(Matrix2D m, ref BoundsBuilder bb)
		{
			if (ownArt(out var r))
				bb.AddRect(r, m);
		}

		internal Rect boundsUnder(Matrix2D m)
		{
			var bb = new BoundsBuilder();
			accumulateBounds(m, ref bb);
			if (!bb.any)
			{
				var o = m.Apply(Vector2.zero);
				return new Rect(o.x, o.y, 0f, 0f);
			}
			return Rect.MinMaxRect(bb.minX, bb.minY, bb.maxX, bb.maxY);
		}

		/// <summary>The box around this object's art and its children's art, in targetSpace's coordinates
		/// (null = the root's parent space, i.e. the stage).</summary>
		public Rectangle getBounds(DisplayObject targetSpace)
		{
			var m = globalMatrix;
			if (targetSpace != null && targetSpace.globalMatrix.Invert(out var inv))
				m = inv.Then(m);
			var r = boundsUnder(m);
			return new Rectangle(r.x, r.y, r.width, r.height);
		}

		public Vector2 localToGlobal(Vector2 p)
		{
			return globalMatrix.Apply(p);
		}

		public Vector2 globalToLocal(Vector2 p)
		{
			return globalMatrix.Invert(out var inv) ? inv.Apply(p) : Vector2.zero;
		}

		/// <summary>Width of the art with the children, times the scale (rotation included). Setting it rescales.</summary>
		public virtual float width
		{
			get { return boundsUnder(localMatrix).width; }
			set
			{
				float w = boundsUnder(Matrix2D.identity).width;
				if (w > 0f)
					scaleX = value / w;
			}
		}

		public virtual float height
		{
			get { return boundsUnder(localMatrix).height; }
			set
			{
				float h = boundsUnder(Matrix2D.identity).height;
				if (h > 0f)
					scaleY = value / h;
			}
		}

		/// <summary>True when the stage point lies on this object's own art.</summary>
		internal bool hitsOwnArt(Vector2 stagePoint)
		{
			if (!ownArt(out var r) || r.width <= 0f || r.height <= 0f)
				return false;
			if (!globalMatrix.Invert(out var inv))
				return false;
			var p = inv.Apply(stagePoint);
			return p.x >= r.xMin && p.x <= r.xMax && p.y >= r.yMin && p.y <= r.yMax;
		}

		/// <summary>Visible itself and through every parent.</summary>
		internal bool visibleInTree
		{
			get
			{
				for (DisplayObject o = this; o != null; o = o._parent)
					if (!o._visible)
						return false;
				return true;
			}
		}

		public override string ToString()
		{
			return GetType().Name + (string.IsNullOrEmpty(name) ? "" : " '" + name + "'");
		}
	}
}
