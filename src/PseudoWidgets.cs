using System;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.PseudoInteractions.PseudoWidgets;

namespace AlveTra.PseudoDrawing
{
	public struct Point
	{
		public Point(int x, int y)
		{
			X = x;
			Y = y;
		}

		public int X { get; set; }
		public int Y { get; set; }
	}
}

namespace AlveTra.PseudoInteractions
{
	public enum MouseButtons
	{
		None,
		Left,
		Middle
	}

	public class MouseEventArgs
	{
		public MouseEventArgs(MouseButtons button, int x, int y)
		{
			Button = button;
			X = x;
			Y = y;
		}

		public MouseButtons Button { get; }
		public int X { get; }
		public int Y { get; }
		public Point Location
		{
			get { return new Point(X, Y); }
		}
	}
}

namespace AlveTra.PseudoInteractions.PseudoWidgets
{
	// A pointer shape, known by its name.
	public class Cursor
	{
		public Cursor(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	public static class Cursors
	{
		public static readonly Cursor Default = new Cursor("Default"), SizeNS = new Cursor("SizeNS"), SizeWE = new Cursor("SizeWE"),
			Hand = new Cursor("Hand"), WaitCursor = new Cursor("WaitCursor");
	}

	public class ScrollBar
	{
		public int Value { get; set; }
	}

	public class UserControl : IDisposable
	{
		// One control holds the focus at a time.
		static UserControl focused;

		// Where the pointer is on screen and which buttons are held: the platform, here the host, sets them.
		public static Point MousePosition { get; set; }
		public static MouseButtons MouseButtons { get; set; }

		public string Name { get; set; }
		public UserControl Parent { get; set; }
		public bool Enabled { get; set; } = true;
		public Cursor Cursor { get; set; } = Cursors.Default;
		public int Height { get; set; }
		// The control's top-left corner on screen.
		public Point Location { get; set; }

		public bool Focused
		{
			get { return Enabled && focused == this; }
		}

		// Only an enabled control can take the focus.
		public bool Focus()
		{
			if (Enabled)
				focused = this;
			return Focused;
		}

		public Point PointToClient(Point p)
		{
			return new Point(p.X - Location.X, p.Y - Location.Y);
		}

		// Painting belongs to the renderer, which is not part of this library: nothing to mark here.
		public void Invalidate(bool invalidateChildren)
		{
		}

		public void Dispose()
		{
			if (focused == this)
				focused = null;
		}
	}
}

namespace AlveTra.Drawing
{
	public static class CustomCursors
	{
		public static readonly Cursor CursorMove = new Cursor("CursorMove"), CursorDownArrow = new Cursor("CursorDownArrow"),
			CursorVResize = new Cursor("CursorVResize"), CursorCross = new Cursor("CursorCross"), CursorRightArrow = new Cursor("CursorRightArrow");
	}
}
