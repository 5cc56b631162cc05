/*
 * xUnit tests that drive one grid through pointer moves, presses, releases and double-clicks, and
 * check cursors, hover state, the selection, drag results, auto-fit widths and the events raised.
 * Build returns a fresh grid for each case after resetting the static pointer, team-schedule and
 * collaboration state. Move, Drag and DoubleClick replay input in the order the platform gives it.
 * Cells and Rows turn the selection into sortable text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlveTra.Collaboration;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.PseudoInteractions.PseudoWidgets;
using AlveTra.Screens;
using AlveTra.Services;
using Velvario.MPPPCL.Model;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.UILogic.GridControl;
using Velvario.TeamScheduling;
using Xunit;
using Grid = AlveTra.GridControl.GridControl;

// Statics (pointer, focus, panel) are shared, so every test stays in this one class and runs in turn.
public class GridControlTests
{
	// Columns: row header 0-40, outline Name 40-160, Duration 160-240; header 0-20. Rows 20 px each from
	// y 20: summary (plus/minus), subproject task, task with a hyperlink, recurring task, resource,
	// assignment; three placeholder rows from y 140 to 200.
	static Grid Build()
	{
		// Statics carry over from earlier tests, so each build resets them before the grid is
		// made.
		UserControl.MouseButtons = MouseButtons.None;
		TeamWorkSchedule.Active = false;
		CollaborationManager.Instance.WaitEditResponse = false;
		var g = new Grid { Height = 200 };
		g.TColumns.Height = 20;
		foreach (var (width, text, type) in new[] { (40, 10, 0), (120, 147, (int)FieldTypes.Outline), (80, 93, 0) })
			g.TColumns.Add(new TColumn(g.TColumns) { Width = width, TextWidth = text, FieldType = type });
		var resource = new Resource();
		// The assignment's Task is a new Task that is no row's Tag.
		var assignment = new ResourceAssignment { Task = new Task(), DrawStart = 170, DrawFinish = 230, DrawOffset = new Point(0, 40), DrawHeight = 20, IsUnscheduled = true };
		foreach (var (tag, tag2, indent) in new (object, object, int)[] { (new Task(), null, 16), (new Task(), null, 32), (new Task(), null, 32),
			(new Task { Recurring = true, RecurringTask = "weekly" }, null, 16), (resource, null, 0), (resource, assignment, 16) })
		{
			var row = new TRow(g.TRows, g.TColumns) { Tag = tag, Tag2 = tag2, Indent = indent };
			row.Cells[1].Indent = indent;
			// With a text width of 130, a cell indented 32 in a 150-px outline column has 118 px
			// of room, which takes two lines.
			row.Cells[1].TextWidth = 130;
			g.TRows.Add(row);
		}
		g.TRows[0].HasPlusMinus = g.TRows[0].Cells[1].ShowPlusMinus = true;
		g.TRows[1].Cells[2].ShouldRefreshSubproject = true;
		g.TRows[2].Cells[2].HasHyperlink = true;
		g.TRows[2].Cells[2].TextWidth = 40;
		var file = new ProjectFile();
		file.AllResourceAssignments.Add(assignment);
		var screen = new ScreenControl { View = new View { mFile = file } };
		g.mFile = file;
		g.mView = screen.View;
		g.ScreenControlParent = screen;
		Global.app = new App { activeView = screen };
		// The rows end at y 140, so placeholders are added at 140, 160 and 180 until the bottom
		// reaches 200.
		g.RefreshPlaceHolderLocation();
		return g;
	}

	static void Move(Grid g, int x, int y)
	{
		// The static pointer position is set before the move, the same way the platform sets it.
		UserControl.MousePosition = new Point(x, y);
		g.OnMouseMove(new MouseEventArgs(UserControl.MouseButtons, x, y));
	}

	// Presses at the first point (moving there first, as the platform does), drags through the others, releases.
	static void Drag(Grid g, params (int X, int Y)[] points)
	{
		Move(g, points[0].X, points[0].Y);
		UserControl.MouseButtons = MouseButtons.Left;
		g.OnMouseDown(new MouseEventArgs(MouseButtons.Left, points[0].X, points[0].Y));
		foreach (var p in points.Skip(1))
			Move(g, p.X, p.Y);
		g.OnMouseUp(new MouseEventArgs(MouseButtons.Left, points.Last().X, points.Last().Y));
		UserControl.MouseButtons = MouseButtons.None;
	}

	static void DoubleClick(Grid g, int x, int y)
	{
		Drag(g, (x, y));
		g.OnDoubleClick(EventArgs.Empty);
	}

	static string Cells(Grid g)
	{
		return string.Join(" ", g.SelectedCells.InRowMajorOrder().Select(c => (c.PRow.RowIndex >= 0 ? c.PRow.RowIndex + "" : "e" + g.TRowsEmpty.IndexOf(c.PRow)) + "," + c.PColumn.ColumnIndex));
	}

	static string Rows(Grid g)
	{
		// The labels are sorted as strings, so placeholder labels like "e0" come after the digit
		// labels.
		return string.Join(" ", g.SelectedRows.Select(r => r.RowIndex >= 0 ? r.RowIndex + "" : "e" + g.TRowsEmpty.IndexOf(r)).OrderBy(s => s));
	}

	[Fact]
	public void Hover_TracksOneCellAndTheSubprojectPopover()
	{
		var g = Build();
		var popovers = new List<string>();
		// The popover expectations are that entering row 1's subproject cell shows it once, and
		// that leaving the cells hides it once.
		g.ShowSubprojectRefreshPopover += (cell, x, y, col, row) => popovers.Add($"show {row},{col}");
		g.DoNotShowSubprojectRefreshPopover += () => popovers.Add("hide");
		Move(g, 200, 50);
		Move(g, 200, 70);
		Assert.Equal(new Point(2, 2), g.HoveredCell);
		Assert.False(g.TRows[1].Cells[2].Hovered);
		Assert.True(g.TRows[2].Cells[2].Hovered);
		Move(g, 200, 10);
		Assert.Null(g.HoveredCell);
		Assert.False(g.TRows[2].Cells[2].Hovered);
		Assert.Equal(new[] { "show 1,2", "hide" }, popovers);
	}

	[Theory]
	[InlineData(100, 10, "CursorDownArrow")]
	[InlineData(160, 10, "CursorVResize")]
	[InlineData(300, 10, "Default")]
	[InlineData(20, 10, "CursorCross")]
	[InlineData(20, 30, "CursorRightArrow")]
	[InlineData(20, 40, "SizeNS")]
	[InlineData(200, 30, "CursorCross")]
	[InlineData(50, 30, "Default")]
	[InlineData(170, 70, "Hand")]
	[InlineData(70, 30, "SizeWE")]
	public void Pointer_ShowsTheCursorOfItsZone(int x, int y, string cursor)
	{
		var g = Build();
		Move(g, x, y);
		Assert.Equal(cursor, g.Cursor.Name);
	}

	[Fact]
	public void FillHandleAndCollaborativeWait_OverrideTheCursor()
	{
		var g = Build();
		// A click at 200,30 selects cell 0,2, whose bottom-right corner is 240,40; the point
		// 241,40 is within FillGrip of it.
		Drag(g, (200, 30));
		Move(g, 241, 40);
		Assert.Equal("CursorCross", g.Cursor.Name);
		g.IsCollaborative = true;
		CollaborationManager.Instance.WaitEditResponse = true;
		Move(g, 200, 70);
		Assert.Equal("WaitCursor", g.Cursor.Name);
	}

	[Fact]
	public void DragHeaderBorder_ResizesTheColumn()
	{
		var g = Build();
		// The press takes Name's left edge, 40, as resizeFrom, so the release at 190 gives a width
		// of 190 - 40 = 150.
		Drag(g, (160, 10), (190, 10));
		Assert.Equal(150, g.TColumns[1].Width);
	}

	[Fact]
	public void DragRowHeaderBorder_ResizesTheRow()
	{
		var g = Build();
		// Row 0 starts at y 20, so dragging its bottom border to 55 gives a height of 35.
		Drag(g, (20, 40), (20, 55));
		Assert.Equal(35, g.TRows[0].Height);
	}

	[Fact]
	public void DragSelectedHeader_MovesTheColumnAndItsCells()
	{
		var g = Build();
		TColumn name = g.TColumns[1];
		// The first click selects Name; a press on a header that is already selected becomes a
		// move, and x 200 lands in column 2. The column is moving down the list, so MoveTo puts it
		// after that column.
		Drag(g, (100, 10));
		Drag(g, (100, 10), (200, 10));
		Assert.Equal(2, name.ColumnIndex);
		Assert.All(g.TRows.Concat(g.TRowsEmpty), r => Assert.Same(name, r.Cells[2].PColumn));
	}

	[Fact]
	public void DragSelectedRowHeader_MovesTheRows()
	{
		var g = Build();
		TRow first = g.TRows[0];
		Drag(g, (20, 30));
		// y 70 is row 2; the selected row moves down, so it is placed after row 2 and ends up at
		// index 2.
		Drag(g, (20, 30), (20, 70));
		Assert.Equal(2, first.RowIndex);
	}

	[Fact]
	public void DragCells_SelectsTheRange()
	{
		var g = Build();
		Drag(g, (200, 30), (100, 70));
		Assert.Equal("0,1 0,2 1,1 1,2 2,1 2,2", Cells(g));
		Drag(g, (100, 30), (300, 50));
		Assert.Equal("0,1 0,2 1,1 1,2", Cells(g));
		// y 150 lies in the first placeholder row (140-160), so the range reaches into TRowsEmpty.
		Drag(g, (200, 110), (200, 150));
		Assert.Equal("4,2 5,2 e0,2", Cells(g));
		Drag(g, (200, 150), (200, 130));
		Assert.Equal("5,2 e0,2", Cells(g));
		// Dragging up into the header is expected to stop the range at row 0.
		Drag(g, (200, 50), (100, 10));
		Assert.Equal("0,1 0,2 1,1 1,2", Cells(g));
	}

	[Fact]
	public void ShiftDragOverCells_MovesTheAnchor()
	{
		var g = Build();
		Drag(g, (200, 30));
		g.KeyShift = true;
		Drag(g, (200, 30), (100, 70));
		Assert.Same(g.TRows[2].Cells[1], g.SelectedCells.FirstSelectedCell);
		Assert.Equal("0,2 2,1", Cells(g));
	}

	[Fact]
	public void DragRowHeader_SelectsRowsAndScrollsTheEdgeRowIn()
	{
		var g = Build();
		// Height changes without a refresh, so the three placeholder rows from Build stay.
		g.Height = 100;
		Drag(g, (20, 30), (20, 90));
		Assert.Equal("0 1 2 3", Rows(g));
		Assert.Equal("0,0 0,1 0,2 1,0 1,1 1,2 2,0 2,1 2,2 3,0 3,1 3,2", Cells(g));
		Assert.Equal(1, g.vScrollBar.Value);
		// Past the last row when the rows fill the grid and no placeholder row is left.
		g = Build();
		g.Height = 100;
		// With Height 100 the rows already reach y 140, which is past 100, so the refresh leaves
		// no placeholder rows.
		g.RefreshPlaceHolderLocation();
		Drag(g, (20, 30), (20, 150));
		Assert.Equal("0 1 2 3 4 5", Rows(g));
		Assert.Equal(2, g.vScrollBar.Value);
	}

	[Fact]
	public void DragRowHeader_CrossesIntoPlaceholderRowsAndBack()
	{
		var g = Build();
		Drag(g, (20, 110), (20, 150));
		Assert.Equal("4 5 e0", Rows(g));
		g = Build();
		Drag(g, (20, 110), (20, 150), (20, 70));
		Assert.Equal("2 3 4", Rows(g));
		g = Build();
		Drag(g, (20, 170), (20, 130));
		Assert.Equal("5 e0 e1", Rows(g));
		g = Build();
		Drag(g, (20, 150), (20, 190));
		Assert.Equal("e0 e1 e2", Rows(g));
	}

	[Fact]
	public void DragHeader_SelectsColumns()
	{
		var g = Build();
		Drag(g, (100, 10), (200, 10));
		Assert.Equal(new[] { g.TColumns[1], g.TColumns[2] }, g.SelectedColumns);
		Assert.True(g.SelectedCells.IsEmpty);
		g = Build();
		Drag(g, (100, 10), (300, 50));
		Assert.Equal(new[] { g.TColumns[1], g.TColumns[2] }, g.SelectedColumns);
	}

	[Fact]
	public void DragOutline_SnapsTheIndent()
	{
		var g = Build();
		// The press at 60 is in the outline zone of Name, which starts at 40; at 82 the offset is
		// 42 / 20 = 2.1, which rounds to 2 steps, giving an indent of 40.
		Drag(g, (60, 30), (82, 30));
		Assert.Equal(40, g.TRows[0].Cells[1].Indent);
		Assert.Equal(40, g.TRows[0].Indent);
		g.ReadOnly = true;
		// Read-only, the drag toward 45 (0.25 rounds to 0 steps) is expected to leave the indent
		// at 40.
		Drag(g, (85, 30), (45, 30));
		Assert.Equal(40, g.TRows[0].Indent);
	}

	[Fact]
	public void DragFillHandle_GrowsAlongRowsInTheFillColumn()
	{
		var g = Build();
		Drag(g, (200, 30));
		// 238,38 is within 3 of the 240,40 corner of cell 0,2; dragging to row 3 (y 80-100) fills
		// column 2 down to it.
		Drag(g, (238, 38), (100, 90));
		Assert.Equal("0,2 1,2 2,2 3,2", Cells(g));
	}

	[Fact]
	public void DoubleClickHeader_AsksToFormatTheColumn()
	{
		var g = Build();
		TColumn asked = null;
		g.ShowColumnFormatting += c => asked = c;
		DoubleClick(g, 100, 10);
		Assert.Same(g.TColumns[1], asked);
	}

	[Fact]
	public void DoubleClickHeaderBorder_AutoFitsTheColumn()
	{
		var g = Build();
		// 162 is within 3 of Name's border at 160; text 147 rounds up to a multiple of 5, giving
		// 150. The row heights match ResetNumberOfRowsForWrappedRows at that width: indents 16 and
		// 0 take one line, indent 32 takes two.
		DoubleClick(g, 162, 10);
		Assert.Equal(new[] { 40, 150, 80 }, g.TColumns.Select(c => c.Width));
		Assert.Equal(new[] { 20, 40, 40, 20, 20, 20 }, g.TRows.Select(r => r.Height));
		g.TColumns[2].Width = 0;
		// Name is now 150 wide, so Duration starts at 190 and its zero-width border lies there;
		// text 93 rounds up to 95.
		DoubleClick(g, 188, 10);
		Assert.Equal(95, g.TColumns[2].Width);
		g.TColumns[2].FieldType = (int)FieldTypes.Fake;
		g.TColumns[2].TextWidth = 200;
		// The border is now at 285; a Fake column is expected to keep 95 even with 200 px of text.
		DoubleClick(g, 282, 10);
		Assert.Equal(95, g.TColumns[2].Width);
	}

	[Fact]
	public void DoubleClickRow_AsksForItsDetailsAndKeepsTheSelection()
	{
		var g = Build();
		var asked = new List<string>();
		// Matches on Tag or Tag2, so the resource is found at row 4, the first row that carries
		// it.
		string Row(object tag) => "row " + g.TRows.FindIndex(r => r.Tag == tag || r.Tag2 == tag);
		// A details dialog may change the selection; the grid puts it back.
		g.ShowTaskInfo += (t, field) => { asked.Add($"task {Row(t)} {field}"); g.SelectAll(false); };
		g.ShowReccuringTaskInfo += t => asked.Add("recurring " + Row(t));
		g.ShowResourceInfo += r => asked.Add("resource " + Row(r));
		g.ShowAssignmentInfo += a => asked.Add("assignment " + Row(a));
		((Task)g.TRows[1].Tag).IsGroup = true;
		((Task)g.TRows[2].Tag).IsNull = true;
		// The ShowTaskInfo handler clears the selection, yet cell 0,2 is expected to be selected
		// again afterward.
		DoubleClick(g, 200, 30);
		Assert.Equal("0,2", Cells(g));
		// The group row, the null row and the placeholder row at y 150 add nothing to asked.
		foreach (int y in new[] { 50, 70, 90, 110, 130, 150 })
			DoubleClick(g, 200, y);
		g.Parent = new UserControl { Name = "panelGridUnassigned" };
		DoubleClick(g, 100, 30);
		g.Parent = null;
		g.mView.ScreenType = ScreenTypes.ResourceUsage;
		DoubleClick(g, 200, 50);
		DoubleClick(g, 200, 30);
		// The last entry names a task that is in no row and has a null field, which interpolation
		// prints as empty.
		Assert.Equal(new[] { "task row 0 0", "recurring row 3", "resource row 4", "assignment row 5", "task row -1 " }, asked);
	}

	[Fact]
	public void ExpandColumns_WidensColumnsNarrowerThanTheirText()
	{
		var g = Build();
		g.TColumns[2].FieldType = (int)FieldTypes.Fake;
		// Name, 120 wide with 147 px of text, grows to 150; the row header (text 10) and the Fake
		// Duration column keep their widths.
		g.ExpandColumns();
		Assert.Equal(new[] { 40, 150, 80 }, g.TColumns.Select(c => c.Width));
	}

	[Fact]
	public void LeavingTheCells_HidesTheTeamPanelUnlessThePointerIsOnIt()
	{
		var g = Build();
		TeamWorkSchedule.Active = TeamSchedulingAppInterop.PanelVisible = TeamSchedulingAppInterop.PanelMouseOver = true;
		Move(g, 100, 10);
		Assert.True(TeamSchedulingAppInterop.PanelVisible);
		TeamSchedulingAppInterop.PanelMouseOver = false;
		Move(g, 200, 50);
		Assert.True(TeamSchedulingAppInterop.PanelVisible);
		Move(g, 100, 10);
		Assert.False(TeamSchedulingAppInterop.PanelVisible);
	}

	[Fact]
	public void Hover_MovesTheHighlightToTheRow()
	{
		var g = Build();
		// y 90 lies in row 3 (80-100), which GetRowAt returns for the highlight.
		Move(g, 200, 90);
		Assert.Equal(3, g.Highlight);
	}

	[Fact]
	public void DisabledGridOrSingleColumn_IgnoresMoves()
	{
		var g = Build();
		g.Enabled = false;
		Move(g, 200, 70);
		Assert.Null(g.HoveredCell);
		Assert.Equal(-1, g.Highlight);
		g = Build();
		// With only the row header left, the point 20,30, otherwise CursorRightArrow, is expected
		// to leave the Default cursor.
		g.TColumns.RemoveRange(1, 2);
		Move(g, 20, 30);
		Assert.Equal("Default", g.Cursor.Name);
	}
}
