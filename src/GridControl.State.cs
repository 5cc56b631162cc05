using System;
using System.Collections.Generic;
using System.Linq;
using AlveTra.Drawing;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.PseudoInteractions.PseudoWidgets;
using AlveTra.Screens;
using Velvario.MPPPCL.Model;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.UILogic.GridControl;

namespace AlveTra.GridControl
{
	// The grid's state and geometry, its selection, and the drags that OnMouseMove continues.
	public partial class GridControl
	{
		// How many pixels either side of a column's right or a row's bottom border grab that border.
		const int BorderGrip = 3;
		// The fill handle reaches this far around the bottom-right corner of the selection.
		const int FillGrip = 3;
		// An outline indent snaps to multiples of this while it is dragged.
		const int IndentStep = 20;

		public TColumnList TColumns { get; } = new TColumnList();
		public List<TRow> TRows { get; } = new List<TRow>();
		// Placeholder rows after the last task, filling the control below it.
		public List<TRow> TRowsEmpty { get; } = new List<TRow>();
		public List<TRow> SelectedRows { get; } = new List<TRow>();
		public List<TColumn> SelectedColumns { get; } = new List<TColumn>();
		public TCellSelection SelectedCells { get; }
		public Point OverCell { get; private set; }
		public int Highlight { get; set; } = -1;
		public bool KeyShift { get; set; }
		public bool KeyControl { get; set; }
		public bool ReadOnly { get; set; }
		public bool IsCollaborative { get; set; }
		public ProjectFile mFile { get; set; }
		public View mView { get; set; }
		public ScreenControl ScreenControlParent { get; set; }
		public ScrollBar hScrollBar { get; } = new ScrollBar();
		public ScrollBar vScrollBar { get; } = new ScrollBar();

		public event Action<TCell, int, int, int, int> ShowSubprojectRefreshPopover;
		public event Action DoNotShowSubprojectRefreshPopover;
		public event Action<Task, int?> ShowTaskInfo;
		public event Action<Task> ShowReccuringTaskInfo;
		public event Action<Resource> ShowResourceInfo;
		public event Action<ResourceAssignment> ShowAssignmentInfo;
		public event Action<TColumn> ShowColumnFormatting;

		bool Resizing, ResizingRows, MovingColumn, MovingRow, OutliningCell, _inFillAction;
		TRow SelectedFirstRow;
		TColumn _selectedFirstColumn, _selectedLastColumn;
		// What a drag holds: the column or row being resized with its left or top edge, the outlined cell.
		TColumn resizeColumn;
		TRow resizeRow;
		int resizeFrom;
		TCell outlineCell;
		readonly List<TCell> savedSelection = new List<TCell>();

		public GridControl()
		{
			SelectedCells = new TCellSelection(TRows, TRowsEmpty);
		}

		// Column 0, the row header, always stands at x 0; the columns scrolled in follow it.
		IEnumerable<(TColumn Column, int Left)> ColumnsOnScreen()
		{
			int left = 0;
			for (int i = 0; i < TColumns.Count; i = i == 0 ? hScrollBar.Value + 1 : i + 1)
			{
				yield return (TColumns[i], left);
				left += TColumns[i].Width;
			}
		}

		// Rows start below the header: TRows, then TRowsEmpty, from the vertical scroll position.
		IEnumerable<(TRow Row, int Top)> RowsOnScreen()
		{
			int top = TColumns.Height;
			foreach (TRow row in TRows.Concat(TRowsEmpty).Skip(vScrollBar.Value))
			{
				yield return (row, top);
				top += row.Height;
			}
		}

		(TColumn Column, int Left) ColumnOnScreenAt(int x)
		{
			return ColumnsOnScreen().FirstOrDefault(c => x >= c.Left && x < c.Left + c.Column.Width);
		}

		(TRow Row, int Top) RowOnScreenAt(int y)
		{
			return RowsOnScreen().FirstOrDefault(r => y >= r.Top && y < r.Top + r.Row.Height);
		}

		(TColumn Column, int Left) ColumnBorderAt(int x)
		{
			return ColumnsOnScreen().FirstOrDefault(c => Math.Abs(c.Left + c.Column.Width - x) <= BorderGrip);
		}

		(TRow Row, int Top) RowBorderAt(int y)
		{
			return RowsOnScreen().FirstOrDefault(r => r.Row.RowIndex >= 0 && Math.Abs(r.Top + r.Row.Height - y) <= BorderGrip);
		}

		public int GetColumnAt(int x)
		{
			return TColumns.IndexOf(ColumnOnScreenAt(x).Column);
		}

		public int GetColumnStartAt(int x)
		{
			return ColumnOnScreenAt(x).Left;
		}

		public int GetRowAt(int y)
		{
			return TRows.IndexOf(RowOnScreenAt(y).Row);
		}

		public int GetEmptyRowAt(int y)
		{
			return TRowsEmpty.IndexOf(RowOnScreenAt(y).Row);
		}

		public Point GetCellStart(int x, int y)
		{
			return new Point(ColumnOnScreenAt(x).Left, RowOnScreenAt(y).Top);
		}

		public Point GetCellLocation(TCell cell)
		{
			return new Point(ColumnsOnScreen().FirstOrDefault(c => c.Column == cell.PColumn).Left, RowsOnScreen().FirstOrDefault(r => r.Row == cell.PRow).Top);
		}

		public ColumnAction GetColumnAction(int x)
		{
			if (ColumnOnScreenAt(x).Column == null)
				return ColumnAction.Out;
			// A column drag-selection only extends the range, so it grabs no border and moves no column.
			if (SelectedFirstColumn == null)
			{
				if (ColumnBorderAt(x).Column != null)
					return ColumnAction.Resize;
				if (SelectedColumns.Contains(ColumnOnScreenAt(x).Column))
					return ColumnAction.Move;
			}
			return GetColumnAt(x) == 0 ? ColumnAction.Cross : ColumnAction.Down;
		}

		public ColumnAction GetRowAction(int y)
		{
			if (y < TColumns.Height)
				return ColumnAction.Out;
			if (SelectedFirstRow == null)
			{
				if (RowBorderAt(y).Row != null)
					return ColumnAction.Resize;
				if (SelectedRows.Contains(RowOnScreenAt(y).Row))
					return ColumnAction.Move;
			}
			return ColumnAction.Show;
		}

		// Starts what OnMouseMove continues, from the zones whose cursors it shows.
		public void OnMouseDown(MouseEventArgs e)
		{
			Focus();
			if (!Focused)
				return;

			TRow row = RowOnScreenAt(e.Y).Row;
			int ci = GetColumnAt(e.X);
			if (e.Y <= TColumns.Height)
			{
				switch (GetColumnAction(e.X))
				{
					case ColumnAction.Resize:
						Resizing = true;
						(resizeColumn, resizeFrom) = ColumnBorderAt(e.X);
						break;

					case ColumnAction.Move:
						MovingColumn = true;
						break;

					case ColumnAction.Down:
						StartSelection(true);
						SelectedColumns.Add(TColumns[ci]);
						SelectedFirstColumn = TColumns[ci];
						Invalidate(true);
						break;
				}
			}
			else if (e.X < TColumns[0].Width)
			{
				switch (GetRowAction(e.Y))
				{
					case ColumnAction.Resize:
						ResizingRows = true;
						(resizeRow, resizeFrom) = RowBorderAt(e.Y);
						break;

					case ColumnAction.Move:
						MovingRow = true;
						break;

					case ColumnAction.Show:
						if (row != null)
						{
							SelectRow(row, true);
							SelectedFirstRow = row;
						}
						break;
				}
			}
			else if (IsMouseOnFillControl(e.Location))
			{
				_inFillAction = true;
				SelectedCells.FillSelection = SelectedCells.InRowMajorOrder();
			}
			// The move to the press point chose the resize cursor over an editable outline zone.
			else if (Cursor == Cursors.SizeWE)
			{
				OutliningCell = true;
				outlineCell = row.Cells[ci];
			}
			else if (row != null && ci > 0)
			{
				SelectCell(row.Cells[ci], true);
				SelectedCells.FirstSelectedCell = row.Cells[ci];
			}
		}

		// Ends every drag; the selection stays.
		public void OnMouseUp(MouseEventArgs e)
		{
			Resizing = ResizingRows = MovingColumn = MovingRow = OutliningCell = _inFillAction = false;
			SelectedFirstRow = null;
			SelectedFirstColumn = null;
			SelectedCells.FillSelection.Clear();
		}

		public void CResize(int x)
		{
			resizeColumn.Width = Math.Max(0, x - resizeFrom);
			Invalidate(true);
		}

		public void RResize(int y)
		{
			resizeRow.Height = Math.Max(0, y - resizeFrom);
			Invalidate(true);
		}

		public void CMove(int x, bool repaint)
		{
			int target = GetColumnAt(x);
			if (target < 1 || !MoveTo(TColumns, SelectedColumns, target))
				return;
			foreach (TRow row in TRows.Concat(TRowsEmpty))
			{
				row.Cells.Sort((a, b) => a.PColumn.ColumnIndex.CompareTo(b.PColumn.ColumnIndex));
			}
			if (repaint)
				Invalidate(true);
		}

		public void RMove(int y, bool repaint)
		{
			if (MoveTo(TRows, SelectedRows, GetRowAt(y)) && repaint)
				Invalidate(true);
		}

		// Moves the selected items of the list into the target's slot: after it when they move down the
		// list, before it when they move up.
		static bool MoveTo<T>(List<T> list, List<T> selected, int target)
		{
			List<T> items = list.Where(selected.Contains).ToList();
			if (target < 0 || items.Count == 0 || items.Contains(list[target]))
				return false;
			T at = list[target];
			bool down = target > list.IndexOf(items[0]);
			list.RemoveAll(items.Contains);
			list.InsertRange(list.IndexOf(at) + (down ? 1 : 0), items);
			return true;
		}

		// Replacing drops the old selection, unless Control is held: then the new part is added to it.
		void StartSelection(bool replace)
		{
			if (replace && !KeyControl)
				SelectAll(false);
		}

		public void SelectCell(TCell cell, bool replace)
		{
			StartSelection(replace);
			SelectedCells.Add(cell);
			Invalidate(true);
		}

		public void SelectRow(TRow row, bool replace)
		{
			StartSelection(replace);
			if (!SelectedRows.Contains(row))
				SelectedRows.Add(row);
			row.Cells.ForEach(SelectedCells.Add);
			Invalidate(true);
		}

		public void SelectAreaOfCells(List<TRow> rows, int r1, int c1, int r2, int c2, bool replace)
		{
			StartSelection(replace);
			for (int r = Math.Min(r1, r2); r <= Math.Max(r1, r2); r++)
			{
				for (int c = Math.Min(c1, c2); c <= Math.Max(c1, c2); c++)
				{
					SelectedCells.Add(rows[r].Cells[c]);
				}
			}
			Invalidate(true);
		}

		public void SelectAll(bool all)
		{
			SelectedCells.Clear();
			SelectedRows.Clear();
			SelectedColumns.Clear();
			if (all)
				TRows.ForEach(r => r.Cells.ForEach(SelectedCells.Add));
			Invalidate(true);
		}

		// Extends a column drag-selection to the column under x, or to the last one past the end.
		public Cursor HandleColumnSelectWithMouse(int x)
		{
			if (SelectedFirstColumn == null)
				return null;
			_selectedLastColumn = GetColumnAction(x) == ColumnAction.Out ? TColumns[TColumns.Count - 1] : ColumnOnScreenAt(x).Column;
			int first = SelectedFirstColumn.ColumnIndex, last = _selectedLastColumn.ColumnIndex;
			SelectedColumns.Clear();
			SelectedColumns.AddRange(TColumns.Skip(Math.Min(first, last)).Take(Math.Abs(first - last) + 1));
			Invalidate(true);
			return CustomCursors.CursorDownArrow;
		}

		// Scrolls the rows so that the row stands inside the control's height.
		public void EnsureVisible(TRow row)
		{
			List<TRow> all = TRows.Concat(TRowsEmpty).ToList();
			int p = all.IndexOf(row);
			if (p < vScrollBar.Value)
				vScrollBar.Value = p;
			while (vScrollBar.Value < p && TColumns.Height + all.Skip(vScrollBar.Value).Take(p + 1 - vScrollBar.Value).Sum(r => r.Height) > Height)
			{
				vScrollBar.Value++;
			}
		}

		// The fill handle: a small square on the bottom-right corner of the selection.
		public bool IsMouseOnFillControl(Point p)
		{
			TCell cell = SelectedCells.BottomRightCell;
			if (cell == null)
				return false;
			Point corner = GetCellLocation(cell);
			return Math.Abs(p.X - corner.X - cell.PColumn.Width) <= FillGrip && Math.Abs(p.Y - corner.Y - cell.PRow.Height) <= FillGrip;
		}

		public bool IsEditable()
		{
			return !ReadOnly;
		}

		// The outlined cell's indent, and its row's, snaps to the step nearest the pointer.
		public void CellOutline(Point p)
		{
			int steps = (int)Math.Round((double)(p.X - GetCellLocation(outlineCell).X) / IndentStep);
			outlineCell.Indent = outlineCell.PRow.Indent = Math.Max(0, steps) * IndentStep;
			Invalidate(true);
		}

		// Each row is as many lines high as its outline cell's text needs at the outline column's width.
		public void ResetNumberOfRowsForWrappedRows()
		{
			TColumn outline = TColumns.First(c => c.FieldType == (int)FieldTypes.Outline);
			foreach (TRow row in TRows)
			{
				TCell cell = row.Cells[outline.ColumnIndex];
				int room = Math.Max(1, outline.Width - cell.Indent);
				row.Height = TRow.LineHeight * Math.Max(1, (cell.TextWidth + room - 1) / room);
			}
		}

		// Placeholder rows fill the control's height below the rows shown.
		public void RefreshPlaceHolderLocation()
		{
			TRowsEmpty.Clear();
			for (int bottom = TColumns.Height + TRows.Skip(vScrollBar.Value).Sum(r => r.Height); bottom < Height; bottom += TRow.LineHeight)
			{
				TRowsEmpty.Add(new TRow(TRows, TColumns));
			}
		}

		public void FormatColumn()
		{
			ShowColumnFormatting?.Invoke(SelectedColumns.FirstOrDefault());
		}

		public void SaveSelection(bool replace)
		{
			if (replace)
				savedSelection.Clear();
			savedSelection.AddRange(SelectedCells.Cells);
		}

		public void RestoreSelection(bool replace)
		{
			StartSelection(replace);
			savedSelection.ForEach(SelectedCells.Add);
			Invalidate(true);
		}
	}
}
