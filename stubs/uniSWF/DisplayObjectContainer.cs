// Stand-in for the uniSWF Flash player: DisplayObjectContainer, Sprite and Stage (the display list)
using System.Collections.Generic;
using pumpkin.geom;

namespace pumpkin.display
{
	public class DisplayObjectContainer : DisplayObject
	{
		/// <summary>Kept for the callers; matrices are always computed from the current properties here.</summary>
		public static bool depreciatedInvalidateMatrixAfterAddChild;

		internal readonly List<DisplayObject> _children = new List<DisplayObject>();

		/// <summary>False: the children are not mouse targets; a hit on them counts as a hit on this container.</summary>
		public bool mouseChildrenEnabled { get; set; } = true;

		public int numChildren => _children.Count;

		/// <summary>Adds on top; an object that has a parent is moved. Null is ignored.</summary>
		public DisplayObject addChild(DisplayObject child)
		{
			return addChildAt(child, _children.Count);
		}

		public DisplayObject addChildAt(DisplayObject child, int index)
		{
			if (child == null || child == this || (child is DisplayObjectContainer c && c.contains(this)))
				return child;
			child._parent?._children.Remove(child);
			child._parent = this;
			_children.Insert(System.Math.Clamp(index, 0, _children.Count), child);
			return child;
		}

		/// <summary>Removes a direct child; null and non-children are ignored.</summary>
		public DisplayObject removeChild(DisplayObject child)
		{
			if (child == null || child._parent != this)
				return child;
			_children.Remove(child);
			child._parent = null;
			return child;
		}

		public DisplayObject removeChildAt(int index)
		{
			return index >= 0 && index < _children.Count ? removeChild(_children[index]) : null;
		}

		public DisplayObject getChildAt(int index)
		{
			return index >= 0 && index < _children.Count ? _children[index] : null;
		}

		/// <summary>The child at index as T, or null when it is something else.</summary>
		public T getChildAt<T>(int index) where T : DisplayObject
		{
			return getChildAt(index) as T;
		}

		/// <summary>The first direct child with that name.</summary>
		public DisplayObject getChildByName(string childName)
		{
			foreach (var c in _children)
				if (c.name == childName)
					return c;
			return null;
		}

		public T getChildByName<T>(string childName) where T : DisplayObject
		{
			return getChildByName(childName) as T;
		}

		public int getChildIndex(DisplayObject child)
		{
			return _children.IndexOf(child);
		}

		/// <summary>Moves a child; the index is clamped into the list.</summary>
		public void setChildIndex(DisplayObject child, int index)
		{
			if (child == null || child._parent != this)
				return;
			_children.Remove(child);
			_children.Insert(System.Math.Clamp(index, 0, _children.Count), child);
		}

		/// <summary>True for this container itself and for any object below it.</summary>
		public bool contains(DisplayObject child)
		{
			for (var o = child; o != null; o = o._parent)
				if (o == this)
					return true;
			return false;
		}

		internal override void accumulateBounds(Matrix2D m, ref BoundsBuilder bb)
		{
			base.accumulateBounds(m, ref bb);
			foreach (var c in _children)
				c.accumulateBounds(m.Then(c.localMatrix), ref bb);
		}
	}

	public class Sprite : DisplayObjectContainer
	{
	}

	/// <summary>The root of one overlay camera's display list. Units are screen pixels, y down.</summary>
	public class Stage : DisplayObjectContainer
	{
		internal Stage()
		{
			name = "stage";
		}
	}
}
