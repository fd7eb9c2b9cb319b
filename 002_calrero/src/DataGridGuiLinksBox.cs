/*
 * Grid column style for an integer link-direction value. Cells are drawn as NOT SET, READ or WRITE
 * text, and editing is done on a Label overlay rather than a text box. Edit places the Label over
 * the current cell and hooks its handlers. Each left click moves the value on by one, wrapping at
 * 4, and marks the column as edited. Commit writes the value back only for the row that is being
 * edited and only if it was clicked. StopEditing unhooks the handlers and hides the overlay, and
 * it runs on Commit, on Abort and when the grid scrolls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace calrero
{
	public class DataGridGuiLinksBox : DataGridColumnStyle
	{
		private DataGrid datagrid;
		/// <summary>
		/// Static and shared by every instance and by the static Draw. It is replaced with the font
		/// of whichever grid last received a column.
		/// </summary>
		private static Font font = new Font(
			new FontFamily(System.Drawing.Text.GenericFontFamilies.Serif), 8);

		private Label pbox = new Label();
		private int	RowVal;
		private bool isEditing = false;

		private int CellH = 12;
		private int CellW = 64;

		// number of row changed
		//
		private int currow = 99999;

		public DataGridGuiLinksBox()
		{
			pbox.Visible = false;
		}

		 protected override void SetDataGridInColumn(DataGrid value)
        {
            if(value == null) return; // Mono hands no grid before the table style is on one
            datagrid = value;
            base.SetDataGridInColumn(value);
            font = datagrid.Font;
			if(pbox.Parent != null)
			{
				// this column is being added to another DataGrid - get rid of the pbox first            
				pbox.Parent = null;
			}
			if (value != null)
			{
				value.Controls.Add(pbox);
			}

			datagrid.Scroll += new EventHandler(datagrid_Scroll);
		}

		// Data is changed
		//
		public void DataIsChanged()
		{
			isEditing = true;
			ColumnStartedEditing(datagrid);
		}

		public void StopEditing()
		{
			pbox.MouseDown -= new MouseEventHandler(pbox_MouseDown);
			pbox.Paint -= new PaintEventHandler(pbox_Paint);
			pbox.Visible = false;
			Invalidate();
		}

		protected override void Abort(int Rownum)
		{
			StopEditing();
			isEditing = false;
			currow = 99999;
		}

		protected override bool Commit(CurrencyManager Source,int Rownum)
		{
			// Commits for rows other than the edited one succeed without writing anything.
			if ( Rownum != currow)
				return true;

			if(isEditing)
			{
		
				SetColumnValueAtRow(Source, Rownum, RowVal);
			}
			StopEditing();
			isEditing = false;

			currow = 99999;

			return true;
		}


		
		private void pbox_Paint(object sender, PaintEventArgs e)
		{
			Draw( e.Graphics, Brushes.Beige, Brushes.Blue, RowVal, 0, 0, 
				pbox.Bounds.Width, pbox.Bounds.Height + 1);
		}

		private void pbox_MouseDown(object sender, MouseEventArgs e)
		{
			switch( e.Button)
			{
				case MouseButtons.Left:
					// Cycles 0 → 1 → 2 → 3 → 0; both 0 and 3 are drawn as NOT SET.
					RowVal ++;
					RowVal %= 4;
					DataIsChanged();
					pbox.Invalidate();
					break;
			}
		}

		protected override void Edit(CurrencyManager source, int Rownum, Rectangle Bounds, bool ReadOnly, 
			string InstantText, bool CellIsVisible)
		{
			// A second Edit on the same row returns early, which keeps the handlers from being
			// attached twice.
			if( currow == Rownum)
				return;

			currow = Rownum;
			isEditing = false;
			
			// The cast requires an int in the cell.
			RowVal = (int)GetColumnValueAtRow(source, Rownum);
					
			pbox.Bounds = new Rectangle(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);

			pbox.MouseDown += new MouseEventHandler(pbox_MouseDown);
			pbox.Paint += new PaintEventHandler(pbox_Paint);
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
		
		protected override int GetPreferredHeight(Graphics g, object Value)
		{
			return CellH; 
		}

		protected override Size GetPreferredSize(Graphics g, object Value)
		{
			return new Size( CellW, CellH ); 
			
		}

		/// <summary>
		/// These overloads draw nothing; only the brush overload below paints cells.
		/// </summary>
		protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum)
		{
			// disabled
		}

		protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, bool AlignToRight)
		{
			// disabled
		}

		protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, Brush BackBrush, Brush ForeBrush, bool AlignToRight)
		{
			int val = (int)GetColumnValueAtRow(Source, RowNum);

			Draw( g, BackBrush, ForeBrush, val, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
		}


		/// <summary>
		/// Fills the whole rectangle with backbrush, then writes the label at its top-left corner.
		/// READ is drawn in green, WRITE in orange, and any other value as NOT SET in forebrush.
		/// </summary>
		public static void Draw(Graphics g, Brush backbrush, Brush forebrush, int val, int x, int y, int width, int height)
		{
			string stlab = "";
			int fx, fy, w, h;
			Pen pen = Pens.Blue;
			
			Brush textbrush = forebrush;

			h = height / 2;

			w = width / 3;

			fx = x + 2*w;
			fy = y + h;
			g.FillRectangle( backbrush, x, y, width, height);

			switch(val)
			{
				case 1:
					textbrush = Brushes.Green;
					stlab = "READ";
					break;
				case 2:
					textbrush = Brushes.Orange;
					stlab = "WRITE";
					break;

				default:
					stlab = "NOT SET";
					break;

			}

			g.DrawString( stlab, font, textbrush, x,y);		}

		/// <summary>
		/// Hides the overlay on scroll, otherwise it would stay where it is while the cell moves
		/// away.
		/// </summary>
		private void datagrid_Scroll(object sender, EventArgs e)
		{
			StopEditing();
		}

	}
}
