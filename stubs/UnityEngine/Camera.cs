// Stand-in for the Unity engine: Camera, with orthographic (and perspective) screen/world maths.
using System;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float depth { get; set; }

		// Normalized viewport rectangle on the screen.
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
		public int pixelWidth => (int)pixelRect.width;
		public int pixelHeight => (int)pixelRect.height;
		public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

		// Enabled camera on an active object tagged (or else named) "MainCamera"; else the first enabled camera.
		public static Camera main
		{
			get
			{
				Camera named = null, first = null;
				foreach (Camera c in FindObjectsOfType(typeof(Camera)))
				{
					if (!c.enabled) continue;
					if (c.go.tag == "MainCamera") return c;
					if (named == null && c.go.name == "MainCamera") named = c;
					if (first == null) first = c;
				}
				return named ?? first;
			}
		}

		// Half sizes of the view at a distance in front of the camera, in world units.
		Vector2 HalfExtents(float distance)
		{
			float halfH = orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
			return new Vector2(halfH * aspect, halfH);
		}

		// x, y in screen pixels (y up), z = distance in front of the camera.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Rect pr = pixelRect;
			float vx = pr.width == 0 ? 0 : (position.x - pr.x) / pr.width;
			float vy = pr.height == 0 ? 0 : (position.y - pr.y) / pr.height;
			return ViewportToWorldPoint(new Vector3(vx, vy, position.z));
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfExtents(position.z);
			var local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfExtents(local.z);
			float vx = half.x == 0 ? 0.5f : (local.x / half.x + 1f) / 2f;
			float vy = half.y == 0 ? 0.5f : (local.y / half.y + 1f) / 2f;
			return new Vector3(vx, vy, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			Rect pr = pixelRect;
			return new Vector3(pr.x + v.x * pr.width, pr.y + v.y * pr.height, v.z);
		}
	}
}
