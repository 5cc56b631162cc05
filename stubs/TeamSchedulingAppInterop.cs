// Stand-in for the team scheduling app's floating work-schedule panel, which this library does not
// hold: whether the panel is visible and whether the pointer is over it are plain state the host sets.
namespace Velvario.TeamScheduling
{
	public static class TeamSchedulingAppInterop
	{
		public static bool PanelVisible { get; set; }
		public static bool PanelMouseOver { get; set; }

		public static bool GetWorkScheduleFloatingPanelIsVisible()
		{
			return PanelVisible;
		}

		public static bool GetWorkScheduleFloatingPanelIsMouseOver()
		{
			return PanelMouseOver;
		}

		public static void HideWorkScheduleFloatingPanel()
		{
			PanelVisible = false;
		}
	}
}
