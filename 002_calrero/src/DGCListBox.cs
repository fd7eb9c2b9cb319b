/*
 * A DataGrid column style that edits a cell through a text box laid over it, plus a small arrow
 * label that opens a drop-down list filled from a DataView. SetDataGridInColumn places the three
 * controls on the grid and hooks its mouse and scroll events. Edit positions them over one row at
 * a time, tracked by currow. StopEditing hides them by zeroing their bounds and resets currow to
 * -1. Commit writes the text box value back only for the row being edited. Moving the mouse
 * outside cellrect, or scrolling, aborts the edit.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using WeifenLuo.WinFormsUI;

namespace calrero
{
	/// <summary>
	/// TableStylesの一部分として使用します。Column毎に設定できるリストボックスを実現しています。
	/// </summary>
	public class DGCListBox : DataGridColumnStyle
	{
		/// <summary>
		/// 便宜上、-1をデフォルトに設定。
		/// </summary>
		private const int defaultrow = -1 ;	
		
		/// <summary>
		/// Assigned in SetDataGridInColumn; Edit, DataIsChanged and the handlers dereference it, so
		/// a grid must be attached first.
		/// </summary>
		protected DataGrid datagrid;		
		private ListBox listBox = new ListBox();
		private TextBox textBox = new TextBox();		
		private Label label = new Label();
		/// <summary>
		/// True while the list is closed: the next label click opens it, and label_Paint draws the
		/// downward arrow.
		/// </summary>
		private bool lstate=false;
		/// <summary>
		/// Row whose editor is shown, or -1 when none; Commit and the abort paths test against it.
		/// </summary>
		private int currow;
		/// <summary>
		/// Area the mouse may stay in; datagrid_MouseMove aborts the edit once the pointer leaves
		/// it.
		/// </summary>
		private Rectangle cellrect;
		private int listsize=7;
		private int listwidth=40;
		protected Font boldFont; // mnemonic用太字フォント
		/// <summary>
		/// Set by a grid scroll and cleared by the next mouse down; while true, Edit returns at
		/// once.
		/// </summary>
		protected bool scrolled=false;

		/// <summary>
		/// リストボックスとする内容を'dt'で指定。
		/// </summary>
		/// <param name="dt"></param>
		/// <param name="bfield"></param>
		public DGCListBox(DataView dt, string bfield)
		{
			// The list items come from the view; DisplayMember picks the field shown and searched
			// by FindString.
			listBox.DataSource = dt;
			listBox.DisplayMember = bfield;
			listBox.BorderStyle = BorderStyle.FixedSingle;
			listBox.Visible = false;
			textBox.Visible = false;
			label.Visible = false;
			label.Text = "";
			textBox.BorderStyle = BorderStyle.None;
			currow = defaultrow;
			lstate = true;
		}

		/// <summary>
		/// ドロップ時のリストサイズ、項目数で設定。デフォルトは7。
		/// </summary>
		public int ListSize 
		{
			get { return listsize; }
			set { listsize = value; }
		}

		/// <summary>
		/// ドロップ時のリストサイズ、横幅をセットします。デフォルトは40。
		/// </summary>
		public int ListWidth 
		{
			get { return listwidth; }
			set { listwidth = value; }
		}

		protected override void SetDataGridInColumn(DataGrid value)
		{
			if(value == null) return; // Mono hands no grid before the table style is on one
			datagrid = value;
			// Bold copy of the grid font, used by the subclass to paint mnemonics.
			boldFont = new Font(datagrid.Font,FontStyle.Bold);
			//　datagridのコントロールを既に親に持っている場合は解除。
			if (textBox.Parent != null) 
			{
				textBox.Parent = null;
			}

			//datagridのコントロールに追加
			if (value != null) 
			{
				value.Controls.Add(textBox);
			}
			if (listBox.Parent != null) 
			{
				listBox.Parent = null;
			}
			if (value != null) 
			{
				value.Controls.Add(listBox);
			}
			if (label.Parent != null) 
			{
				label.Parent = null;
			}
			if (value != null) 
			{
				value.Controls.Add(label);
			}
			// Grid mouse moves and scrolls end the edit; a mouse down re-enables editing after a
			// scroll.
			datagrid.MouseMove += new MouseEventHandler(datagrid_MouseMove);
			datagrid.Scroll += new System.EventHandler(datagrid_Scroll);
			datagrid.MouseDown += new MouseEventHandler(datagrid_MouseDown);

			//念のため
			label.BackColor = datagrid.BackColor;
			label.ForeColor = datagrid.ForeColor;
			label.Paint +=new PaintEventHandler(label_Paint);
		}

		private void datagrid_Scroll(object sender, System.EventArgs e)
		{
			scrolled = true;
			// Abort ends the current edit through StopEditing without writing the value.
			if(currow != defaultrow)
			{	
				Abort(currow);
			}
		}

		private void datagrid_MouseDown(object sender, MouseEventArgs e)
		{
			scrolled = false;
		}
		
		/// <summary>
		/// エディット中なら、dataIsChangedを実行する。
		/// </summary>
		public void DataIsChanged()
		{
			// Tells the grid this column started editing, so the grid will later call Commit for
			// it.
			base.ColumnStartedEditing(datagrid);
		}

		public void StopEditing()
		{
			// Edit and label_Click attach these handlers again; zero bounds hide the controls
			// without touching Visible.
			textBox.KeyDown -= new KeyEventHandler(textBox_KeyDown);
			listBox.Click -= new EventHandler(listBox_Click);
			label.Click -= new EventHandler(label_Click);
			label.Bounds = Rectangle.Empty;
			textBox.Bounds = Rectangle.Empty;
			listBox.Bounds = Rectangle.Empty;
			currow = defaultrow;
			lstate = true;
		}

		protected override void Abort(int Rownum)
		{
			StopEditing();
		}

		protected override bool Commit(CurrencyManager Source, int Rownum)
		{
			// For any row other than the one being edited, nothing is written and success is still
			// reported.
			if(Rownum != currow) return true;
			SetColumnValueAtRow(Source, Rownum, textBox.Text);
			return true;
		}

		protected override void Edit(
			CurrencyManager source, 
			int rownum, 
			Rectangle bounds, 
			bool ReadOnly, 
			string InstantText, 
			bool CellIsVisible)
		{
			if (scrolled) return;
			if (!CellIsVisible) return;
			if (rownum == currow) return;
			
			StopEditing();	// Commit leaves the handlers of the row edited before attached
			currow = rownum;

			listBox.Visible = false;
			// The current cell value seeds the text box; the list then preselects the first entry
			// starting with it.
			textBox.Text = GetColumnValueAtRow(source, rownum).ToString() ;

			int k = listBox.FindString(textBox.Text);
			if (k != -1) listBox.SelectedIndex = k;
			// List height in rows, capped at listsize: 3 items give 4 rows, 20 items give 7 by
			// default.
			int displayNum = listBox.Items.Count + 1;	// 微調整

			if (displayNum > listsize) displayNum = listsize;
			int displayHeight = displayNum*listBox.ItemHeight;
			
			Rectangle newrect = bounds;
			// Inset the text box inside the cell: bounds (100,50,60,20) become (104,52,56,18).
			newrect.Offset(4,2);

			newrect.Width -= 4;
			newrect.Height -= 2;
			textBox.Enabled = !ReadOnly;
			textBox.Bounds = newrect;
			textBox.Visible = true;
			textBox.Focus();
			textBox.SelectAll();
			textBox.KeyDown += new KeyEventHandler(textBox_KeyDown);

			// The mouse area reaches 8 px left and above the cell but keeps its right and bottom
			// edges: (100,50,60,20) gives (92,42,68,28).
			cellrect = new Rectangle(
				bounds.X-8,
				bounds.Y-8,
				bounds.Width+8,
				bounds.Height+8);

			lstate=true;
			label.Top = newrect.Top+1;
			// The arrow label sits at the right end of the text box: left 104 and width 56 put it
			// at 144, 15 px wide.
			label.Left = newrect.Left + newrect.Width - 16;
			label.Width =15;
			label.Height = newrect.Height-4;
			if (label.Height>15) label.Height=15;

			label.Click += new EventHandler(label_Click);
			label.Visible = true;
			label.BringToFront();

			// If the list would run past the grid's bottom it opens above the cell: grid height
			// 300, Y 250, height 20 and list height 91 give 361 > 300, so the list top is 159.
			if(datagrid.Height <bounds.Y + bounds.Height + displayHeight )		
			{
				listBox.Bounds = new Rectangle(
					bounds.X, 
					bounds.Y-displayHeight,
					Math.Max(bounds.Width,listwidth) ,
					displayHeight);
			}
			else
			{
				listBox.Bounds = new Rectangle(
					bounds.X,
					bounds.Y+bounds.Height +1 ,
					Math.Max(bounds.Width,listwidth),
					displayHeight); 
			}
		}

		protected override int GetMinimumHeight()
		{
			// Text box height plus 4, matching the 4 px taken off in Edit and the 2 px inset in
			// Paint.
			return textBox.PreferredHeight + 4;
		}

		protected override int GetPreferredHeight(Graphics g, object Value)
		{
			return textBox.PreferredHeight + 4;
		}

		protected override Size GetPreferredSize(Graphics g, object Value)
		{
			return new Size(40,(textBox.PreferredHeight + 4));
		}

		protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum)
		{
			
		}
		protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, bool AlignToRight)
		{
		}
		protected override void Paint(
			Graphics g, 
			Rectangle bounds, 
			CurrencyManager source, 
			int RowNum, 
			Brush backBrush, 
			Brush foreBrush, 
			bool AlignToRight)
		{
			// Draws the value as text inset 2 px from the top-left corner; DBNull prints as empty.
			string msg = GetColumnValueAtRow(source, RowNum).ToString() ;

			Rectangle rect = bounds;
			g.FillRectangle(backBrush, rect);
			rect.Offset(2, 2);
			rect.Width -= 4;
			rect.Height -= 2;
			Brush b = foreBrush;
			g.DrawString(msg, DataGridTableStyle.DataGrid.Font, b, rect );
		}

		private void textBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Escape closes the editor; currow becomes -1, so a later Commit writes nothing.
			if (e.KeyData == Keys.Escape)
			{
				StopEditing();
			}
			else
			{
				// KeyDown fires before the key's character enters the text, so the search uses the
				// text as it stood before this key.
				DataIsChanged();
				int k = listBox.FindString(textBox.Text);
				if (k != -1) listBox.SelectedIndex = k;
			}
		}

		private void listBox_Click(object sender, EventArgs e)
		{
			DataIsChanged();
			// Copies the chosen entry's display text into the text box, then closes the editor.
			textBox.Text=listBox.Text;
			StopEditing();
		}
		private Rectangle CombineRect(Rectangle r1, Rectangle r2)
		{
			Rectangle r3=new Rectangle(0,0,0,0);
			r3.Location= new Point(Math.Min(r1.Left, r2.Left), Math.Min(r1.Top, r2.Top));
			r3.Width = Math.Max(r1.Right, r2.Right)-r3.Right;
			r3.Height = Math.Max(r1.Bottom, r2.Bottom)-r3.Top;
			return r3;
		}
		private void label_Click(object sender, EventArgs e)
		{
			// Opening makes the list visible, recomputes cellrect from the text box and list
			// bounds and attaches the list's click handler; closing reverses each step.
			if(lstate == true)
			{
				cellrect = CombineRect(textBox.Bounds, listBox.Bounds);
				listBox.Visible = true;
				listBox.Click += new EventHandler(listBox_Click);
				lstate = false;
				// Refresh repaints the label so the arrow flips with lstate.
				label.Refresh();
			}
			else
			{
				listBox.Visible = false;
				listBox.Click -= new EventHandler(listBox_Click);
				cellrect = textBox.Bounds;
				lstate = true;
				label.Refresh();
			}
		}

		private void datagrid_MouseMove(object sender, MouseEventArgs e)
		{
			if(!cellrect.Contains(e.X, e.Y))
			{if(currow != defaultrow)
				{	
					Abort(currow);
				}
			}
		}
		private void label_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics ;
			// The arrow is centred in the label: when lstate is true the lines narrow from 6 px at
			// h-1 to 2 px at h+1, pointing down; otherwise they point up.
			int w = label.Width/2;
			int h = label.Height/2;
			if (lstate == true)
			{
				g.DrawLine(Pens.Black,w-3,h-1, w+3, h-1); 
				g.DrawLine(Pens.Black,w-2,h, w+2, h);						
				g.DrawLine(Pens.Black,w-1,h+1, w+1, h+1); 					
				g.DrawLine(Pens.Black,w,h-1, w, h+2); 
			}
			else
			{
				g.DrawLine(Pens.Black,w-3,h+1, w+3, h+1); 
				g.DrawLine(Pens.Black,w-2,h, w+2, h);						
				g.DrawLine(Pens.Black,w-1,h-1, w+1, h-1); 					
				g.DrawLine(Pens.Black,w,h-2, w, h); 
			}
			g.DrawEllipse(Pens.Green,w-5,h-4,w+3,h+3);
		}
	}
}
