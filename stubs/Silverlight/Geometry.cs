// Stand-in for Silverlight 5 (System.Windows value types); not Silverlight.
using System;
using System.Globalization;

namespace System.Windows
{
	public struct Point
	{
		public Point(double x, double y) { X = x; Y = y; }
		public double X { get; }
		public double Y { get; }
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
		public double Width => _width;
		public double Height => _height;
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
		public static Rect Empty => new Rect { _x = double.PositiveInfinity, _y = double.PositiveInfinity, _width = double.NegativeInfinity, _height = double.NegativeInfinity };
		public bool IsEmpty => _width < 0;
		public double Width => _width;
		public double Height => _height;
		public double Left => _x;
		public double Top => _y;
		public double Right => IsEmpty ? double.NegativeInfinity : _x + _width;
		public double Bottom => IsEmpty ? double.NegativeInfinity : _y + _height;
		public bool Contains(Point point) =>
			!IsEmpty && point.X >= _x && point.X - _width <= _x && point.Y >= _y && point.Y - _height <= _y;
		public override bool Equals(object o) =>
			o is Rect r && (IsEmpty ? r.IsEmpty : _x == r._x && _y == r._y && _width == r._width && _height == r._height);
		public override int GetHashCode() => IsEmpty ? 0 : _x.GetHashCode() ^ _y.GetHashCode() ^ _width.GetHashCode() ^ _height.GetHashCode();
		public override string ToString() =>
			IsEmpty ? "Empty" : string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", _x, _y, _width, _height);
	}

	public struct Thickness
	{
		/// <summary>
		/// The length is ignored and no sides are kept. Silverlight's Thickness sets Left, Top,
		/// Right and Bottom to it.
		/// </summary>
		public Thickness(double uniformLength) { }
	}
}
