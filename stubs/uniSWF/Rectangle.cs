// Stand-in for the uniSWF Flash player: pumpkin.geom.Rectangle (Flash rules) and the 2D matrix used by the display list
using UnityEngine;

namespace pumpkin.geom
{
	public class Rectangle
	{
		public float x, y, width, height;

		public Rectangle() { }

		public Rectangle(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public float left { get { return x; } set { width += x - value; x = value; } }
		public float top { get { return y; } set { height += y - value; y = value; } }
		public float right { get { return x + width; } set { width = value - x; } }
		public float bottom { get { return y + height; } set { height = value - y; } }

		public bool isEmpty() { return width <= 0 || height <= 0; }

		/// <summary>Flash: left and top edges inside, right and bottom edges outside.</summary>
		public bool contains(float px, float py)
		{
			return px >= x && px < x + width && py >= y && py < y + height;
		}

		public bool intersects(Rectangle r)
		{
			return r != null && !intersection(r).isEmpty();
		}

		/// <summary>The overlap; all zero when the rectangles do not overlap.</summary>
		public Rectangle intersection(Rectangle r)
		{
			if (r == null)
				return new Rectangle();
			float l = Mathf.Max(left, r.left), t = Mathf.Max(top, r.top);
			float rt = Mathf.Min(right, r.right), b = Mathf.Min(bottom, r.bottom);
			if (rt <= l || b <= t)
				return new Rectangle();
			return new Rectangle(l, t, rt - l, b - t);
		}

		public Rect rect => new Rect(x, y, width, height);

		public override string ToString() { return $"(x={x}, y={y}, w={width}, h={height})"; }
	}

	/// <summary>Affine 2D matrix in Flash's layout: x' = a*x + c*y + tx, y' = b*x + d*y + ty.</summary>
	internal struct Matrix2D
	{
		public float a, b, c, d, tx, ty;

		public static readonly Matrix2D identity = new Matrix2D { a = 1, d = 1 };

		/// <summary>Scale, then rotate (degrees, clockwise on a y-down stage), then move.</summary>
		public static Matrix2D Compose(float x, float y, float sx, float sy, float rotation)
		{
			float rad = rotation * Mathf.Deg2Rad, cos = Mathf.Cos(rad), sin = Mathf.Sin(rad);
			if (rotation == 0f)
			{
				cos = 1f;
				sin = 0f;
			}
			return new Matrix2D { a = cos * sx, b = sin * sx, c = -sin * sy, d = cos * sy, tx = x, ty = y };
		}

		/// <summary>p applied to m first, then this.</summary>
		public Matrix2D Then(Matrix2D m)
		{
			return new Matrix2D
			{
				a = a * m.a + c * m.b,
				b = b * m.a + d * m.b,
				c = a * m.c + c * m.d,
				d = b * m.c + d * m.d,
				tx = a * m.tx + c * m.ty + tx,
				ty = b * m.tx + d * m.ty + ty,
			};
		}

		public bool Invert(out Matrix2D inv)
		{
			float det = a * d - b * c;
			inv = identity;
			if (Mathf.Abs(det) < 1e-12f)
				return false;
			float ia = d / det, ib = -b / det, ic = -c / det, id = a / det;
			inv = new Matrix2D { a = ia, b = ib, c = ic, d = id, tx = -(ia * tx + ic * ty), ty = -(ib * tx + id * ty) };
			return true;
		}

		public Vector2 Apply(Vector2 p)
		{
			return new Vector2(a * p.x + c * p.y + tx, b * p.x + d * p.y + ty);
		}
	}

	/// <summary>Accumulates an axis-aligned box around points.</summary>
	internal struct BoundsBuilder
	{
		public bool any;
		public float minX, minY, maxX, maxY;

		public void Add(Vector2 p)
		{
			if (!any)
			{
				minX = maxX = p.x;
				minY = maxY = p.y;
				any = true;
				return;
			}
			minX = Mathf.Min(minX, p.x);
			maxX = Mathf.Max(maxX, p.x);
			minY = Mathf.Min(minY, p.y);
			maxY = Mathf.Max(maxY, p.y);
		}

		public void AddRect(Rect r, Matrix2D m)
		{
			Add(m.Apply(new Vector2(r.xMin, r.yMin)));
			Add(m.Apply(new Vector2(r.xMax, r.yMin)));
			Add(m.Apply(new Vector2(r.xMin, r.yMax)));
			Add(m.Apply(new Vector2(r.xMax, r.yMax)));
		}
	}
}
