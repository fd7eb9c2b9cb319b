/*
 * Paints one ladder column of the editor grid cell by cell, and its empty Edit turns off in-place
 * editing. Rows whose Number column is negative are drawn as a text banner. Other cells starting
 * with '%' are drawn by LadBase.Draw, highlighted from the editor's current selection, and
 * anything else is filled with the background brush.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace calrero
{
	/// <summary>
	/// Erweiterte plus-spezifische DataGrid-Klasse
	/// </summary>
    public class LadColumn : DataGridTextBoxColumn
    {
		private Font font;

		private DataGrid datagrid;

		public int LType()
		{
			return lType;
		}

		/// <summary>
		/// specColumnNumber caches the grid index of the Number column; starting at 65, the lookup
		/// in SpecialColumnNumber runs only when it is -1. ColNum is this column's own index.
		/// </summary>
		private int
			specColumnNumber = 65,
			ColNum = -1;

		private int lType;
		Editor ed;

		public LadColumn(int ltype, int cn, Editor _ed)
		{
			ed = _ed;
			lType = ltype;
			ColNum = cn;
		}

		protected override void SetDataGridInColumn(DataGrid value)
		{
			if(value == null) return; // Mono hands no grid before the table style is on one
			datagrid = value;
			font = datagrid.Font;
			base.SetDataGridInColumn(value);
		}

		protected override void Edit(CurrencyManager Source, int RowNum, Rectangle Bounds, bool ReadOnly, string InstantText, bool CellIsVisible)
		{
		}


		private int SpecialColumnNumber()
		{
			if (specColumnNumber != -1) 
				return specColumnNumber;

			string tableName = ((DataView) datagrid.DataSource).Table.TableName;
			string mapping;
			for (int i = 0; i < datagrid.TableStyles[tableName].GridColumnStyles.Count; i++)
			{
				mapping = datagrid.TableStyles[tableName].GridColumnStyles[i].MappingName;
				if (mapping == "Number")
				{
					specColumnNumber = i;
					break;
				}
			}

			return specColumnNumber;
		}

		protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, Brush BackBrush, Brush ForeBrush, bool AlignToRight)
		{
			// In banner rows only the first visible column paints. It fills the full client width
			// silver, or white when there is no text, and draws grid column 0's text in a
			// 410-pixel box.
			if ((int) datagrid[RowNum,SpecialColumnNumber()] < 0)
			{
				string s;
				s = MappingName;
				Font f = datagrid.Font;
				Rectangle sf = Bounds;
				sf.Offset(0,4);
				string st = (string) datagrid[RowNum,0];
				Brush brush = Brushes.Silver;

				int vcol = datagrid.FirstVisibleColumn;
				if (s != "i" + vcol.ToString())
				{
					brush = Brushes.White;
					st = "";
				}
				else
				{
					Rectangle r = Bounds;
					r.Width = datagrid.ClientRectangle.Width;

					if (st == "") brush = Brushes.White;
					g.FillRectangle(brush, r);

					r.Width = 410;
					r.Offset(10, 4);
					g.DrawString(st, f, Brushes.Black, r);
				}
			} 
			else 
			{
				string rs = GetColumnValueAtRow(Source,RowNum).ToString(); 
				if (rs.StartsWith("%"))
				{
					int dsel = 0;
					// dsel 3 marks a selected cell. A type-05 wire cell in an odd column is
					// selected anywhere inside a multi-cell selection or at the single selected
					// cell; other cells need the selection to be exactly them.
					if (ColNum % 2 == 1 && rs.StartsWith("%05"))
					{
						if (ed.multisel > 0)
						{
							if (ColNum >= ed.scol && ColNum <= ed.ecol && RowNum >= ed.srow && RowNum <= ed.erow)
							{
								dsel = 3;
							}
						}
						else 
						{
							if (ColNum == ed.scol && RowNum == ed.srow)
							{
								dsel = 3;
							}
						}
					}
					else
					{
						if (ColNum == ed.scol && ColNum == ed.ecol && RowNum == ed.srow && RowNum == ed.erow)
						{
							dsel = 3;
						}
					}
					LadBase.Draw (g, datagrid.Font, BackBrush, ForeBrush, lType, rs, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height-1, datagrid.Tag, dsel);
				} 
				else
				{
					g.FillRectangle(BackBrush, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
					g.Flush(FlushIntention.Sync);
				}	
			}
		}

	}
}
