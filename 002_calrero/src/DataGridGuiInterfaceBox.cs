/*
 * Provides a DataGrid column whose integer cells show a small glyph and label for four states and
 * are edited by clicking. When the grid starts editing a cell, a Label is laid over it, and each
 * left click advances the value from 0 to 1, 2, 3 and back to 0. Commit writes the value back only
 * if a click happened. Scrolling or aborting hides the overlay, and the static Draw routine paints
 * both the grid cells and the overlay.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace calrero
{
	public class DataGridGuiInterfaceBox : System.Windows.Forms.DataGridColumnStyle 
	{
		private static Font font = new Font(new FontFamily(System.Drawing.Text.GenericFontFamilies.Serif),8);

		private DataGrid	datagrid;
		/// <summary>
		/// Overlay shown over the cell being edited; it receives the clicks and paints RowVal.
		/// </summary>
		private Label	pbox = new Label();

		private int		RowVal;
		/// <summary>
		/// Set once a click changes RowVal; Commit writes the value only when it is true.
		/// </summary>
		private bool	isEditing = false;
		private int		CellH = 12;
		private int		CellW = 64;
		/// <summary>
		/// Row being edited, or 99999 when none; Edit uses it to ignore repeat calls for the same
		/// row, and Commit to ignore other rows.
		/// </summary>
		private int		currow = 99999;


		public DataGridGuiInterfaceBox()
		{
			pbox.Visible = false;
		}
		
		protected override void SetDataGridInColumn(DataGrid value)
		{
			if(value == null) return; // Mono hands no grid before the table style is on one
			this.datagrid = value;
			base.SetDataGridInColumn(value);
			
			// Moving the overlay into the new grid's Controls lets Edit place it in grid
			// coordinates over the cell bounds.
			if(this.pbox.Parent != null)
			{
				this.pbox.Parent = null;
			}

			if(value != null)
			{
				value.Controls.Add(this.pbox);
			}

			datagrid.Scroll+=new EventHandler(datagrid_Scroll);
		}

		public void DataIsChanged()
		{
			this.isEditing = true;
			// Tells the grid the cell is being edited, so the grid later calls Commit for it.
			this.ColumnStartedEditing(this.datagrid);
		}

		public void StopEditing()
		{
			// Detaches the handlers Edit attached, so the next Edit doesn't stack a second set.
			pbox.MouseDown -= new MouseEventHandler(this.pbox_MouseDown);
			pbox.Paint -= new PaintEventHandler(this.pbox_Paint);
			pbox.Visible = false;
			Invalidate();
		}

		protected override void Abort(int Rownum)
		{
			this.StopEditing();
			this.isEditing = false;
			currow = 99999;
		}

		protected override bool Commit(CurrencyManager Source, int Rownum)
		{
			if(Rownum!=currow)
				return true;
			if(isEditing)
			{
				this.SetColumnValueAtRow(Source, Rownum, this.RowVal);
			}
			this.StopEditing();
			this.isEditing = false;
			currow = 99999;
			return true;
		}

		private void pbox_Paint(object sender, PaintEventArgs e)
		{
			Draw(e.Graphics,Brushes.Beige,Brushes.Blue,RowVal,0,0,pbox.Bounds.Width,pbox.Bounds.Height+1);				
		}
		
		private void pbox_MouseDown(object sender, MouseEventArgs e)
		{
			if(e.Button!=MouseButtons.Left)
				return;
			RowVal++;
			// Cycles through the four states: 3 plus one wraps to 0.
			RowVal%=4;

			this.DataIsChanged();
			pbox.Invalidate();
		}


		protected override void Edit(CurrencyManager source, int Rownum, System.Drawing.Rectangle Bounds, bool ReadOnly, string InstantText, bool CellIsVisible)
		{
			if(currow==Rownum)
				return;
			currow = Rownum;
			this.isEditing = false;
			// The bound column must hold an int; the cast throws otherwise.
			this.RowVal = (int)this.GetColumnValueAtRow(source, Rownum);
			
			
			
			pbox.Bounds = new System.Drawing.Rectangle(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
			pbox.MouseDown += new MouseEventHandler(this.pbox_MouseDown);
			pbox.Paint +=new PaintEventHandler(this.pbox_Paint);

			pbox.Visible = true;
			Invalidate();
			
		}


		public void SetMinimumHeight(int height)
		{
			CellH = height;
		}

		protected override int GetMinimumHeight()
		{
			return CellH;
		}

		protected override int GetPreferredHeight(System.Drawing.Graphics g, object Value)
		{
			return CellH;
		}


		protected override System.Drawing.Size GetPreferredSize(System.Drawing.Graphics g, object Value)
		{
			return new System.Drawing.Size(CellH, CellW);
		}
		
		protected override void Paint(System.Drawing.Graphics g, System.Drawing.Rectangle Bounds, CurrencyManager Source, int RowNum)
		{}

		protected override void Paint(System.Drawing.Graphics g, System.Drawing.Rectangle Bounds, CurrencyManager Source, int RowNum, bool AlignToRight)
		{}

		protected override void Paint(System.Drawing.Graphics g, System.Drawing.Rectangle Bounds, System.Windows.Forms.CurrencyManager Source, int RowNum, System.Drawing.Brush BackBrush, System.Drawing.Brush ForeBrush, bool AlignToRight)
		{
			
			int value = (int)this.GetColumnValueAtRow(Source, RowNum);
			Draw(g,BackBrush,ForeBrush,value,Bounds.X,Bounds.Y,Bounds.Width,Bounds.Height);			
		}
		
		public static void Draw(System.Drawing.Graphics g, Brush backbrush, Brush forebrush,int val, int x, int y, int width, int height)
		{
			string label ="";
			int 	x2,y2,dx,dy,s;
			System.Drawing.Pen pen = System.Drawing.Pens.Blue;
			s = 8;
			// The glyph anchors on a vertical bar two thirds across and halfway down. For width 60
			// and height 20, dx is 20 and the bar sits at x+40 spanning y+2 to y+18. The input
			// arrow runs from x+20 into the bar, and the output arrow from the bar to the right
			// edge.
			dy = height/2;
			dx = width/3;
			x2 = x+2*dx;
			y2 = y+dy;
			g.FillRectangle(backbrush,x,y,width,height);
			switch(val)
			{
				case 1:
					g.DrawLine(pen,x2-dx,y2,x2,y2);
					g.DrawLine(pen,x2,y2-s,x2,y2+s);
					g.DrawLine(pen,x2-5,y2-5,x2,y2);
					g.DrawLine(pen,x2-5,y2+5,x2,y2);
					label = "in";
					break;
				case 2:
					g.DrawLine(pen,x2,y2,x+width,y2);
					g.DrawLine(pen,x2,y2-s,x2,y2+s);
					g.DrawLine(pen,x2+dx-5,y2-5,x2+dx,y2);
					g.DrawLine(pen,x2+dx-5,y2+5,x2+dx,y2);
					label = "out";
					break;
				case 3:
					// service block
					label = "service";
					break;
				// Any value other than 1 to 3, including 0, draws only the label.
				default:
					// no block selected
					label = "not set";
					break;
			}
			g.DrawString(label,font,forebrush,x,y);																					
		}
		
		/// <summary>
		/// The overlay keeps fixed bounds, so scrolling hides it rather than leaving it over the
		/// wrong cell.
		/// </summary>
		private void datagrid_Scroll(object sender, EventArgs e)
		{
			this.StopEditing();
		}
	}
}
