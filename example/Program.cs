// Drives a small grid from stdin: "down X Y", "move X Y", "up X Y", "dbl X Y", "expand", "shift", "ctrl".
// Prints every event the grid raises, then one status line after each input line.
using System;
using System.Collections.Generic;
using System.Linq;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.PseudoInteractions.PseudoWidgets;
using AlveTra.Screens;
using AlveTra.Services;
using Velvario.MPPPCL.Model;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.UILogic.GridControl;

// Builds a three-column, six-row grid tied to one project file, prints each event the grid raises,
// and replays stdin lines as pointer presses, moves, releases, double-clicks and key toggles. With
// a 200-px height and a 20-px header, the six 20-px rows end at y 140, so three placeholder rows
// fill y 140 to 200.
var grid = new AlveTra.GridControl.GridControl { Name = "grid", Height = 200 };
grid.TColumns.Height = 20;
var names = new Dictionary<TColumn, string>();
// Each tuple is a name, a width in pixels, the column's TextWidth and its field type, so columns
// span x 0-40, 40-160 and 160-240, and column 1 is the outline column.
foreach (var (name, width, text, type) in new[] { ("#", 40, 10, 0), ("Name", 120, 147, (int)FieldTypes.Outline), ("Duration", 80, 93, 0) })
{
	var column = new TColumn(grid.TColumns) { Width = width, TextWidth = text, FieldType = type };
	grid.TColumns.Add(column);
	// Columns carry no name, so names keys them by reference and still finds a column after it has
	// been moved.
	names[column] = name;
}

// A summary task with two subtasks, a recurring task, a resource and its assignment to the first subtask.
var summary = new Task();
var design = new Task();
var resource = new Resource();
var assignment = new ResourceAssignment { Task = design };
// Each tuple is a Tag, a Tag2, an indent and the outline cell's text width; the resource is the
// Tag of both the resource row and the assignment row, which Tag2 tells apart.
foreach (var (tag, tag2, indent, text) in new (object, object, int, int)[] { (summary, null, 16, 60), (design, null, 32, 130), (new Task(), null, 32, 50),
	(new Task { Recurring = true, RecurringTask = "weekly" }, null, 16, 70), (resource, null, 0, 40), (resource, assignment, 16, 40) })
{
	// A row makes one cell per column when it is constructed, so every column must already be in
	// TColumns.
	var row = new TRow(grid.TRows, grid.TColumns) { Tag = tag, Tag2 = tag2, Indent = indent };
	// Cell 1 sits in the outline column; its indent starts equal to the row's, which CellOutline
	// keeps in step.
	row.Cells[1].Indent = indent;
	row.Cells[1].TextWidth = text;
	grid.TRows.Add(row);
}
grid.TRows[0].HasPlusMinus = grid.TRows[0].Cells[1].ShowPlusMinus = true;
grid.TRows[1].Cells[2].ShouldRefreshSubproject = true;
grid.TRows[2].Cells[2].HasHyperlink = true;
grid.TRows[2].Cells[2].TextWidth = 40;

var file = new ProjectFile();
file.AllResourceAssignments.Add(assignment);
var screen = new ScreenControl { View = new View { mFile = file } };
grid.mFile = file;
grid.mView = screen.View;
grid.ScreenControlParent = screen;
Global.app = new App { activeView = screen };
// Runs after the rows and Height are set, because the placeholder count comes from the space left
// below the rows.
grid.RefreshPlaceHolderLocation();

// A placeholder row has RowIndex -1, so it is printed as "e" plus its position in TRowsEmpty.
string Row(TRow r) => r.RowIndex >= 0 ? r.RowIndex.ToString() : "e" + grid.TRowsEmpty.IndexOf(r);
// A row with a Tag2 matches only on Tag2, so the resource resolves to row 4 and the assignment to
// row 5; an object in no row gives row -1.
string Tagged(object tag) => "row " + grid.TRows.FindIndex(r => r.Tag2 == tag || r.Tag2 == null && r.Tag == tag);
grid.ShowSubprojectRefreshPopover += (cell, x, y, col, row) => Console.WriteLine($"event ShowSubprojectRefreshPopover cell {row},{col}");
grid.DoNotShowSubprojectRefreshPopover += () => Console.WriteLine("event DoNotShowSubprojectRefreshPopover");
grid.ShowTaskInfo += (task, field) => Console.WriteLine($"event ShowTaskInfo {Tagged(task)} field {field}");
grid.ShowReccuringTaskInfo += task => Console.WriteLine($"event ShowReccuringTaskInfo {Tagged(task)}");
grid.ShowResourceInfo += r => Console.WriteLine($"event ShowResourceInfo {Tagged(r)}");
grid.ShowAssignmentInfo += a => Console.WriteLine($"event ShowAssignmentInfo {Tagged(a)}");
grid.ShowColumnFormatting += c => Console.WriteLine($"event ShowColumnFormatting {(c == null ? "none" : names[c])}");

string line;
while ((line = Console.ReadLine()) != null)
{
	// Splitting drops empty entries, so blank or all-space lines are skipped.
	string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
	if (words.Length == 0)
		continue;
	// Coordinates are read only when there are at least three words; "expand" or "down 5" uses
	// 0,0, and a non-number makes int.Parse throw.
	int x = words.Length > 2 ? int.Parse(words[1]) : 0, y = words.Length > 2 ? int.Parse(words[2]) : 0;
	UserControl.MousePosition = new Point(x, y);
	switch (words[0])
	{
		case "move":
			// The buttons held at the moment are passed along, so a move between "down" and "up"
			// arrives as a drag.
			grid.OnMouseMove(new MouseEventArgs(UserControl.MouseButtons, x, y));
			break;
		case "down":
			// The held button is set before the press and cleared after the release, so only the
			// moves in between carry Left.
			UserControl.MouseButtons = MouseButtons.Left;
			grid.OnMouseDown(new MouseEventArgs(MouseButtons.Left, x, y));
			break;
		case "up":
			grid.OnMouseUp(new MouseEventArgs(MouseButtons.Left, x, y));
			UserControl.MouseButtons = MouseButtons.None;
			break;
		case "dbl":
			// A double-click is a press and release, then the double-click itself.
			grid.OnMouseDown(new MouseEventArgs(MouseButtons.Left, x, y));
			grid.OnMouseUp(new MouseEventArgs(MouseButtons.Left, x, y));
			// No move comes before this press, so OnMouseDown's outline branch depends on the
			// cursor left by the last "move" line.
			grid.OnDoubleClick(EventArgs.Empty);
			break;
		case "expand":
			grid.ExpandColumns();
			break;
		case "shift":
			grid.KeyShift = !grid.KeyShift;
			break;
		case "ctrl":
			// Toggled state; while Control is on, StartSelection keeps the old selection and adds
			// the new part to it.
			grid.KeyControl = !grid.KeyControl;
			break;
		default:
			Console.WriteLine("unknown input: " + line);
			break;
	}
	// Columns are printed by their ColumnIndex, which changes when a column is moved; "first row"
	// is the vertical scroll value, and each row is shown as Height/Indent.
	Console.WriteLine($"cursor {grid.Cursor.Name} | hover {(grid.HoveredCell is Point h ? $"{h.X},{h.Y}" : "none")} | highlight {grid.Highlight}"
		+ $" | cells {string.Join(" ", grid.SelectedCells.Cells.Select(c => Row(c.PRow) + "," + c.PColumn.ColumnIndex))}"
		+ $" | rows {string.Join(" ", grid.SelectedRows.Select(Row))} | columns {string.Join(" ", grid.SelectedColumns.Select(c => names[c]))}"
		+ $" | widths {string.Join(" ", grid.TColumns.Select(c => names[c] + "=" + c.Width))}"
		+ $" | rows {string.Join(" ", grid.TRows.Select(r => $"{r.Height}/{r.Indent}"))} | first row {grid.vScrollBar.Value}");
}
