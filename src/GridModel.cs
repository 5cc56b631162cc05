using System.Collections.Generic;
using System.Linq;
using AlveTra.PseudoDrawing;

namespace Velvario.MPPPCL.Model
{
	// A column carries its field type as an int; a plain column's is 0.
	public enum FieldTypes
	{
		Outline = 1,
		Fake
	}
}

namespace Velvario.MPPPCL.Mpp
{
	public class Task
	{
		public bool IsNull { get; set; }
		public bool IsGroup { get; set; }
		public bool? Recurring { get; set; }
		// The recurrence this task repeats by.
		public object RecurringTask { get; set; }
	}

	public class Resource
	{
		public bool IsNull { get; set; }
		public bool IsGroup { get; set; }
	}

	public class ResourceAssignment
	{
		public Task Task { get; set; }
		// Where the chart drew the assignment's bar: set by whoever draws the chart.
		public int DrawStart { get; set; }
		public int DrawFinish { get; set; }
		public Point DrawOffset { get; set; }
		public int DrawHeight { get; set; }
		public bool IsUnscheduled { get; set; }
	}

	public class ProjectFile
	{
		public bool AutoFilterActive { get; set; }
		public List<ResourceAssignment> AllResourceAssignments { get; } = new List<ResourceAssignment>();
	}
}

namespace Velvario.MPPPCL.UILogic.GridControl
{
	public enum ColumnAction
	{
		Move,
		Down,
		Resize,
		Out,
		Cross,
		Show
	}

	public class TColumnList : List<TColumn>
	{
		// The height of the header above the cells.
		public int Height { get; set; }
	}

	public class TColumn
	{
		// Auto-fitted widths are rounded up to a multiple of this.
		public const int WidthMultiplier = 5;

		readonly TColumnList columns;

		public TColumn(TColumnList columns)
		{
			this.columns = columns;
		}

		public int Width { get; set; }
		// The widest text measured in the column: set by whoever measures and draws the text.
		public int TextWidth { get; set; }
		public int FieldType { get; set; }

		public int ColumnIndex
		{
			get { return columns.IndexOf(this); }
		}
	}

	public class TRow
	{
		public const int LineHeight = 20;

		readonly List<TRow> rows;

		// The row gets one cell for each of the columns.
		public TRow(List<TRow> rows, TColumnList columns)
		{
			this.rows = rows;
			Cells = columns.Select(c => new TCell(this, c)).ToList();
		}

		public List<TCell> Cells { get; }
		// A Task or a Resource; Tag2 holds the assignment of an assignment row.
		public object Tag { get; set; }
		public object Tag2 { get; set; }
		public bool HasPlusMinus { get; set; }
		public int Indent { get; set; }
		public int Height { get; set; } = LineHeight;

		// The row's index in TRows; -1 for a placeholder row, which is not in it.
		public int RowIndex
		{
			get { return rows.IndexOf(this); }
		}
	}

	public class TCell
	{
		public TCell(TRow row, TColumn column)
		{
			PRow = row;
			PColumn = column;
		}

		public TRow PRow { get; }
		public TColumn PColumn { get; }
		public int Indent { get; set; }
		public int TextWidth { get; set; }
		public bool ShouldRefreshSubproject { get; set; }
		public bool ShowPlusMinus { get; set; }
		public bool HasHyperlink { get; set; }
		public bool isHyperlink { get; set; }
		public bool DisableOutline { get; set; }
		public bool Hovered { get; private set; }

		// p is inside the cell: over the text, which starts at the indent.
		public bool OverHyperlink(Point p)
		{
			return p.X >= Indent && p.X < Indent + TextWidth;
		}

		public void OnMouseMove(int x, int y)
		{
			Hovered = true;
		}

		public void OnMouseLeave()
		{
			Hovered = false;
		}
	}

	// The selected cells, the anchor of a range and its bottom-right cell, the border of the selection.
	public class TCellSelection
	{
		readonly List<TRow> rows, emptyRows;
		readonly List<TCell> cells = new List<TCell>();
		bool holdBorders;

		public TCellSelection(List<TRow> rows, List<TRow> emptyRows)
		{
			this.rows = rows;
			this.emptyRows = emptyRows;
		}

		public IReadOnlyList<TCell> Cells
		{
			get { return cells; }
		}

		public bool IsEmpty
		{
			get { return cells.Count == 0; }
		}

		// Set only on purpose: clearing the cells keeps it.
		public TCell FirstSelectedCell { get; set; }
		public TCell BottomRightCell { get; private set; }
		// The cells a fill drag started from.
		public List<TCell> FillSelection { get; set; } = new List<TCell>();

		public void Add(TCell cell)
		{
			if (!cells.Contains(cell))
			{
				cells.Add(cell);
				UpdateBorders();
			}
		}

		public void Clear()
		{
			cells.Clear();
			UpdateBorders();
		}

		public void StopUpdatingBorders()
		{
			holdBorders = true;
		}

		public void StartUpdatingBorders()
		{
			holdBorders = false;
			UpdateBorders();
		}

		// Rows in TRows-then-TRowsEmpty order, then columns.
		public List<TCell> InRowMajorOrder()
		{
			return cells.OrderBy(c => c.PRow.RowIndex >= 0 ? c.PRow.RowIndex : rows.Count + emptyRows.IndexOf(c.PRow)).ThenBy(c => c.PColumn.ColumnIndex).ToList();
		}

		void UpdateBorders()
		{
			if (!holdBorders)
				BottomRightCell = InRowMajorOrder().LastOrDefault();
		}
	}
}
