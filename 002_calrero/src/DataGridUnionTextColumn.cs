/*
 * Lets an entry starting with ";" in one of a run of adjacent grid columns spill right across the
 * columns after it, which are marked with a "*" prefix and left undrawn. All instances share
 * static state: the constructor records the lowest column index and the instance count, and each
 * Paint records its column's width and X position. Edit and Paint sum those widths to size the
 * merged span. Edit finds the ";" cell that owns a "*" cell and shows a hidden TextBox over the
 * span; Commit writes the text back and adds or strips the "*" markers to its right. Every loop
 * runs up to FirstColumn + ColCount, so the union columns must be contiguous.
 */
namespace calrero
{
	using System;
	using System.Drawing;

	using System.Windows.Forms;

public class DataGridUnionTextColumn : DataGridColumnStyle 
{
		System.Windows.Forms.DataGrid datagrid;
		static Font font;

        /// <summary>
        /// 99999 means no column yet, and each constructor lowers FirstColumn to the smallest index
        /// passed. ActiveColumn is the column Edit actually opened.
        /// </summary>
        private static int FirstColumn=99999;
        private static int ActiveColumn=99999;
		private	int column = 0; 
		private static int ColCount = 0; 
		/// <summary>
		/// Indexed by grid column index and filled by Paint, so column indexes must stay below 32.
		/// </summary>
		private static int[] width = new int[32];
		private static int[] boundsX = new int[32];
		TextBox pbox = new TextBox();
        private static Color pbforecolor = Color.Blue;
        private static Color pbbackcolor = Color.White;
		private	int CellH = 12; 
		private	int CellW = 64; 
		int currow = 99999;
		bool commentbegin = false;
		int size = 0;
		bool isEditing = false;
		
		public DataGridUnionTextColumn(int n)
		{
            column = n;
            if (FirstColumn > n) FirstColumn = n;
            ColCount++;

			pbox.Visible = false;
			pbox.BorderStyle = BorderStyle.None;
		}

		protected override void SetDataGridInColumn(DataGrid value)
		{
			if(value == null) return; // Mono hands no grid before the table style is on one
			datagrid = value;
			base.SetDataGridInColumn(value);
			font = datagrid.Font;
			pbforecolor = datagrid.SelectionForeColor;
			pbbackcolor = datagrid.SelectionBackColor;
			// The text box is taken off any earlier grid before joining this one, so it lives in
			// only one Controls collection.
			if(pbox.Parent != null)
			{
				pbox.Parent = null ;
			}
			if(value != null)
				value.Controls.Add(pbox);
		}

		//call it after change contents when focus in text box ,need for editing
		public void DataIsChanged()
		{	
			isEditing = true;
            ColumnStartedEditing(datagrid);
		}
		public void StopEditing()
		{
			pbox.Paint -= new PaintEventHandler(pbox_Paint);
			pbox.KeyDown -= new KeyEventHandler(pbox_KeyDown);
			pbox.Visible = false;
			Invalidate();
		}
		protected override void Abort(int Rownum)
		{
			StopEditing();
			isEditing = false;
			currow = 99999;
		}

		protected override bool Commit(CurrencyManager Source, int Rownum)
		{
			// Only the row opened by Edit is written back; any other row reports success
			// untouched.
			if(Rownum != currow) 
				return true;

			if(isEditing)
			{
				// Writes to ActiveColumn, not this column, because a click on a "*" cell edits the
				// ";" cell to its left.
				datagrid[Rownum,ActiveColumn] = pbox.Text;

				if(pbox.Text.Length > 0 && pbox.Text.Substring(0,1) == ";")
				{// iterate through all union text columns of the same row
					// Example: with columns 3 to 6 as union columns and ";abc" committed in column
					// 4, columns 5 and 6 become "*" plus their old text, or just "*" when empty.
					for(int i = ActiveColumn + 1; i < FirstColumn + ColCount; i++)
					{
						string s = (string)datagrid[Rownum,i];
						if(s.Length > 0)
						{	
							if(s.Substring(0,1) != "*")
								datagrid[Rownum,i] = "*" + s;
						}
						else 
						{
							datagrid[Rownum,i] = "*";
						}	
					}
				}
				else
				{
					// The text no longer starts with ";" but did when editing began, so the
					// markers are stripped and those columns show their own text again.
					if(commentbegin)
					{
						for(int i = ActiveColumn + 1; i < FirstColumn + ColCount; i++)
						{
							string s = (string)datagrid[Rownum,i];
							if(s.Length > 0)
							{	
								if(s.Substring(0,1) == "*")
									datagrid[Rownum,i] = s.Substring(1);
							}
							else 
							{
								datagrid[Rownum,i] =  "";
							}	
						}
					}
				}
				
			}
			
			StopEditing();
			isEditing = false;
			currow = 99999;

			return true;
		}

		private void pbox_Paint(object sender, PaintEventArgs e)
		{
			Draw(e.Graphics,Brushes.Beige,Brushes.Blue,pbox.Text,
				0,0,pbox.Bounds.Width,pbox.Bounds.Height + 1);

		}
		private void pbox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			isEditing = true;

		}

        protected override void Edit(CurrencyManager source, int Rownum, Rectangle Bounds,
			bool ReadOnly,string InstantText, bool CellIsVisible)
		{
			if(currow == Rownum) return;

            string s = GetColumnValueAtRow(source, Rownum).ToString();

			if (s == string.Empty) 
			{s = "";
				commentbegin = false;
				ActiveColumn = column;
			}
			else
			{
				ActiveColumn = column;
				if (s.Substring(0,1) == "*")
				{
					// Scans left down to FirstColumn. Each ";" cell overwrites the result, so the
					// leftmost one supplies the text and ActiveColumn. With none found, the "*"
					// text itself is edited.
					for (int i = column - 1; i >= FirstColumn; i-- )
					{
						string s2 = (string)datagrid[Rownum,i];
						if(s2.Length > 0)
						{	
							if(s2.Substring(0,1) == ";")
							{
								s = (string)datagrid[Rownum,i];
								ActiveColumn = i;
							}
						}
					}
				}
				commentbegin = (s.Substring(0,1) == ";");
			}
			currow = Rownum;
			// Stays false until a key press calls DataIsChanged, so a Commit without typing writes
			// nothing.
			isEditing = false;

            // set and show the textbox
			
			pbox.Text =s;
			
			if(commentbegin)
			{
				if(size == 0)
				{
					for(int i = ActiveColumn; i < FirstColumn + ColCount; i++)
					{
						size += width[i];
					}
				}
				// Placed at the X that the last Paint recorded for ActiveColumn, and as wide as
				// the sum of widths from there to the last union column.
				pbox.Bounds = new System.Drawing.Rectangle(boundsX[ActiveColumn],Bounds.Y,size,Bounds.Height + 2);
			}
			else
			{
				pbox.Bounds = new Rectangle(Bounds.X,Bounds.Y,Bounds.Width,Bounds.Height + 2);
			}

			pbox.BackColor = datagrid.SelectionBackColor;
			pbox.ForeColor = datagrid.SelectionForeColor;
			pbox.KeyDown += new KeyEventHandler(pbox_KeyDown);
			pbox.Paint += new PaintEventHandler(pbox_Paint);
			pbox.Visible = true;
			pbox.Focus();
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
		protected override int GetPreferredHeight(Graphics g,Object Value)
		{
			return CellH;
		}
        protected override Size GetPreferredSize(Graphics g, Object Value)
		{
			return new Size(CellW,CellH);
		}
        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum)
		{
		}
        protected override void Paint(Graphics g, Rectangle Bounds,
			CurrencyManager Source, int RowNum, bool AlignToRight)
		{
		}
        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source,
			int RowNum, Brush BackBrush, Brush ForeBrush,bool AlignToRight)
		{
            int cellwidth = Bounds.Width;
            width[column] = cellwidth;
            boundsX[column] = Bounds.X;

            string s = GetColumnValueAtRow(Source, RowNum).ToString();
			string s1 = " ";
			if (s.Length > 0) s1 = s.Substring(0,1);
			
            // Cells covered by a comment draw nothing, which leaves the ";" cell's wide text
            // visible.
            if (s1 == "*")
            {
                return;
            }
            if (s1 == ";")
            {
                if (size == 0)
                {
                    // Example: with widths 64, 64 and 80 in columns 3 to 5 and ";" in column 3,
                    // the cell is drawn 208 wide. The widths come from each column's latest Paint.
                    for (int i = column; i < FirstColumn + ColCount; i++)
                    {
                        size += width[i];
                    }
                }
                cellwidth = size;
            }

            Draw(g, BackBrush, ForeBrush, s,
                Bounds.X, Bounds.Y, cellwidth, Bounds.Height);
			size = 0;
		}


		public static void Draw(Graphics g, Brush backbrush,Brush forebrush, string text,
			int x, int y, int width,int height)
		{
             
			g.FillRectangle(backbrush,x,y,width,height);
			g.DrawString(text,font,forebrush,x,y);
			
		}
        private void pbox_KeyDown(object sender, KeyEventArgs e)
		{
			DataIsChanged();
			// Every key, Escape included, first marks the cell changed; Escape then aborts, hiding
			// the box without writing the text.
			if(e.KeyData == Keys.Escape)
			{
				Abort(currow);
			}
		}
}

}
