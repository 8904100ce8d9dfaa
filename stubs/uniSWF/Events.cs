// Stand-in for the uniSWF Flash player: events (CEvent, MouseEvent, EventDispatcher), Flash-style with bubbling
using System.Collections.Generic;

namespace pumpkin.events
{
	public class CEvent
	{
		public string type;
		public bool bubbles;
		public EventDispatcher target { get; internal set; }
		public EventDispatcher currentTarget { get; internal set; }
		internal bool stopped, stoppedNow;

		public CEvent(string type, bool bubbles = false)
		{
			this.type = type;
			this.bubbles = bubbles;
		}

		public void stopPropagation() { stopped = true; }

		public void stopImmediatePropagation() { stopped = stoppedNow = true; }

		public override string ToString() { return "[CEvent type=" + type + "]"; }
	}

	public class MouseEvent : CEvent
	{
		public const string MOUSE_DOWN = "mouseDown";
		public const string MOUSE_UP = "mouseUp";
		public const string MOUSE_MOVE = "mouseMove";
		public const string CLICK = "click";
		public const string MOUSE_LEAVE = "mouseLeave";

		/// <summary>Pointer position in stage pixels, y down.</summary>
		public float stageX, stageY;

		public MouseEvent(string type, float stageX, float stageY, bool bubbles = true) : base(type, bubbles)
		{
			this.stageX = stageX;
			this.stageY = stageY;
		}
	}

	public class EventDispatcher
	{
		public delegate void EventCallback(CEvent e);

		Dictionary<string, List<EventCallback>> _listeners;

		/// <summary>Adding the same handler twice for one type keeps one copy, as in Flash.</summary>
		public void addEventListener(string type, EventCallback handler)
		{
			if (type == null || handler == null)
				return;
			if (_listeners == null)
				_listeners = new Dictionary<string, List<EventCallback>>();
			if (!_listeners.TryGetValue(type, out var list))
				_listeners[type] = list = new List<EventCallback>();
			if (!list.Contains(handler))
				list.Add(handler);
		}

		public void removeEventListener(string type, EventCallback handler)
		{
			if (type != null && _listeners != null && _listeners.TryGetValue(type, out var list))
				list.Remove(handler);
		}

		public void removeAllEventListeners(string type)
		{
			if (type != null && _listeners != null)
				_listeners.Remove(type);
		}

		public void removeAllEventListeners()
		{
			_listeners = null;
		}

		public bool hasEventListener(string type)
		{
			return type != null && _listeners != null && _listeners.TryGetValue(type, out var list) && list.Count > 0;
		}

		/// <summary>The parent an event bubbles to; display objects answer their container.</summary>
		internal virtual EventDispatcher bubbleParent => null;

		/// <summary>Runs the listeners of this object, then (if the event bubbles) of each parent up to the stage.
		/// The chain is fixed before the first listener runs.</summary>
		public bool dispatchEvent(CEvent e)
		{
			if (e == null)
				return false;
			if (e.target == null)
				e.target = this;
			var chain = new List<EventDispatcher> { this };
			if (e.bubbles)
				for (var p = bubbleParent; p != null; p = p.bubbleParent)
					chain.Add(p);
			foreach (var node in chain)
			{
				node.invokeListeners(e);
				if (e.stopped)
					break;
			}
			return true;
		}

		internal void invokeListeners(CEvent e)
		{
			if (_listeners == null || !_listeners.TryGetValue(e.type, out var list) || list.Count == 0)
				return;
			e.currentTarget = this;
			foreach (var handler in list.ToArray())
			{
				handler(e);
				if (e.stoppedNow)
					break;
			}
		}
	}
}
