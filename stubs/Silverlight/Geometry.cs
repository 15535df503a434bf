// Stand-in for Silverlight 5 (System.Windows value types); not Silverlight.
using System;
using System.Globalization;

namespace System.Windows
{
	public struct Point
	{
		public Point(double x, double y) { X = x; Y = y; }
		public double X { get; set; }
		public double Y { get; set; }
		public static bool operator ==(Point a, Point b) => a.X == b.X && a.Y == b.Y;
		public static bool operator !=(Point a, Point b) => !(a == b);
		public override bool Equals(object o) => o is Point p && this == p;
		public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode();
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
	}

	public struct Size
	{
		private double _width, _height;
		public Size(double width, double height)
		{
			if (width < 0 || height < 0)
				throw new ArgumentException("Width and Height cannot be negative.");
			_width = width; _height = height;
		}
		public static Size Empty => new Size { _width = double.NegativeInfinity, _height = double.NegativeInfinity };
		public bool IsEmpty => _width < 0;
		public double Width
		{
			get => _width;
			set { if (IsEmpty) throw new InvalidOperationException("Cannot modify an empty Size."); if (value < 0) throw new ArgumentException("Width cannot be negative."); _width = value; }
		}
		public double Height
		{
			get => _height;
			set { if (IsEmpty) throw new InvalidOperationException("Cannot modify an empty Size."); if (value < 0) throw new ArgumentException("Height cannot be negative."); _height = value; }
		}
		public static bool operator ==(Size a, Size b) => a.IsEmpty && b.IsEmpty || a._width == b._width && a._height == b._height;
		public static bool operator !=(Size a, Size b) => !(a == b);
		public override bool Equals(object o) => o is Size s && this == s;
		public override int GetHashCode() => IsEmpty ? 0 : _width.GetHashCode() ^ _height.GetHashCode();
		public override string ToString() => IsEmpty ? "Empty" : string.Format(CultureInfo.InvariantCulture, "{0},{1}", _width, _height);
	}

	public struct Rect
	{
		private double _x, _y, _width, _height;
		public Rect(double x, double y, double width, double height)
		{
			if (width < 0 || height < 0)
				throw new ArgumentException("Width and Height cannot be negative.");
			_x = x; _y = y; _width = width; _height = height;
		}
		public Rect(Point point1, Point point2)
		{
			_x = Math.Min(point1.X, point2.X); _y = Math.Min(point1.Y, point2.Y);
			_width = Math.Max(Math.Max(point1.X, point2.X) - _x, 0); _height = Math.Max(Math.Max(point1.Y, point2.Y) - _y, 0);
		}
		public Rect(Point location, Size size)
		{
			if (size.IsEmpty) { this = Empty; return; }
			_x = location.X; _y = location.Y; _width = size.Width; _height = size.Height;
		}
		public static Rect Empty => new Rect { _x = double.PositiveInfinity, _y = double.PositiveInfinity, _width = double.NegativeInfinity, _height = double.NegativeInfinity };
		public bool IsEmpty => _width < 0;
		public double X { get => _x; set { if (IsEmpty) throw new InvalidOperationException("Cannot modify an empty Rect."); _x = value; } }
		public double Y { get => _y; set { if (IsEmpty) throw new InvalidOperationException("Cannot modify an empty Rect."); _y = value; } }
		public double Width
		{
			get => _width;
			set { if (IsEmpty) throw new InvalidOperationException("Cannot modify an empty Rect."); if (value < 0) throw new ArgumentException("Width cannot be negative."); _width = value; }
		}
		public double Height
		{
			get => _height;
			set { if (IsEmpty) throw new InvalidOperationException("Cannot modify an empty Rect."); if (value < 0) throw new ArgumentException("Height cannot be negative."); _height = value; }
		}
		public double Left => _x;
		public double Top => _y;
		public double Right => IsEmpty ? double.NegativeInfinity : _x + _width;
		public double Bottom => IsEmpty ? double.NegativeInfinity : _y + _height;
		public bool Contains(Point point) =>
			!IsEmpty && point.X >= _x && point.X - _width <= _x && point.Y >= _y && point.Y - _height <= _y;
		public void Intersect(Rect rect)
		{
			if (!intersectsWith(rect)) { this = Empty; return; }
			double left = Math.Max(_x, rect._x), top = Math.Max(_y, rect._y);
			_width = Math.Max(Math.Min(Right, rect.Right) - left, 0);
			_height = Math.Max(Math.Min(Bottom, rect.Bottom) - top, 0);
			_x = left; _y = top;
		}
		public void Union(Rect rect)
		{
			if (IsEmpty) { this = rect; return; }
			if (rect.IsEmpty) return;
			double left = Math.Min(_x, rect._x), top = Math.Min(_y, rect._y);
			_width = Math.Max(Math.Max(Right, rect.Right) - left, 0);
			_height = Math.Max(Math.Max(Bottom, rect.Bottom) - top, 0);
			_x = left; _y = top;
		}
		public void Union(Point point) => Union(new Rect(point, point));
		private bool intersectsWith(Rect rect) =>
			!IsEmpty && !rect.IsEmpty && rect._x <= Right && rect.Right >= _x && rect._y <= Bottom && rect.Bottom >= _y;
		public static bool operator ==(Rect a, Rect b) =>
			a.IsEmpty ? b.IsEmpty : a._x == b._x && a._y == b._y && a._width == b._width && a._height == b._height;
		public static bool operator !=(Rect a, Rect b) => !(a == b);
		public override bool Equals(object o) => o is Rect r && this == r;
		public override int GetHashCode() => IsEmpty ? 0 : _x.GetHashCode() ^ _y.GetHashCode() ^ _width.GetHashCode() ^ _height.GetHashCode();
		public override string ToString() =>
			IsEmpty ? "Empty" : string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", _x, _y, _width, _height);
	}

	public struct Thickness
	{
		public Thickness(double uniformLength) { Left = Top = Right = Bottom = uniformLength; }
		public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public double Left { get; set; }
		public double Top { get; set; }
		public double Right { get; set; }
		public double Bottom { get; set; }
		public static bool operator ==(Thickness a, Thickness b) => a.Left == b.Left && a.Top == b.Top && a.Right == b.Right && a.Bottom == b.Bottom;
		public static bool operator !=(Thickness a, Thickness b) => !(a == b);
		public override bool Equals(object o) => o is Thickness t && this == t;
		public override int GetHashCode() => Left.GetHashCode() ^ Top.GetHashCode() ^ Right.GetHashCode() ^ Bottom.GetHashCode();
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom);
	}
}
