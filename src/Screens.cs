using Velvario.MPPPCL.Mpp;
using AlveTra.Screens;

namespace AlveTra.Screens
{
	public enum ScreenTypes
	{
		Gantt,
		ResourceUsage
	}

	public class View
	{
		public ScreenTypes ScreenType { get; set; }
		public ProjectFile mFile { get; set; }
	}

	public class ScreenControl
	{
		public View View { get; set; }

		// The screen moves the grid's highlight to the row under the pointer.
		public void RaiseHighlightMousePositionChanged(GridControl.GridControl grid, int y)
		{
			grid.Highlight = grid.GetRowAt(y);
			grid.Invalidate(true);
		}
	}
}

namespace AlveTra.Services
{
	public static class Global
	{
		public static bool HPPMode { get; set; }
		public static App app { get; set; }
	}

	public class App
	{
		public ScreenControl activeView { get; set; }
	}
}

namespace AlveTra.Collaboration
{
	public class CollaborationManager
	{
		public static CollaborationManager Instance { get; } = new CollaborationManager();

		// The client waits for the server's answer to an edit it sent.
		public bool WaitEditResponse { get; set; }
	}
}

namespace Velvario.TeamScheduling
{
	public static class TeamWorkSchedule
	{
		public static bool Active { get; set; }
	}
}
