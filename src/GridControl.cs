/*
 * Handles mouse movement and double-clicks for a grid of real rows (TRows), trailing placeholder
 * rows (TRowsEmpty) and columns (TColumns). A mouse move first lets an active column or row resize
 * or move take over. Otherwise it picks a cursor for the header, the row-header strip, the cells
 * or the area past the last column, and while the left button is held it extends a row or cell
 * selection across both row lists. It then passes mouse-move and mouse-leave calls to cells
 * through HoveredCell. A double-click cancels every drag flag, then formats a column, auto-fits a
 * column width or raises info events for the task, resource or assignment under the pointer.
 */
using AlveTra.Drawing;
using AlveTra.Services;
using AlveTra.Screens;
using Velvario.MPPPCL.UILogic.GridControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using Velvario.MPPPCL.Mpp;
using Newtonsoft.Json;
using Velvario.MPPPCL.Model;
using Newtonsoft.Json.Serialization;
using AlveTra.Collaboration;
using Velvario.TeamScheduling;
using AlveTra.PseudoInteractions.PseudoWidgets;

namespace AlveTra.GridControl
{
	public partial class GridControl : UserControl, IDisposable
	{
		public void OnMouseMove(MouseEventArgs e)
		{
			// Focus is requested first; if the control still does not hold focus, the move is
			// ignored completely, with no cursor, selection or hover update.
			Focus();
			if (!Focused)
			{
				return;
			}

			if (TColumns.Count < 2)
				return;

			int ci = GetColumnAt(e.X);
			int ri = GetRowAt(e.Y);
			// OverCell and HoveredCell both store the row index in X and the column index in Y;
			// either is -1 when the pointer is off the rows or columns.
			OverCell = new Point(ri, ci);

			if (ri >= 0 && ci >= 0)
			{
				// The subproject popover is shown or hidden on every move over a cell, depending
				// on that cell's ShouldRefreshSubproject flag.
				TCell overCell = TRows[ri].Cells[ci];

				if (overCell.ShouldRefreshSubproject)
				{
					ShowSubprojectRefreshPopover?.Invoke(overCell, e.X, e.Y, ci, ri);
				}
				else
                {
					DoNotShowSubprojectRefreshPopover?.Invoke();
                }
			}

			// Active drags come first: column resize, then row resize, then column move, then row
			// move. Each returns, so the cursor, fill-handle and hover logic below does not run
			// during a drag.
			if (Resizing || ResizingRows)
			{
				if (Resizing)
				{
					CResize(e.X);
					return;
				}

				RResize(e.Y);
				return;
			}

			if (MovingColumn)
			{
				CMove(e.X, true);
				return;
			}

			if (MovingRow)
			{
				RMove(e.Y, true);
				return;
			}

			Cursor cursor = Cursors.Default;
			// The header branch runs only while no rows are selected; otherwise the pointer falls
			// through to the row and cell handling even when it is over the header.
			if (e.Y <= TColumns.Height && SelectedRows.Count == 0)
			{
				switch (GetColumnAction(e.X))
				{
					case ColumnAction.Move:
						cursor = CustomCursors.CursorMove;
						break;

					case ColumnAction.Down:
						cursor = CustomCursors.CursorDownArrow;
						// When the left button is held in the header, HandleColumnSelectWithMouse
						// returns null and no row is under the pointer, an existing cell selection
						// is stretched up to row 0 of the column under the pointer.
						if (MouseButtons == MouseButtons.Left && HandleColumnSelectWithMouse(e.X) == null)
						{
							if (GetRowAt(e.Y) < 0)
							{
								if (MouseButtons == MouseButtons.Left)
								{
									if (!SelectedCells.IsEmpty && SelectedCells.FirstSelectedCell != null)
									{
										int columnIndex = GetColumnAt(e.X);
										HandleSelectAreaOfCell(e, 0, columnIndex);
									}
								}
							}
						}
						break;

					case ColumnAction.Resize:
						cursor = CustomCursors.CursorVResize;
						break;

					case ColumnAction.Out:
						cursor = Cursors.Default;
						break;

					case ColumnAction.Cross:
						cursor = CustomCursors.CursorCross;
						break;

					case ColumnAction.Show:
						cursor = CustomCursors.CursorVResize;
						break;
				}

				if (cursor != Cursor)
				{
					Cursor = cursor;
				}
			}
			else
			{
				// A column selection drag is in progress; past the last column the
				// column-selection helper may supply its own cursor.
				if (SelectedFirstColumn != null)
				{
					cursor = CustomCursors.CursorCross;
					if (GetColumnAction(e.X) == ColumnAction.Out)
					{
						Cursor curs = HandleColumnSelectWithMouse(e.X);
						if (curs != null)
							cursor = curs;
					}
				}
				else if (SelectedFirstRow != null)
				{
					cursor = CustomCursors.CursorRightArrow;
					switch (GetRowAction(e.Y))
					{
						case ColumnAction.Move:
							cursor = CustomCursors.CursorMove;
							break;

						case ColumnAction.Resize:
							cursor = Cursors.SizeNS;
							break;
						case ColumnAction.Show:
							cursor = CustomCursors.CursorRightArrow;
							if (e.Button == MouseButtons.Left)
							{
								// With auto-filter on, a Shift or Ctrl drag leaves the row
								// selection as it is.
								if (mFile != null && mFile.AutoFilterActive)
								{
									if (KeyShift || KeyControl)
										return;
								}
								// The row selection is rebuilt from the anchor SelectedFirstRow on
								// each move. Border updates stay suspended until
								// StartUpdatingBorders, which is followed by one repaint.
								SelectAll(false);
								SelectedCells.StopUpdatingBorders();
								// A negative index means the anchor is not a real row, so the else
								// branch looks it up among the placeholder rows.
								int startRowIdx = TRows.IndexOf(SelectedFirstRow);
								if (startRowIdx >= 0)
								{
									int r = GetRowAt(e.Y);
									// The pointer is below the last real row: the selection spans
									// from the anchor to the end of TRows and then into the
									// placeholder rows up to the one under the pointer, or to the
									// last placeholder when none is hit; with no placeholder rows
									// the last real row is scrolled into view.
									if (r == -1)
									{
										r = GetEmptyRowAt(e.Y);
										if (r == -1) r = TRowsEmpty.Count - 1;
										KeyControl = true;
										for (int i = startRowIdx; i < TRows.Count; i++)
										{
											SelectRow(TRows[i], true);
										}
										for (int i = 0; i <= r; i++)
										{
											SelectRow(TRowsEmpty[i], true);
										}
										if (r == -1)
											EnsureVisible(TRows[TRows.Count - 1]);
										else if (e.Y > TColumns.Height)
										{
											// The view scrolls one placeholder past the pointer
											// downward, or, with the pointer over the header, one
											// placeholder upward; at the first placeholder the
											// last real row is also revealed.
											EnsureVisible(r < TRowsEmpty.Count - 1 ? TRowsEmpty[r + 1] : TRowsEmpty[r]);
										}
										else
										{
											EnsureVisible(r > 0 ? TRowsEmpty[r - 1] : TRowsEmpty[r]);
											if (r == 0 && TRows.Count > 0)
												EnsureVisible(TRows[TRows.Count - 1]);
										}
										KeyControl = false;
									}
									else
									{
										// Anchor and pointer are both real rows. With anchor 5 and
										// pointer 2, rows 2 through 5 are selected; the range is
										// clamped to the bounds of TRows.
										int first = Math.Max(0, Math.Min(startRowIdx, r));
										int last = Math.Min(Math.Max(startRowIdx, r), TRows.Count - 1);
										KeyControl = true;
										for (int i = first; i <= last; i++)
										{
											SelectRow(TRows[i], true);
										}
										// More than 50 px below the header the next row is
										// scrolled into view, including the first placeholder when
										// the pointer is on the last real row; otherwise the
										// previous row is.
										if (e.Y > TColumns.Height + 50)
										{
											EnsureVisible(r < TRows.Count - 1 ? TRows[r + 1] : TRows[r]);
											if (r == TRows.Count - 1 && TRowsEmpty.Count > 0)
												EnsureVisible(TRowsEmpty[0]);
										}
										else
										{
											EnsureVisible(r > 0 ? TRows[r - 1] : TRows[r]);
										}
										KeyControl = false;
									}
								}
								else
								{
									// The anchor is a placeholder row. With the pointer also over
									// placeholders, only the placeholder range between the two is
									// selected.
									startRowIdx = TRowsEmpty.IndexOf(SelectedFirstRow);
									int r = GetRowAt(e.Y);
									if (r == -1)
									{
										r = GetEmptyRowAt(e.Y);
										if (r == -1) r = TRowsEmpty.Count - 1;
										int first = Math.Max(0, Math.Min(startRowIdx, r));
										int last = Math.Min(Math.Max(startRowIdx, r), TRowsEmpty.Count - 1);
										KeyControl = true;
										for (int i = first; i <= last; i++)
										{
											SelectRow(TRowsEmpty[i], true);
										}
										bool upward = false;
										int above = first > 0 ? first - 1 : first;
										int below = last < TRowsEmpty.Count - 1 ? last + 1 : last;
										// The scroll direction is up when the pointer is over the
										// header or above the anchor. Example: anchor 3, pointer 1
										// selects placeholders 1..3 and reveals placeholder 0.
										if (e.Y <= TColumns.Height || (r < startRowIdx))
										{
											upward = true;
										}
										EnsureVisible(upward ? TRowsEmpty[above] : TRowsEmpty[below]);
										if (first == 0 && upward == true && TRows.Count > 0)
											EnsureVisible(TRows[TRows.Count - 1]);
										KeyControl = false;
									}
									else
									{
										// Placeholder anchor, real pointer row: placeholders
										// 0..anchor plus real rows from the pointer to the end are
										// selected, since placeholders follow all real rows.
										KeyControl = true;
										for (int i = 0; i <= startRowIdx; i++)
										{
											SelectRow(TRowsEmpty[i], true);
										}
										for (int i = r; i < TRows.Count; i++)
										{
											SelectRow(TRows[i], true);
										}
										if (e.Y > TColumns.Height + 50)
										{
											EnsureVisible(r < TRows.Count - 1 ? TRows[r + 1] : TRows[r]);
											if (r == TRows.Count - 1)
												EnsureVisible(TRowsEmpty[0]);
										}
										else
										{
											EnsureVisible(r > 0 ? TRows[r - 1] : TRows[r]);
										}
										KeyControl = false;
									}
								}
								SelectedCells.StartUpdatingBorders();
								Invalidate(true);
							}
							break;
					}
				}
				else if (OutliningCell)
				{
					CellOutline(e.Location);
					return;
				}
				else
				{
					ColumnAction ca = GetColumnAction(e.X);
					// Past the last column, a held left button stretches the cell selection to the
					// last column in the row under the pointer.
					if (ca == ColumnAction.Out)
					{
						cursor = Cursors.Default;
						if (MouseButtons == MouseButtons.Left)
						{
							if (!SelectedCells.IsEmpty && SelectedCells.FirstSelectedCell != null)
							{
								int columnIndex = TColumns.Count - 1;
								int rowIndex = GetRowAt(e.Y);
								HandleSelectAreaOfCell(e, rowIndex, columnIndex);
							}
						}
					}
					else
					{
						cursor = CustomCursors.CursorCross;
						// Inside the leading column's width, the cursor follows the row action at
						// that Y.
						if (e.X < TColumns[0].Width)
						{
							switch (GetRowAction(e.Y))
							{
								case ColumnAction.Show:
									cursor = CustomCursors.CursorRightArrow;
									break;

								case ColumnAction.Resize:
									cursor = Cursors.SizeNS;
									break;

								case ColumnAction.Move:
									cursor = CustomCursors.CursorMove;
									break;
							}
						}


						int cIndex = GetColumnAt(e.X);
						int rIndex = GetRowAt(e.Y);

						// A held left button with an anchor cell extends the area selection; hover
						// cursors apply only when no such drag is running.
						if (MouseButtons == MouseButtons.Left && !SelectedCells.IsEmpty && SelectedCells.FirstSelectedCell != null)
						{
							HandleSelectAreaOfCell(e, rIndex, cIndex);
						}
						else
						{
							if (rIndex != -1 && cIndex != -1)
							{
								TRow r = TRows[rIndex];
								if (r.HasPlusMinus && r.Cells[cIndex].ShowPlusMinus)
								{
									int indent = r.Indent;
									Point p = GetCellStart(e.X, e.Y);
									// The plus/minus box is 14 px wide, ending at cell start +
									// indent, and lies 2 to 14 px below the cell top. Example:
									// cell X 100 and indent 30 give X in 116..130.
									if (e.X >= p.X + indent - 14 && e.X <= p.X + indent && e.Y >= p.Y + 2 && e.Y <= p.Y + 14)
									{
										cursor = Cursors.Default;
									}
								}
								if (r.Cells[cIndex].HasHyperlink || r.Cells[cIndex].isHyperlink)
								{
									Point p = new Point(e.X, e.Y);
									// The hyperlink hit test works in coordinates relative to the
									// cell's top-left corner.
									p.X -= GetCellStart(e.X, e.Y).X;
									p.Y -= GetCellStart(e.X, e.Y).Y;
									if (r.Cells[cIndex].OverHyperlink(p))
									{
										cursor = Cursors.Hand;
									}
								}
							}

							// The parent is notified with the raw Y whenever the pointer's row
							// differs from the highlighted row.
							if (Highlight != rIndex)
							{
								ScreenControlParent.RaiseHighlightMousePositionChanged(this, e.Y);
							}
						}
					}
				}

				if (IsEditable())
				{
					int cIndex = GetColumnAt(e.X);
					int rIndex = GetRowAt(e.Y);
					// In an editable outline column, the 40 px right of the cell's indented start
					// shows a horizontal-resize cursor, overriding the cursors chosen above.
					if (cIndex >= 0 && rIndex >= 0 && TColumns[cIndex].FieldType == (int)FieldTypes.Outline)
					{
						TCell tc = TRows[rIndex].Cells[cIndex];
						if (!tc.DisableOutline)
						{
							Point p = GetCellLocation(tc);
							p.X += tc.Indent;
							if (e.X > p.X && e.X < p.X + 40)
							{
								cursor = Cursors.SizeWE;
							}
						}
					}
				}

				if (Cursor != cursor)
				{
					Cursor = cursor;
				}

				if (IsCollaborative)
				{

					// While a collaborative edit awaits a response, the wait cursor overrides
					// whatever was chosen.
					if (CollaborationManager.Instance.WaitEditResponse)
					{
						Cursor = Cursors.WaitCursor;
					}
				}
			}
	
			// Over the fill handle the cross cursor wins, but only on paths that reached this
			// point without returning.
			if (IsMouseOnFillControl(new Point(e.X, e.Y)))
			{
				Cursor = CustomCursors.CursorCross;
			}


			if (ri > -1 && ci > -1 && ri < TRows.Count)
			{
				

				TCell overCell = null;
				if (HoveredCell != null)
				{
					Point oldHoveredCell = (Point)HoveredCell;

					// The previously hovered cell gets OnMouseLeave only when the pointer has
					// moved to a different row or column.
					if (oldHoveredCell.X != ri || oldHoveredCell.Y != ci)
					{
						overCell = GetCellAt(oldHoveredCell);
						overCell?.OnMouseLeave();
					}
				}

				overCell = GetCellAt(ri, ci);


				// GetCellAt yields null when the column index exceeds the row's cell count, which
				// also clears the hover.
				if (overCell == null)
				{
					HoveredCell = null;

					return;
				}


				HoveredCell = new Point(ri, ci);
				overCell.OnMouseMove(e.X, e.Y);
			}
            else
            {
				// Off the cells, the floating work-schedule panel is hidden if it is visible and
				// the pointer is not over it.
				if (TeamWorkSchedule.Active && 
					TeamSchedulingAppInterop.GetWorkScheduleFloatingPanelIsVisible() &&
					!TeamSchedulingAppInterop.GetWorkScheduleFloatingPanelIsMouseOver())
                {
					TeamSchedulingAppInterop.HideWorkScheduleFloatingPanel();
                }
            }

			if (ri == -1 || ci == -1)
			{
				if (HoveredCell != null)
				{
					TCell overCell = GetCellAt((Point)HoveredCell);
					overCell?.OnMouseLeave();
					HoveredCell = null;
				}
			}
		}

		/// <summary>
		/// Extends the cell selection from SelectedCells.FirstSelectedCell to the given indices.
		/// Real and placeholder rows are joined into one list, with placeholder indices offset by
		/// TRows.Count.
		/// </summary>
		private void HandleSelectAreaOfCell(MouseEventArgs e, int rIndex, int cIndex)
		{
            // During a fill action the target column is pinned to the column of the last cell in
            // the fill selection.
            if (_inFillAction && SelectedCells.FillSelection.Count > 0)
            {
				cIndex = SelectedCells.FillSelection[SelectedCells.FillSelection.Count - 1].PColumn.ColumnIndex;
			}

			// Shift with no row or column selection makes the cell under the pointer the new
			// anchor and selects it, passing false as the second argument because KeyShift is
			// true.
			if (KeyShift && SelectedRows.Count == 0 && SelectedColumns.Count == 0 && rIndex >= 0 && cIndex >= 0)
			{
				if (rIndex < TRows.Count && cIndex < TRows[rIndex].Cells.Count)
				{
					TCell cell = TRows[rIndex].Cells[cIndex];
					SelectCell(SelectedCells.FirstSelectedCell = cell, !KeyShift);
				}
			}
			else
			{
				int prevRIndex = SelectedCells.FirstSelectedCell.PRow.RowIndex;
				int? prevLRIndex = SelectedCells.BottomRightCell?.PRow.RowIndex;
				int prevCIndex = SelectedCells.FirstSelectedCell.PColumn.ColumnIndex;
				List<TRow> allRows = new List<TRow>(TRows);

				allRows.AddRange(TRowsEmpty);

				if (rIndex >= 0 && rIndex < TRows.Count)
				{
					if (prevRIndex >= 0 && prevRIndex < TRows.Count)
					{
						if (cIndex >= 0 && cIndex < TColumns.Count)
						{
							// With Shift held, reselection is skipped while the bottom-right
							// corner stays on the same cell.
							if (KeyShift == false || (rIndex != prevLRIndex || SelectedCells.BottomRightCell?.PColumn.ColumnIndex != cIndex))
							{
								SelectAreaOfCells(TRows, prevRIndex, prevCIndex, rIndex, cIndex, true);
							}
						}
					}
					else
					{
						// Anchor in placeholders, pointer on a real row: the range in allRows ends
						// at TRows.Count + anchor. With 10 real rows, anchor placeholder 2 and
						// pointer row 7, it spans 7..12.
						prevRIndex = TRowsEmpty.IndexOf(SelectedCells.FirstSelectedCell.PRow);
						if (prevRIndex >= 0 && prevRIndex < TRowsEmpty.Count && cIndex >= 0 && cIndex < TColumns.Count)
						{
							SelectAreaOfCells(allRows, rIndex, prevCIndex, TRows.Count + prevRIndex, cIndex, true);
						}
					}
				}
				else
				{
					// The pointer is not over a real row, so its index is taken among the
					// placeholder rows instead.
					rIndex = GetEmptyRowAt(e.Y);
					if (rIndex >= 0 && rIndex < TRowsEmpty.Count)
					{
						if (prevRIndex >= 0 && prevRIndex < TRows.Count)
						{
							if (cIndex >= 0 && cIndex < TColumns.Count)
							{
								// Real anchor, placeholder pointer: the range runs from the anchor
								// row to TRows.Count + pointer placeholder index.
								SelectAreaOfCells(allRows, prevRIndex, prevCIndex, TRows.Count + rIndex, cIndex, true);
							}
						}
						else
						{
							// both, FirstSelectedCell & LastSelectedCell - empty cells
							// make selection only if we change CIndex or RIndex
							prevRIndex = TRowsEmpty.IndexOf(SelectedCells.FirstSelectedCell.PRow);
							if (prevRIndex >= 0 && prevRIndex < TRowsEmpty.Count && cIndex >= 0 && cIndex < TColumns.Count)
							{
								if (KeyShift == false || (rIndex != prevLRIndex || TColumns.IndexOf(SelectedCells.BottomRightCell?.PColumn) != cIndex))
								{
									SelectAreaOfCells(TRowsEmpty, rIndex, prevCIndex, prevRIndex, cIndex, true);
								}
							}
						}
					}
				}
			}
		}

		private TCell GetCellAt(Point location)
        {
			return GetCellAt(location.X, location.Y);
        }

		/// <summary>
		/// Any out-of-range row or column index makes this return null instead of throwing.
		/// </summary>
		private TCell GetCellAt(int rowIndex, int colIndex)
        {
			try
			{
				return TRows[rowIndex].Cells[colIndex];
			}
			catch (Exception)
            {
				return null;
            }
		}

		/// <summary>
		/// Holds the (row, column) of the cell that last received OnMouseMove, or null when no cell
		/// is hovered.
		/// </summary>
		public Point? HoveredCell
        {
			get; private set;
        }

		protected void OnMouseWheel(MouseEventArgs e)
		{
		}

		public void OnDoubleClick(EventArgs e)
		{
			// Every drag state is cleared first, so a double-click always ends a pending resize,
			// move or outline drag.
			MovingColumn = false;
			MovingRow = false;
			OutliningCell = false;
			Resizing = false;
			ResizingRows = false;

			Point p = PointToClient(MousePosition);

			if (p.Y < TColumns.Height)
			{
				if (TRows.Count > 0 || Global.HPPMode)
				{
					int b = GetColumnStartAt(p.X);
					int c = GetColumnAt(p.X);
					if (c != -1)
					{
						int CWidth = TColumns[c].Width;
						// A header double-click more than 2 px inside both edges of a column opens
						// column formatting; it needs rows or HPPMode.
						if (p.X > b + 2 && p.X < b + CWidth - 2)
						{
							FormatColumn();
						}
					}
				}
			}

			if (MouseButtons == MouseButtons.Left || MouseButtons == MouseButtons.Middle || MouseButtons == MouseButtons.None)
			{
				Point q = PointToClient(MousePosition);
				if (q.Y < TColumns.Height)
				{
					if (TRows.Count > 0 || Global.HPPMode)
					{
						if (GetColumnAction(q.X) == ColumnAction.Resize)
						{
							int i = GetColumnAt(q.X);
							TColumn c = TColumns[i];
							// On a column border, the column to fit is the next one if it is
							// narrower than WidthMultiplier. Otherwise it is the previous one when
							// the pointer is within 6 px right of where column i starts, measured
							// as the leading column's width plus the widths after the scroll
							// offset.
							if (i + 1 < TColumns.Count && TColumns[i + 1].Width < TColumn.WidthMultiplier)
							{
								i++;
								c = TColumns[i];
							}
							else
							{
								int wi = TColumns[0].Width;

								for (int j = hScrollBar.Value + 1; j < i; j++)
								{
									wi += TColumns[j].Width;
								}

								if (q.X - wi >= 0 && q.X - wi <= 6)
								{
									i--;
									c = TColumns[i];
								}
							}

							int wid = Math.Max(10, c.TextWidth);

							// The width is at least 10 and rounded up to a multiple of
							// WidthMultiplier. With a multiplier of 10, 83 becomes 90. Fake
							// columns keep their width.
							if (wid % TColumn.WidthMultiplier != 0) wid = (wid / TColumn.WidthMultiplier + 1) * TColumn.WidthMultiplier;
							if (c.FieldType != (int)FieldTypes.Fake) c.Width = wid;
							if (c.FieldType == (int)FieldTypes.Outline)
								ResetNumberOfRowsForWrappedRows();

							RefreshPlaceHolderLocation();
							Invalidate(true);
						}
					}
				}
			}

			int row = GetRowAt(p.Y);
			int col = GetColumnAt(p.X);

			if (Parent != null && Parent.Name == "panelGridUnassigned" && col == 1) return; // disable DoubleClick on GeneralTaskColumn
			// On the resource-usage screen, column 2 opens task info for the first unscheduled
			// assignment whose drawn bounds contain the pointer, then returns whether or not one
			// matched.
			if (mView != null && mView.ScreenType == ScreenTypes.ResourceUsage && col == 2)
			{
				foreach (ResourceAssignment ra in Global.app.activeView.View.mFile.AllResourceAssignments)
				{
					if (p.X >= ra.DrawStart + ra.DrawOffset.X &&
						p.X <= ra.DrawFinish + ra.DrawOffset.X &&
						p.Y >= ra.DrawOffset.Y &&
						p.Y <= ra.DrawHeight + ra.DrawOffset.Y &&
						ra.IsUnscheduled)
					{
						ShowTaskInfo?.Invoke(ra.Task, null);				
						break;
					}
				}
				return;
			}

			if (row >= 0 && row < TRows.Count && col >= 0 && col < TColumns.Count)
			{
				// The selection is saved before the info events and restored afterwards, so
				// opening info does not change it.
				SaveSelection(true);
				if (TRows[row].Tag != null && TRows[row].Tag is Task && TRows[row].Tag2 == null)
				{
					Task t = (Task)TRows[row].Tag;

					if ((t != null && !t.IsNull) || t.RecurringTask == null)
					{

						// Recurring tasks with a RecurringTask raise the recurring event; other
						// non-null, non-group tasks raise task info with the clicked column's
						// field type.
						if (t.Recurring != null && (bool)t.Recurring && t.RecurringTask != null)
						{
							ShowReccuringTaskInfo?.Invoke(t);
						}
						else
						{
							if (!t.IsNull && !t.IsGroup)
							{
								ShowTaskInfo?.Invoke(t, TColumns[col].FieldType);
							}
						}
					}
				}

				if (row < TRows.Count && TRows[row].Tag != null && TRows[row].Tag is Resource && TRows[row].Tag2 == null) //Going to Show Resource form only if the cell tapped has resource object.
				{
					Resource r = (Resource)TRows[row].Tag;
					if (r != null && !r.IsNull && !r.IsGroup)
					{
						ShowResourceInfo?.Invoke(r);
					}
				}

				// Any row with Tag2 set is treated as an assignment row, whatever its Tag holds.
				if (row < TRows.Count && TRows[row].Tag != null && TRows[row].Tag2 != null)
				{
					ResourceAssignment assign = (ResourceAssignment)TRows[row].Tag2;
					if (assign != null)
					{
						ShowAssignmentInfo?.Invoke(assign);
					}
				}

				RestoreSelection(false);
			}
		}

		/// <summary>
		/// Widens only the columns whose text is wider than the column, rounding up to a
		/// WidthMultiplier multiple; columns are never shrunk, and Fake columns are skipped.
		/// </summary>
		public void ExpandColumns()
		{
			foreach (TColumn tc in TColumns)
			{
				if (tc.TextWidth > tc.Width)
				{
					int wid = tc.TextWidth;
					if (wid % TColumn.WidthMultiplier != 0) wid = (wid / TColumn.WidthMultiplier + 1) * TColumn.WidthMultiplier;
					if (tc.FieldType != (int)FieldTypes.Fake) tc.Width = wid;
				}
			}
		}

		TColumn SelectedFirstColumn
		{
			get { return _selectedFirstColumn; }
			// Clearing the first selected column also clears the last one, so a column range never
			// has an end without a start.
			set
			{
				_selectedFirstColumn = value;
				if (_selectedFirstColumn == null)
					_selectedLastColumn = null;
			}
		}
	}
}
