/*
 * A WinForms document window for editing ladder-diagram circuits that are stored as rows of a
 * DataTable and shown in a DataGrid whose cells hold encoded element strings. Mouse, keyboard and
 * toolbar handlers track the selection, the connection handle and rubber-band drags, and hand the
 * actual circuit edits to a DynaLad instance bound to the current block and circuit. Cell changes
 * are not handled at once: they set a flag and restart the 50 ms timer2, whose tick runs
 * CellChange to normalize the selection and push it to DynaLad. Most edit paths call PrepUndo
 * before changing data and DocumentChanged afterwards. A 100 ms debug timer rebuilds a watch list
 * from the visible rows, reads values from the hardware monitor and writes state markers back into
 * the cell strings. Printing and bitmap export walk the rows of one circuit and draw each cell
 * with LadBase.Draw, stopping when the height limit is reached.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using WeifenLuo.WinFormsUI;

namespace calrero
{
	/// <summary>
	/// Summary description for LadEditor.
	/// </summary>
	public class LadEditor : Editor
	{

		#region Fields
		System.Windows.Forms.DataGridCell drawcell = new DataGridCell();

		/// <summary>
		/// Helper that owns the element-level editing of the current circuit (selection, insert,
		/// delete, connect, copy and paste); it must be rebound with SetCircuit whenever
		/// CurrCircuit or the table changes.
		/// </summary>
		private DynaLad dynalad;

		protected ToolBarButton tb;
		protected ToolBarButton tbInsCnt = new ToolBarButton();
		protected ToolBarButton tbInsCntN = new ToolBarButton();
		protected ToolBarButton tbInsCo = new ToolBarButton();
		protected ToolBarButton tbInsSerial = new ToolBarButton();
		protected ToolBarButton tbInsParallel = new ToolBarButton();
		protected ToolBarButton tbDel = new ToolBarButton();
		protected ToolBarButton tbRun = new ToolBarButton();
		protected ToolBarButton tbBld = new ToolBarButton();
		protected ToolBarButton tbUndo = new ToolBarButton();
		protected ToolBarButton tbCut = new ToolBarButton();
		protected ToolBarButton tbCopy = new ToolBarButton();
		protected ToolBarButton tbPaste = new ToolBarButton();
        protected ToolBarButton tbWatch = new ToolBarButton();
		protected ToolBarButton tbSymtab = new ToolBarButton();
		protected ToolBarButton tbSnap = new ToolBarButton();


		private System.Windows.Forms.ToolTip toolTip1;
		protected System.Windows.Forms.Label ldraw = new Label();
		protected System.Windows.Forms.Label lconn = new Label();

		private  ContextMenu contextMenuLad1;
		private  MenuItem menuItemLad1;
		private  MenuItem menuItemLad2;
		private  MenuItem menuItemLad3;
		private  MenuItem menuItemLad4;
		private  ContextMenu contextMenuGrid;
		private  MenuItem menuItemGrid1;
		private  MenuItem menuItemGrid2;
		private  MenuItem menuItemGrid3;
		private  MenuItem menuItemGrid4;

		private LadParameters parameters;
		/// <summary>
		/// Debug-watch timer; it is created disabled and only DebugStart starts it, and its tick
		/// handler stops and restarts it around each poll.
		/// </summary>
		public System.Windows.Forms.Timer vtimer;

		/// <summary>
		/// Toggled by F12 in dataGrid1_KeyDown.
		/// </summary>
		public bool dbg = false;
		/// <summary>
		/// True while a rubber-band drag is in progress, i.e. after the mouse has left the 16x16
		/// rOriginal area around the press point.
		/// </summary>
		bool bHaveMouse = false;
		/// <summary>
		/// Press point of the rubber band; ptLast is the last corner drawn, or -1 when nothing is
		/// drawn yet, so the XOR frame can be erased by drawing it again.
		/// </summary>
		Point ptOriginal = new System.Drawing.Point( );
		Point ptLast = new System.Drawing.Point( );
		/// <summary>
		/// Dead zone around the press point; Rectangle.Empty means no press is being tracked.
		/// </summary>
		Rectangle rOriginal = Rectangle.Empty;

		/// <summary>
		/// True while a connection line is being dragged from the ldraw handle; it blocks tooltips
		/// and CurrentCellChanged handling.
		/// </summary>
		bool ldrawstart = false;
		/// <summary>
		/// Mouse button that started the connection drag: 0 for left, 1 for any other; it changes
		/// the marker drawn on the path and is passed to dynalad.Connect.
		/// </summary>
		int  ldrawbtn = 0;
		/// <summary>
		/// Direction of the dragged connection as decided by DrawReversiblePath: 1 when the target
		/// is below the start, 0 when above.
		/// </summary>
		int ldrawdir = 0;

		/// <summary>
		/// Selection mode: 0 no handle, 1 left-pointing handle, 2 right-pointing handle, 3 whole
		/// circuit picked by its row header; DelLad and ldraw_Paint branch on these values.
		/// </summary>
		private int seltype = 0;
		/// <summary>
		/// Row of the last header or cell click; reset to -1 on any key press.
		/// </summary>
		private int clickedrow = -1;

		// Линии соединения блоков
		private Point ptConn0 = new Point(-1,-1);
		/// <summary>
		/// End of the connection path currently drawn with XOR lines; ptConn0 is its start, and X
		/// == -1 means no path is on screen.
		/// </summary>
		private Point ptConn1 = new Point(-1,-1);
		/// <summary>
		/// Set after an element-level copy or cut so a later cell click can enable the Paste
		/// button.
		/// </summary>
		private bool ladcopied = false;
		string circcommentmode = "";
		/// <summary>
		/// True between mouse down and mouse up; Delete also sets it while deleting circuits so
		/// CurrentCellChanged does not mark the cell as changed.
		/// </summary>
		bool mdown = false;
		bool connStart = false;
		public bool debug = false;
		public bool editmod = false;

		/// <summary>
		/// Cells describing the current selection: startcell is where it began, stopcell where it
		/// ended, and movcell the last cell hovered during a connection drag, used to skip repeated
		/// availability checks.
		/// </summary>
		System.Windows.Forms.DataGridCell startcell = new DataGridCell(0,0);
		System.Windows.Forms.DataGridCell selcell = new DataGridCell(0,0);
		System.Windows.Forms.DataGridCell stopcell = new DataGridCell(0,0);
		System.Windows.Forms.DataGridCell movcell = new DataGridCell(0,0);
		/// <summary>
		/// One-shot timer that defers CellChange: each tick stops it first, and edits, scrolls and
		/// resizes start it again.
		/// </summary>
		public System.Windows.Forms.Timer timer2;

		/// <summary>
		/// Remembers whether watching was active when the window was deactivated so
		/// LadEditor_Activate can resume it.
		/// </summary>
		bool debugpaused = false;

		/// <summary>
		/// Print cursor (block, circuit, row, column) kept between PrintPage calls so the next page
		/// resumes where the previous one stopped.
		/// </summary>
		int pblk = 0;
		int pcirc = 0;
		int prow = 0;
		int pcol = 0;
		/// <summary>
		/// Size of the cell being drawn; PrintPage and DrawCircuit add cwidth to the x position and
		/// cheight to the y position.
		/// </summary>
		int cwidth = 0;
		int cheight = 0;
		/// <summary>
		/// Running x position while drawing a row; dheight is the running y position of the page.
		/// </summary>
		int dwidth = 0;
		public int dheight;
		/// <summary>
		/// Page origin; PrintPage overwrites both with the page bounds.
		/// </summary>
		private int topoffset = 64;
		private int leftoffset = 48;
		/// <summary>
		/// Cell rectangle reused while printing; its X and Width are recomputed for each column.
		/// </summary>
		private Rectangle crect = Rectangle.Empty;
		private DataGridCell downcell = new DataGridCell(0,0);
		/// <summary>
		/// Set from project properties in LadEditor_Enter; when false AutoSetVisibleLads does
		/// nothing.
		/// </summary>
		bool AutoresizeLad = false;
		/// <summary>
		/// Column whose border is being dragged, or -1; set on mouse down over a resize zone and
		/// applied on mouse up.
		/// </summary>
		private int resizedcol = -1;
		#endregion Fields

		/// <summary>
		/// Last hovered cell, so the tooltip is rebuilt only when the mouse enters a different
		/// cell.
		/// </summary>
		private int rowo = -1;
		private int colo = -1;
		/// <summary>
		/// Six parameter slots filled by ReadParametersFromString: C, N, S, D, R, and all other
		/// key:value pairs joined in the last slot.
		/// </summary>
		private string[] param = {"","","","","",""};

		/// <summary>
		/// Maximum number of watched items; CreateLads stops once the arrays are full.
		/// </summary>
		private int maxv = 1000;
		private int maxc = 5;

		/// <summary>
		/// Watch list built by CreateLads as parallel arrays: item name, grid row, grid column, and
		/// an inversion flag (1 means the read value is flipped); laditems is the number of used
		/// entries.
		/// </summary>
		private int laditems = 0;
		private string[] LadNames;
		private int[] LadRow;
		private int[] LadCol;
		private int[] LadVal;

		private IContainer components;

		/// <summary>
		/// Range of grid rows currently on screen, from GetVisibleRows; CreateLads scans only these
		/// rows.
		/// </summary>
		public int rowfrom = 0;
		public int rowto = 0;
		/// <summary>
		/// Circuit that the current watch list was built for, -1 when watching is off.
		/// </summary>
		private int curc = -1;
		/// <summary>
		/// Visible range seen by the previous debug tick; a change forces the watch list to be
		/// rebuilt.
		/// </summary>
		private int oldr0 = -1;
		private int oldr1 = -1;
		/// <summary>
		/// Debug tick counter; the watch list is rebuilt every 101 ticks even when nothing
		/// scrolled.
		/// </summary>
		int loops = 0;

		/// <summary>
		/// Wires up the editor for one block of the given dataset table; the order matters because
		/// DynaLad, LadParameters and the handle labels all use dataGrid1 after its data is set.
		/// </summary>
		public LadEditor(Program prog, System.Data.DataSet ds, string dt, int block, string lab, ProjectExplorer pr, int lc) 
		{
			toolTip1 = new ToolTip();
			toolTip1.ShowAlways = true;
			toolTip1.AutoPopDelay = 30000;
			program = prog;
			ladcount = lc;
			project = pr;
			instance = pr.GetParent();
			dataset = ds;
			docname = dt;
			CurrBlock = block;
			// Default row height; circuits that hold a type 32 or 33 element in column i64 are
			// later made taller by SetRowHeight.
			dataGrid1.PreferredRowHeight = ladheight;
			dataGrid1.ReadOnly =true;

			SetText(docname + ":" + lab);
			dataGrid1.Tag = "W";

			// Creates the ladder table if the dataset does not have one yet.
			if (!dataset.Tables.Contains(dt))
				CreateTable();
			
			// With no program only the table is ensured; no toolbar, helpers, timers or event
			// handlers are set up.
			if (program == null) return;

			// Defaults make rows added without explicit keys land in block 0, circuit 0, number 0.
			System.Data.DataTable table = dataset.Tables["Lad"];
			System.Data.DataColumn col = table.Columns["Block"];
			col.DefaultValue = 0;
			col = table.Columns["Circuit"];
			col.DefaultValue = 0;
			col = table.Columns["Number"];
			col.DefaultValue = 0;

			CreateDataGridStyle();
			DisableContextMenu();
			SetData(ds, dt);

			dynalad = new DynaLad(this);
			// Offers 1 to maxlads/2-1 as choices; the chosen index i maps to (i+1)*2+1 grid
			// columns in comboBox3_SelectedIndexChanged.
			for (int i=1; i < maxlads/2; i++)
			{
				comboBox3.Items.Add(i);
			}
			// Inverse of that mapping: ladcount 21 gives index 9, which maps back to (9+1)*2+1 =
			// 21 columns.
			comboBox3.SelectedIndex = ladcount/2 - 1;
			// Subscribed only after the initial index is set, so setting it here does not call
			// VisibleLads.
			comboBox3.SelectedIndexChanged += new System.EventHandler(comboBox3_SelectedIndexChanged);
			comboBox3.Visible = true;
			Label3.Visible = true;

			if (program != null)
				program.AddEditor(this);

			contextMenuLad1 = new System.Windows.Forms.ContextMenu();
			menuItemLad1 = new System.Windows.Forms.MenuItem();
			menuItemLad2 = new System.Windows.Forms.MenuItem();
			menuItemLad3 = new System.Windows.Forms.MenuItem();
			menuItemLad4 = new System.Windows.Forms.MenuItem();

			this.contextMenuLad1.MenuItems.AddRange(
				new System.Windows.Forms.MenuItem[] {
													this.menuItemLad1,
													this.menuItemLad2,
													this.menuItemLad3,
													this.menuItemLad4});

			this.menuItemLad1.Checked = true;
			this.menuItemLad1.Index = 0;
			this.menuItemLad1.Text = "-( )- катушка";
			this.menuItemLad1.Click += new System.EventHandler(this.menuItemLad1_Click);
			this.menuItemLad2.Index = 1;
			this.menuItemLad2.Text = "-(T)- таймер";
			this.menuItemLad2.Click += new System.EventHandler(this.menuItemLad2_Click);
			this.menuItemLad3.Index = 2;
			this.menuItemLad3.Text = "-(C)- счетчик";
			this.menuItemLad3.Click += new System.EventHandler(this.menuItemLad3_Click);
			this.menuItemLad4.Index = 3;
			this.menuItemLad4.Text = "-(F)- функция";
			this.menuItemLad4.Click += new System.EventHandler(this.menuItemLad4_Click);

			// Button order here fixes the indices that toolBar1_ButtonClick and EnablePaste switch
			// on, so adding or moving a button shifts every later case.
			tbInsCnt.Enabled = true;
			tbInsCnt.ToolTipText = "Контакт нормально разомкнутый";
			tbInsCnt.ImageIndex = 17;
			toolBar1.Buttons.Add(tbInsCnt);
			tbInsCntN.Enabled = true;
			tbInsCntN.ToolTipText = "Контакт нормально замкнутый";
			tbInsCntN.ImageIndex = 18;
			toolBar1.Buttons.Add(tbInsCntN);
			tbInsCo.Enabled = true;
			tbInsCo.Style = ToolBarButtonStyle.DropDownButton;
			tbInsCo.ToolTipText = "Катушка, Таймер, Счетчик, Функция";
			tbInsCo.DropDownMenu = this.contextMenuLad1; 
			tbInsCo.ImageIndex = 19;
			toolBar1.Buttons.Add(tbInsCo);
			tb = new ToolBarButton();
			tb.Style = ToolBarButtonStyle.Separator;
			toolBar1.Buttons.Add(tb);

			tbCut.Enabled = true;
			tbCut.ImageIndex = 23;
			tbCut.ToolTipText = "Вырезать";
			toolBar1.Buttons.Add(tbCut);
			tbCopy.Enabled = true;
			tbCopy.ImageIndex = 24;
			tbCopy.ToolTipText = "Копировать";
			toolBar1.Buttons.Add(tbCopy);
			// Paste and Undo start disabled until something is copied or changed.
			tbPaste.Enabled = false;
			tbPaste.ImageIndex = 25;
			tbPaste.ToolTipText = "Вставить";
			toolBar1.Buttons.Add(tbPaste);
			tbDel.Enabled = true;
			tbDel.ImageIndex = 13;
			tbDel.ToolTipText = "Удалить";
			toolBar1.Buttons.Add(tbDel);
			tbUndo.Enabled = false;
			tbUndo.ImageIndex = 42;
			tbUndo.ToolTipText = "Отмена";
			toolBar1.Buttons.Add(tbUndo);

			tb = new ToolBarButton();
			tb.Style = ToolBarButtonStyle.Separator;
			toolBar1.Buttons.Add(tb);

			tbBld.ToolTipText = "Сборка проекта";
			tbBld.ImageIndex = 11;
			tbBld.Enabled = true;
			toolBar1.Buttons.Add(tbBld);
			tbRun.Enabled = true;
			tbRun.ImageIndex = 20;
			tbRun.ToolTipText = "Сборка и загрузка проекта в ПЛК";
			toolBar1.Buttons.Add(tbRun);
            tbWatch.Enabled = true;
            tbWatch.ImageIndex = 26;
            tbWatch.Style = ToolBarButtonStyle.ToggleButton;
            tbWatch.ToolTipText = "Слежение";
            tbWatch.Pushed = false;
            toolBar1.Buttons.Add(tbWatch);
           
			tb = new ToolBarButton();
			tb.Style = ToolBarButtonStyle.Separator;
			toolBar1.Buttons.Add(tb);

			tbSymtab.Enabled = true;
			tbSymtab.ImageIndex = 29;
			tbSymtab.Style = ToolBarButtonStyle.ToggleButton;
			tbSymtab.Pushed = false;
			tbSymtab.ToolTipText = "Показать-скрыть таблицу символов";
			toolBar1.Buttons.Add(tbSymtab);
			tbSnap.Enabled = true;
			tbSnap.ImageIndex = 41;
			tbSnap.Style = ToolBarButtonStyle.PushButton;
			tbSnap.ToolTipText = "Снимок цепи";
			toolBar1.Buttons.Add(tbSnap);

			toolBar1.ButtonClick += new ToolBarButtonClickEventHandler(toolBar1_ButtonClick);
			comboBox2.SelectedValueChanged += new System.EventHandler(comboBox2_SelectedValueChanged);
			dataGrid1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGrid1_KeyDown);
			dataGrid1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dataGrid1_MouseDown);
			dataGrid1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.dataGrid1_MouseUp);
			dataGrid1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.dataGrid1_MouseMove);
			dataGrid1.Scroll += new System.EventHandler(this.dataGrid1_Scroll);
			dataGrid1.Resize +=new System.EventHandler(this.dataGrid1_Resize);
			
			// Parameter editor for element strings; opened from dataGrid1_MouseUp and closed
			// before deletes and handle drags.
			parameters = new LadParameters(dataGrid1, ds, pr, this);
			
			// Small transparent label that shows the arrow handle over the selected cell; pressing
			// it starts a connection drag.
			ldraw.Width = 21;
			ldraw.Height = 20;
			ldraw.BorderStyle = System.Windows.Forms.BorderStyle.None;
			ldraw.BackColor = System.Drawing.Color.Transparent;
			ldraw.Visible = false;
			ldraw.Paint += new System.Windows.Forms.PaintEventHandler(this.ldraw_Paint);
			ldraw.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ldraw_MouseDown);
			this.dataGrid1.Controls.Add(ldraw);

			// Green circle shown over a cell where the dragged connection may end; clicking it
			// performs the connection.
			lconn.Width = 21;
			lconn.Height = 20;
			lconn.BorderStyle = System.Windows.Forms.BorderStyle.None;
			lconn.BackColor = System.Drawing.Color.Transparent;
			lconn.Visible = false;
			lconn.Cursor = System.Windows.Forms.Cursors.Hand;
			lconn.Paint += new System.Windows.Forms.PaintEventHandler(this.lconn_Paint);
			lconn.MouseDown +=new System.Windows.Forms.MouseEventHandler(this.lconn_MouseDown);
			this.dataGrid1.Controls.Add(lconn);

			dataGrid1.CurrentCellChanged += new System.EventHandler(dataGrid1_CurrentCellChanged);
			// Binds DynaLad to circuit 0 of the current block before any selection is made.
			dynalad.SetCircuit(block,0,datatable);

			vtimer = new System.Windows.Forms.Timer();
			vtimer.Enabled = false;
			vtimer.Interval = 100;
			vtimer.Tick +=new System.EventHandler(vtimer_Tick);
			
			// Enabled at once so the first tick runs CellChange and places the initial selection.
			timer2 = new System.Windows.Forms.Timer();
			timer2.Interval = 50;
			timer2.Tick +=new System.EventHandler(timer2_Tick);
			timer2.Enabled = true;

			// Entering reloads display settings from project properties; deactivation pauses
			// watching and Activate resumes it.
			this.Enter += new System.EventHandler(LadEditor_Enter);
			this.Activated +=new System.EventHandler(LadEditor_Activate);
			this.Leave +=new System.EventHandler(LadEditor_Leave);
			this.Deactivate += new EventHandler(LadEditor_Deactivate);
			ShowLabel();
		}

		

		#region Printing
		/// <summary>
		/// Fits the grid to its content and resets the print cursor to the first circuit of the
		/// current block; call before the first PrintPage.
		/// </summary>
		public void PrintInit()
		{   
			AutoSizeGrid();
			pblk = CurrBlock;
			pcirc = 0;
			prow = 0;
			pcol = 0;
		}

        /// <summary>
        /// Returns the highest odd column index holding a type 20 or 21 element in any circuit row,
        /// or 0 when there is none.
        /// </summary>
        private int CalcLadSize(int blk, int circ)
        {
            System.Data.DataTable table = ((System.Data.DataView)dataGrid1.DataSource).Table;
            System.Data.DataView dv = new DataView(table);
            // Number > -1 keeps only circuit rows and drops comment and format rows, whose Number
            // is negative.
            dv.RowFilter = "Block = " + blk.ToString() + " AND Circuit = " + circ.ToString() + " AND Number > -1";
            dv.Sort = "Number ASC";

            int circcount = dv.Count;
            int circsize = 0;

            for (int row=0; row<circcount; row++)
            {
                // катушки и функции не рассматриваются
                for (int col=1; col<maxlads; col += 2)
                {
                    // The element type is the two digits after the first character, so "%20 C:X1;"
                    // gives "20".
                    string typ = ((string)dv[row][col]).Substring(1, 2);
                    if (typ == "20" || typ == "21")
                    {
                        // Example: elements at columns 1 and 7 give 7; the coil column is never
                        // scanned because the loop stops before maxlads.
                        if (col > circsize) circsize = col;
                    }
                }
            }

            return circsize;
        }

		/// <summary>
		/// Draws as much of the block as fits on one page, continuing from the print cursor;
		/// returns true when another page is needed and false when all circuits are done.
		/// </summary>
		public bool PrintPage(Graphics g, Rectangle bounds, int pbidx, int dh)
		{
			System.Data.DataTable table = ((System.Data.DataView)dataGrid1.DataSource).Table;
			System.Data.DataView dv = new DataView(table);
			this.dheight = dh;
			this.topoffset = bounds.Top;

			// Each row starts 10 px inside the page's left edge; leftoffset keeps that start for
			// resetting dwidth after every row.
			leftoffset = dwidth = bounds.Left + 10;

			while (pcirc < this.Circuits)
			{
				// Only the first circuit gets the block header with label and comment from the
				// program's block list; the header is skipped, but its height still counted, when
				// it does not fit.
				if (pcirc == 0)
				{
					string label = (string)program.dataview[pbidx]["Label"];
					string comment = (string)program.dataview[pbidx]["Comment"];
					string txt = string.Format("Блок {0}\n\r{1}\n\r{2}\n\r", pblk, label, comment);
                    StringFormat sf = new StringFormat(StringFormat.GenericDefault);
                    Font f = new Font(dataGrid1.Font, FontStyle.Bold);

                    SizeF mes = g.MeasureString(txt, f, 400, sf);
                    int ch = Convert.ToInt32(mes.Height + 10);

					Rectangle rt = new Rectangle( dwidth + 16, dheight, 400, ch);
					Rectangle rs = new Rectangle( dwidth, dheight, 8, ch);

					if (dheight+ch < bounds.Height)
					{
						g.DrawRectangle(Pens.Gray, rt);
						g.DrawString(txt, f, Brushes.Black, rt, sf);
					}
					dheight += ch+ 20;
				}

				// Unlike CalcLadSize this filter also keeps comment rows, which are drawn as text.
				dv.RowFilter = "Block = " + pblk.ToString() + " AND Circuit = " + pcirc.ToString() + " AND Number > -1000";
				dv.Sort = "Number ASC";
                
                int circcount = dv.Count;
				// At least 20 columns are laid out; a wider circuit uses its own size so its
				// elements are scaled down to fit the same width.
				int circson = Math.Max(20, CalcLadSize(pblk, pcirc) + 1);	// up to the last contact of the circuit
				
				while (prow < circcount )
				{
					int nnum  = (int)dv[prow]["Number"];
					// Negative Number marks a comment row: it is drawn as a gray bar plus text, or
					// the page ends here.
					if (nnum < 0 )
					{
                        StringFormat sf = new StringFormat(StringFormat.GenericDefault);
                        Font f = new Font(dataGrid1.Font, FontStyle.Bold);
                        string txt = string.Format("Блок {0} цепь {1}\n\r", pblk, pcirc) + (string)dv[prow]["i0"];

                        SizeF mes = g.MeasureString(txt, f, 400, sf);
                        int ch = Convert.ToInt32(mes.Height + 10);

						Rectangle rt = new Rectangle( dwidth + 16, dheight, 400, ch);
						Rectangle rs = new Rectangle( dwidth, dheight, 8, ch);
						cheight = ch;

						if (dheight+ch < bounds.Height)
						{
							g.FillRectangle(Brushes.Gray, rs);
							g.DrawString(txt, dataGrid1.Font, Brushes.Black, rt);
						}
						else
						{
							return true;
						}
					}
					else
					{
                        // минимальная цепь - вертикальные и функции
						int ch  = ladheight;
						string styp = (string)dv[prow]["i64"];
						// Rows whose coil column holds type 32 are 64 px high and type 33 are 96
						// px, matching SetRowHeight.
						switch(styp.Substring(1,2))
						{
							case "32" : ch = 64;	break;
							case "33" : ch = 96;	break;
						}
						
						// Columns from pcol to circson are drawn, then the coil column; pcol
						// persists so a row cut by the page edge continues there.
						for (;pcol <= circson;pcol++)
						{
							string sval  = "";
							int    ltype = 0;
							try
							{
								// Reaching circson jumps to the coil column; after that pass pcol
								// exceeds circson and the loop ends.
								if (pcol == circson)
								{
									pcol = maxlads;
								}
								LadColumn ct = (LadColumn)dataGrid1.TableStyles["Lad"].GridColumnStyles[pcol];
								ltype = ct.LType();

								sval  = (string)dv[prow][pcol];
								crect = dataGrid1.GetCellBounds(prow,pcol);
								if (pcol < maxlads)
								{
									// Odd columns hold elements and are scaled to share 20 column
									// widths; even columns are 3 px connectors.
									if (pcol%2 == 1)
									{
										crect.X = (pcol-1)/2*ladwidth + 3;
										// Example: with circson 40 an element column is
										// ladwidth*20/40, half of ladwidth.
										crect.Width = ladwidth * 20 / circson;
									}
									else
									{
										crect.X = (pcol)/2*ladwidth;
										crect.Width = 3;
									}
								}
								else
								{
									// The coil column has a fixed width of 188 px.
									crect.Width = 188;
								}
								cwidth = crect.Width;
								cheight = ch;

								if (dheight+ch < bounds.Height)
								{
                                    LadBase.Draw(g, dataGrid1.Font, Brushes.White, Brushes.Black, ltype, sval, dwidth, dheight - 1, cwidth, cheight, "W", 0);
                                }                              
								else 
								{
									return true;
								}
							}
							catch (System.Exception exc )
							{
								// On a drawing error the message is shown and the column still
								// advances by 64 px so the layout continues.
								MessageBox.Show("Error: "+ exc.ToString());
								ltype = 1;
								sval  = "%00   ";
								dwidth = cwidth = 64;
							}

							dwidth += cwidth;
						}
					}

					// Next row starts at the left margin below the tallest height of this row.
					prow++;
					pcol = 0;
					dwidth = leftoffset;
					dheight += cheight;
					if (dheight > bounds.Height ) break;
				}
				// After a circuit, a 20 px gap; when the page is full, true asks for another page
				// and the cursor points to the next circuit.
				pcirc++;
				prow = 0;
				pcol = 0;
				dheight += 20;

				if (dheight > bounds.Height ) 
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Forwards debug text to the dialog of the main window.
		/// </summary>
		public void ShowDbgInfo(string txt)
		{
			this.program.instance.ShowDbgDlg(txt);
		}

        /// <summary>
        /// Asks for a file name, draws the current circuit on a 1800x1600 white canvas, frames the
        /// used area, and saves only that area as PNG.
        /// </summary>
        public void CircuitToBitmap()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            if (dlg.ShowDialog() == DialogResult.Cancel) return;

            // Создаем картинку в полный размер, цепь все равно меньше
            Rectangle bounds = new Rectangle(new Point(0, 0), new Size(1800, 1600) );
            Bitmap bmap = new Bitmap(bounds.Width, bounds.Height);
            int h = 0;
            int w = 0;
            using (Graphics g = Graphics.FromImage(bmap))
            {
                // Фон заливаем в полный размер, цепь все равно меньше
                g.FillRectangle(Brushes.White, bounds);

                // Рисуем цепь и получаем полный габарит цепи
                this.DrawCircuit(g, bounds, CurrBlock, CurrCircuit, ref h, ref w);
                // w and h come back from DrawCircuit as the widest row and the total height, so
                // the frame and clip match the drawn circuit.
                g.DrawRectangle(Pens.Gray, 0, 0, w - 1, h - 1);
            }

            // Сохраняем нормальный размер
            Bitmap bm = bmap.Clone(new Rectangle(0, 0, w, h), System.Drawing.Imaging.PixelFormat.Undefined);
            bm.Save(dlg.FileName, System.Drawing.Imaging.ImageFormat.Png); 


        }
		/// <summary>
		/// Draws one circuit from the top-left of the graphics, returning its total height in
		/// dheight and widest row in dwidthm; returns true when it did not fit in bounds.
		/// </summary>
		public bool DrawCircuit(Graphics g, Rectangle bounds, int pblk, int pcirc, ref int dheight, ref int dwidthm)
		{
			System.Data.DataTable table = ((System.Data.DataView)dataGrid1.DataSource).Table;
			System.Data.DataView dv = new DataView(table);

            // Предел по высоте - остальное за пределами
            dheight = 0;
            dwidthm = 0;

            // в этой выборке есть и первая строка с комментарием
            // и пустые строки между цепями
			dv.RowFilter = "Block = " + pblk.ToString() + " AND Circuit = " + pcirc.ToString() + " AND Number > -1000";
			dv.Sort = "Number ASC";
			
			int circcount = dv.Count;

            // метод CalcLadSize даёт правильное значение из БД
            // а если есть незаполненные колонки, то не обрезает их
            int circson = CalcLadSize(pblk, pcirc) + 3;
			int col = 0;

			for (int row=0;row<circcount;row++)
			{
                // это комментарий, нарисовать, сдвинуть строку
				int nnum  = (int)dv[row]["Number"];
				// Comment row: text on a light gray bar 800 px wide, its height from the measured
				// text plus 4 px.
				if (nnum < 0 )
				{
                    StringFormat sf = new StringFormat(StringFormat.GenericDefault);
                    Font f = new Font(dataGrid1.Font, FontStyle.Bold);
                    string txt = (string)dv[row]["i0"];

                    SizeF mes = g.MeasureString(txt, f, 400, sf);
                    int ch = Convert.ToInt32(mes.Height + 4);

                    Rectangle rt = new Rectangle( dwidth + 16, dheight, 400, ch);
					Rectangle rs = new Rectangle( dwidth, dheight, 800, ch);
					cheight = ch;
                    rt.Offset(0, 2);

					if (dheight + ch < bounds.Height)
					{
						g.FillRectangle(Brushes.LightGray, rs);
						g.DrawString(txt, dataGrid1.Font, Brushes.Black, rt);
					}
					else
					{
						return true;
					}
				}
				else
				{
                    // минимальная цепь - вертикальные и функции
					int ch  = ladheight;

                    // латч, таймер, счетчик - двойная цепь
					string styp = (string)dv[row]["i64"];
					switch(styp.Substring(1,2))
					{
						case "32" : ch = 64;	break;
						case "33" : ch = 96;	break;
					}

					// Same column walk as PrintPage: at circson it jumps to the coil column, which
					// ends the loop.
					for (;col<=circson;col++)
					{
						string sval  = "";
						int    ltype = 0;
						try
						{
							if (col == circson)
							{
								col = maxlads;
							}
							LadColumn ct = (LadColumn)dataGrid1.TableStyles["Lad"].GridColumnStyles[col];
							ltype = ct.LType();

							sval  = (string)dv[row][col];
							crect = dataGrid1.GetCellBounds(row,col);
							if (col < maxlads)
							{
								if (col%2 == 1)
								{
									crect.X = (col-1)/2*ladwidth + 3;
									crect.Width = ladwidth;
								}
								else
								{
									crect.X = (col)/2*ladwidth;
									crect.Width = 3;
								}
							}
							else
							{
								crect.Width = 188;
							}
							cwidth = crect.Width;
							cheight = ch;

                            if (dheight + cheight < bounds.Height)
                            {
                                LadBase.Draw(g, dataGrid1.Font, Brushes.White, Brushes.Black, ltype, sval, dwidth, dheight - 1, cwidth, cheight, "W", 0);
                            }
                            else
                            {
                                return true;
                            }
						}
						catch (System.Exception exc )
						{
							MessageBox.Show("Error: "+ exc.ToString());
							ltype = 1;
							sval  = "%00   ";
							dwidth = cwidth = 64;
						}

						dwidth += cwidth;
					}
				}

				col = 0;
                // The widest row seen so far becomes the image width used by CircuitToBitmap.
                dwidthm = Math.Max(dwidthm, dwidth);
                dwidth = 0;
				dheight += cheight;

				if (dheight > bounds.Height ) 
				{
					break;
				}
			}

            // Adds 2 px so the frame drawn by CircuitToBitmap stays inside the image.
            dheight += 2;

            if (dheight > bounds.Height)
            {
                return true;
            }

			return false;
		}

		#endregion

		/// <summary>
		/// Stops the deferred CellChange timer before leaving the program's editor list, then stops
		/// watching and closes the form.
		/// </summary>
		public void Close()
		{
			timer2.Enabled = false;
			timer2.Stop();

			if (program != null)
			{
				program.CloseEditor(this);
				this.DebugStop();
			}
			((Form)this).Close();
		}

		/// <summary>
		/// Returns the value of the first key:value pair after index 4, e.g. "%20 C:X1;;" gives
		/// "X1"; "" when there is no colon and " " for strings of 6 characters or fewer.
		/// </summary>
		private string ExtractLadName(string lad)
		{
			int lbr2 = lad.IndexOf(":",  4);
			if (lbr2 < 0) return "";

			if (lad.Length > 6) return lad.Substring(lbr2+1,lad.IndexOf(";", lbr2) - lbr2-1);
			else return " ";
		}

		#region DataTable

		/// <summary>
		/// Builds the ladder table: string columns i0 to i{maxlads}, each defaulting to an empty
		/// element, then Comment, the int keys Block, Circuit and Number, and Data.
		/// </summary>
		private void CreateTable()
		{
			datatable = new System.Data.DataTable("Lad");

			for(int i=0; i < maxlads+1; i++ )
			{
				System.Data.DataColumn col = new DataColumn("i"+i.ToString(), typeof(string));
				col.DefaultValue = "%00      ";
				datatable.Columns.Add(col);
			}

			System.Data.DataColumn com = new DataColumn("Comment", typeof(string));
			datatable.Columns.Add(com);
			
			System.Data.DataColumn bckind = new System.Data.DataColumn("Block", typeof(int));
			bckind.DefaultValue = 0;
			datatable.Columns.Add(bckind);

			System.Data.DataColumn cckind = new System.Data.DataColumn("Circuit", typeof(int));
			cckind.DefaultValue = 0;
			datatable.Columns.Add(cckind);

			System.Data.DataColumn lckind = new System.Data.DataColumn("Number", typeof(int));
			lckind.DefaultValue = 0;
			datatable.Columns.Add(lckind);
			
			// The composite key allows one row per Number inside each circuit and lets the grid
			// view's Find locate a circuit's first row by (block, circuit, 0).
			datatable.PrimaryKey = new System.Data.DataColumn[]{bckind, cckind, lckind};

			System.Data.DataColumn blob = new System.Data.DataColumn("Data", typeof(string));
			datatable.Columns.Add(blob);
			
			dataset.Tables.Add(datatable);
		}
		#endregion
		/// <summary>
		/// Widens or narrows the visible columns so they cover the last used element in the
		/// circuit's first row and the column right after the selection.
		/// </summary>
		private void AutoSetVisibleLads()
		{
			if (!AutoresizeLad) return;

			int j=0;
			int curcol = selcell.ColumnNumber;
			
			for (int i=0; i < maxlads-1; i++)
			{
				// Types 05 and 00 are not counted as content when looking for the last used
				// column.
				string t = ((string)curcircview[0][i]).Substring(1,2);
				if (t != "05" && t != "00") j=i;
			}
			if (curcol < 63)
			{
				j = Math.Max(j, curcol+1);
			}
			j = Math.Min(j, 63);
			// Example: j = 9 gives index 5, which comboBox3 maps to (5+1)*2+1 = 13 columns,
			// covering columns 0 to 12.
			comboBox3.SelectedIndex = Math.Min(Math.Max((j+1)/2,1), comboBox3.Items.Count-1);

			SetColumnWidth(-1, 0);
		}

		/// <summary>
		/// Shows or hides grid columns so the first lads columns are visible, and saves each width
		/// into the block's format row (Number -1000) so it can be restored later.
		/// </summary>
		private void VisibleLads(int lads)
		{
			if (lads == this.ladcount) return;
			System.Data.DataView dv = new DataView(this.dataset.Tables[docname]);
			dv.Sort  = "Block,Circuit";
			dv.RowFilter = "Block = "+CurrBlock.ToString() + " AND Number = -1000";
			System.Windows.Forms.DataGridTableStyle dts = dataGrid1.TableStyles["Lad"];
			System.Windows.Forms.GridColumnStylesCollection cs = dts.GridColumnStyles;
			// Creates the format row when the block has none, so dv[0] below exists.
			if (dv.Count == 0)
			{
				CreateFormatString(this.dataset.Tables[docname]);
			}

			int i = 0;
			if (lads < ladcount)
			{ 
				// Shrinking hides columns from lads up to the old count by giving them zero width
				// and an empty header.
				for (i =lads; i<=ladcount; i++)
				{
					cs["i"+i.ToString()].Width = 0;
					cs["i"+i.ToString()].HeaderText = "";
					dv[0]["i"+i.ToString()] = "0";
				}
			}
			else
			{
				for (i=ladcount;i<lads;i++)
				{
					if (i%2 != 0)
					{
						// Odd element columns are numbered from 1: column 5 gets header "3".
						cs["i"+i.ToString()].HeaderText = (i/2+1).ToString();
					}
					if (i%2 == 0)
					{
						// Even connector columns are half as wide as element columns.
						cs["i"+i.ToString()].Width = ladwidth/2;
						dv[0]["i"+i.ToString()] = Convert.ToString(ladwidth/2);
					}
					else
					{
						cs["i"+i.ToString()].Width = ladwidth;
						dv[0]["i"+i.ToString()] = Convert.ToString(ladwidth);
					}
				}
			}
			dv = null;
			this.ladcount = lads;
		}


		void comboBox3_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.VisibleLads((this.comboBox3.SelectedIndex+1)*2+1);
		}

		
		/// <summary>
		/// Draws a dashed XOR frame between two grid points in screen coordinates; drawing the same
		/// frame again erases it, which is how MouseMove and MouseUp remove the old one.
		/// </summary>
		private void DrawReversibleRectangle(Point p1, Point p2)
		{
			Rectangle rc;
			rc = new Rectangle();

			//screen
			p1 = dataGrid1.PointToScreen(p1);
			if (!this.dataGrid1.Bounds.Contains(p2) ) return;
			p2 = dataGrid1.PointToScreen(p2);
	
			if (p1.X < p2.X)
			{
				rc.X = p1.X;
				rc.Width = p2.X - p1.X;
			}
			else
			{
				rc.X = p2.X;
				rc.Width = p1.X - p2.X;
			}
			if (p1.Y < p2.Y)
			{
				rc.Y = p1.Y;
				rc.Height = p2.Y - p1.Y;
			}
			else
			{
				rc.Y = p2.Y;
				rc.Height = p1.Y - p2.Y;
			}

			ControlPaint.DrawReversibleFrame(rc, Color.WhiteSmoke, FrameStyle.Dashed);
		}

		/// <summary>
		/// Draws the connection preview as three XOR lines: a 20 px vertical stub from the start, a
		/// horizontal run to the target x, and a vertical drop to the target; calling it again with
		/// the same points erases it.
		/// </summary>
		private void DrawReversiblePath(Point p1, Point p2)
		{
			Color clr = Color.Gray;

			//screen
			p1 = dataGrid1.PointToScreen(p1);
			Rectangle rc = dataGrid1.Bounds;
			rc.Offset(-dataGrid1.Left, -dataGrid1.Top);
			if (!rc.Contains(p2) ) return;

			p2 = dataGrid1.PointToScreen(p2);
			Point pM1 = new Point(0,0);
			Point pM2 = new Point(0,0);
			pM2.X = p2.X;
			pM2.Y = p2.Y;
			pM1.X = p1.X;
			// A target below, or less than 2 px above, the start sends the stub downward and
			// records direction 1; otherwise upward with direction 0.
			if (p2.Y > p1.Y-2)
			{
				pM1.Y = p1.Y+20;
				p2.Y = pM1.Y;
				ldrawdir = 1;
			}
			else
			{
				pM1.Y = p1.Y-20;
				p2.Y = pM1.Y;
				ldrawdir = 0;
			}

			ControlPaint.DrawReversibleLine(p1, pM1, clr);
			ControlPaint.DrawReversibleLine(pM1, p2, clr);
			ControlPaint.DrawReversibleLine(p2, pM2, clr);

			int x = p2.X-p1.X;
			int xx = x/2;
			
			// When the horizontal run is longer than 10 px, a small element symbol is drawn at its
			// middle; with a non-left button an extra diagonal stroke is added.
			if (Math.Abs(x) > 10)
			{
				Point pM3 = new Point(0,0);
				Point pM4 = new Point(0,0);
				pM3.X = p1.X+xx-2;
				pM4.X = p1.X+xx+4;
				pM3.Y = pM1.Y;
				pM4.Y = pM1.Y;
				ControlPaint.DrawReversibleLine(pM3, pM4, clr);
				pM4.X = pM3.X;
				pM3.Y = pM1.Y-5;
				pM4.Y = pM1.Y+6;
				ControlPaint.DrawReversibleLine(pM3, pM4, clr);
				pM3.X += 5;
				pM4.X += 5;
				ControlPaint.DrawReversibleLine(pM3, pM4, clr);
				if (ldrawbtn == 1)
				{
					pM4.X-=4;
					pM3.X-=1;
					ControlPaint.DrawReversibleLine(pM3, pM4, clr);
				}
			}

		}

		/// <summary>
		/// Places the arrow handle at the center of the given cell and records the cell as
		/// startcell; it stays hidden for comment rows, out-of-range rows, selection mode 0, or
		/// cells the grid cannot measure.
		/// </summary>
		private void SetDrawLabel(int row, int col, int seltype)
		{
			ldraw.Visible = false;
			if (this.GetRowNumber(row) < 0 ) 
				return;
			if (seltype == 0) return;

			int num = 22+2;
			Rectangle rec = Rectangle.Empty;
			try
			{
				System.Windows.Forms.DataGridCell c = new DataGridCell(row,col);
				startcell = c;
				rec = dataGrid1.GetCellBounds(row,col);
			}
			catch 
			{
				return;
			}
			this.seltype = seltype;
			ldraw.Width = 21;
			ldraw.Height = 20;
			// Handle is 21x20 and sits 14 px below the cell's top, centered horizontally.
			ldraw.Top = rec.Top+num-10;
			ldraw.Left = rec.Left + rec.Width/2-10;
			ldraw.BringToFront();
			ldraw.Visible = true;
		}


		/// <summary>
		/// Puts a right-pointing handle on the cell at srow and scol; used once at the end of the
		/// constructor.
		/// </summary>
		private void ShowLabel()
		{
			int row = this.srow;
			int col = this.scol;
			int drawseltype = 2;

			ldraw.Visible = false;
			int num = 22+2;
			Rectangle rec = Rectangle.Empty;
			try
			{
				rec = dataGrid1.GetCellBounds(row, col);
			}
			catch 
			{
				return;
			}
			seltype = drawseltype;
			if (drawseltype == 0) return;

			ldraw.Width = 21;
			ldraw.Height = 20;
			ldraw.Top = rec.Top+num-10;
			ldraw.Left = rec.Left + rec.Width/2-10;
			ldraw.BringToFront();
			ldraw.Visible = true;
		}
		
		/// <summary>
		/// Only flags the change; the flag is ignored during handle drags, rubber-band drags and
		/// while a button is held, and CellChange does the work from timer2.
		/// </summary>
		private void dataGrid1_CurrentCellChanged(object sender, System.EventArgs e)
		{
			if (ldrawstart) return;
			if (bHaveMouse) return;
			if (mdown) return;
			cellchanged = true;
		}
		
		/// <summary>
		/// The timer is stopped first so CellChange runs once per start; exceptions from it are
		/// ignored.
		/// </summary>
		private void timer2_Tick(object sender, EventArgs e)
		{
			timer2.Stop();

			try 
			{ 
				this.CellChange();
			}
			catch 
			{
			}
		}

	
		/// <summary>
		/// Normalizes srow/erow/scol/ecol, switches to the circuit of the clicked row if needed,
		/// snaps a single-cell click to the nearest element, and hands the resulting rectangle to
		/// DynaLad as a selection.
		/// </summary>
		void CellChange()
		{
			DataView dv = (DataView)dataGrid1.DataSource;
			int temp = 0;

			// Rows are clamped to the view and swapped so that srow <= erow and scol <= ecol.
			scol = Math.Max(scol,0);
			srow = Math.Min(srow,dv.Count-1);
			erow = Math.Min(erow,dv.Count-1);

			if (srow > erow)
			{
				temp = erow;
				erow = srow;
				srow = temp;
			}
			if (scol > ecol)
			{
				temp = ecol;
				ecol = scol;
				scol = temp;
			}

			startcell = new DataGridCell(this.srow, this.scol);
			stopcell =  new DataGridCell(this.erow, this.ecol);

			int crow = startcell.RowNumber;
			int col = startcell.ColumnNumber;
			if (crow < 0 || col < 0 ) return;

			int ccircuit = (int)dv[crow]["Circuit"];
			int cblock = (int)dv[crow]["Block"];
			int nnum = (int)dv[crow]["Number"];

			// Clicking in another circuit makes it current and rebinds DynaLad to it.
			if (CurrCircuit != ccircuit)
			{
				SelectCircuit(ccircuit);
			}
			if (dynalad.CurrentCircuit != ccircuit)
			{
				dynalad.SetCircuit(CurrBlock, CurrCircuit, dv.Table);
			}

			// Finds the circuit's first row (Number 0) and scans forward to the first row of the
			// next circuit; erow is then limited to that index.
			int fr = dv.Find(new object [] {cblock,ccircuit,0});
			int lr = fr;
			int i;

			for (i=lr; i < dv.Count ; i++)
			{
				int nc = (int)dv[i]["Circuit"];
				if (nc != ccircuit)
				{
					break;
				}
			}
			
			lr = i;
			erow = Math.Min(lr,erow);

			int row = Math.Min(crow,dv.Count-1);
			int labelrow = nnum;

			// A comment row cannot hold an element selection: both handles are hidden and the
			// selection collapses to one cell.
			if (nnum < 0) // Выбран комментарий
			{
				this.scol = this.ecol = col;
				this.srow = this.erow = Math.Min(labelrow, curcircview.Count-1);

				multisel = 0;
				ldraw.Visible = false;
				lconn.Visible = false;

				if (this.srow != nnum)
					dataGrid1.CurrentCell = new DataGridCell(crow + (this.srow - nnum), col);
				return;
			}
			
			string typ  = "";
			int ccol = col;
			// For a single-cell click, walk up while the cell is empty ("%00") until the circuit's
			// first row, so clicking below an element selects the element above.
			if (ecol == scol && erow == srow)
			{
				while (row > 0)
				{
					labelrow  = (int)dv[row]["Number"];
					if (labelrow == 0)
					{
						break;
					}
					typ  = (string)dv[row]["i"+col.ToString()];
					if (!typ.StartsWith("%00")) 
					{
						break;
					}
					row--;
				}

				// Then walk left over a run of "%05" cells; on an even column the odd cell to its
				// left must be "%05" too, so the selection lands on the run's start.
				while (ccol > 0)
				{
					typ  = (string)dv[row]["i"+ccol.ToString()];
					if (!typ.StartsWith("%05")) 
					{
						break;
					}
					if (ccol > 0 && ccol %2 == 0)
					{
						typ  = (string)dv[row]["i"+(ccol-1).ToString()];
						if (!typ.StartsWith("%05")) 
						{
							break;
						}
					}
					ccol--;
				}

				crow = row;
				col = ccol;
				this.scol = this.ecol = col;
				this.srow = this.erow = crow;
				
				// Even connector columns always get a handle, at least left-pointing; element
				// columns drop to mode 0 and show the handle only when the cell is "%05".
				if (col %2 == 0 && col < maxlads)
				{
					if (this.seltype == 0) seltype = 1;
					SetDrawLabel(crow,col,this.seltype);
				}
				else
				{
					seltype = 0;
					if (typ.StartsWith("%05"))
					{
						SetDrawLabel(crow,col,this.seltype);
					}
					else
					{
						ldraw.Visible = false;
					}
				}
			}

			// The rectangle is widened to even connector columns: scol 3 and ecol 5 give c0 2 and
			// c1 6.
			int c0 = scol;
			if (scol %2 == 1) c0--;
			int c1 = ecol;
			if (ecol %2 == 1) c1++;
			
			// DynaLad takes circuit-relative row Numbers, not grid row indices.
			dynalad.SetSelection((int)dv[this.srow]["Number"],c0,(int)dv[this.erow]["Number"],c1,seltype);
			multisel = dynalad.GetSelCount();
			// When elements are selected they are marked with "*" and the handle is hidden.
			if (multisel > 0)
			{
				dynalad.DrawSelection("*");
				ldraw.Visible = false;
			}
			else
			{
				ldraw.Visible = true;
			}

			cellchanged = false;
			dataGrid1.Refresh();

		}

		/// <summary>
		/// Sets a comment row's height from its text measured 410 px wide plus 8 px, and a circuit
		/// row's height from the element type in column i64.
		/// </summary>
		private void SetRowHeight(int row, int num)
		{

			DataView dv = (DataView)dataGrid1.DataSource;
			if (num < 0)
			{
				System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(dataGrid1.Handle);
				System.Drawing.StringFormat sf = new StringFormat(StringFormat.GenericDefault);
				SizeF mes = g.MeasureString(dataGrid1[row, 0].ToString(), dataGrid1.Font, 410, sf);
				rowHeights = new DataGridRowHeightSetter(dataGrid1);
				int n  = Convert.ToInt32(mes.Height);
				n += 8;
				rowHeights[row] = n;
			}
			else 
			{
				int cnt  = ladheight;
				string typ  = (string)dv[row]["i64"];
				switch(typ.Substring(1,2))
				{
					case "32" : cnt = 64;	break;
					case "33" : cnt = 96;	break;
				}
				rowHeights = new DataGridRowHeightSetter(dataGrid1);
				rowHeights[row] = cnt;
			}
		}

        /// <summary>
        /// Moves the handle back to the grid's current cell with a right-pointing arrow; nothing is
        /// done while no handle mode is active.
        /// </summary>
        public void RedrawLabel()
        {
            // Не меняем режим редактирования
            if (seltype < 1) return;

            DataGridCell current = dataGrid1.CurrentCell;
            DataView dv = (DataView)dataGrid1.DataSource;
            int row = current.RowNumber;
            int col = current.ColumnNumber;

            if (col < 0) col = 0;
            current = new DataGridCell(row, col);
            this.dataGrid1.CurrentCell = current;

            startcell = stopcell = current;
            int nnum = (int)dv[row]["Number"];
            // A comment row is never a valid handle position, so the row below it, the circuit's
            // first row, is used.
            if (nnum < 0) // Определить строку с циркой
            {
                seltype = 1;
                row = row + 1;
            }

            SetDrawLabel(row, col, 2);
        }

        /// <summary>
        /// Resets the selection to column 0 of the current circuit's first row with a left handle
        /// and applies it at once through CellChange, without waiting for timer2.
        /// </summary>
        public void ShiftLabel()
        {
            DataView dv = (DataView)dataGrid1.DataSource;
            int fr = dv.Find(new object[] { CurrBlock, CurrCircuit, 0 });
            erow = srow = fr;
            ecol = scol = 0;

            multisel = 0;
            seltype = 1;
            CellChange();
        }
		#region MouseEvents

		/// <summary>
		/// Starts either a column resize, a circuit selection from the row header, or an element
		/// selection whose handle side depends on which half of the cell was pressed.
		/// </summary>
		private void dataGrid1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			mdown = true;
			connStart = false;
			lconn.Visible = false;

			System.Windows.Forms.DataGrid.HitTestInfo hit = dataGrid1.HitTest(e.X,e.Y);

			if (hit.Type == System.Windows.Forms.DataGrid.HitTestType.ColumnResize )
			{
				// Если отработаем изменения ширины столбца до перерисовки пэла
				// будет большой глюк изменения размера пэла...
				if (dynalad  != null) dynalad.DrawSelection(" ");

				int row = dataGrid1.HitTest(e.X,e.Y).Row;
				int col = dataGrid1.HitTest(e.X,e.Y).Column;
				// precise hitron
				Rectangle crect = dataGrid1.GetCellBounds(0, col);

				// A press within 4 px right of a column's left edge is treated as resizing the
				// previous column: left edge at x=100 and press at x=102 picks col-1.
				if (e.X > crect.Left)
				{
					if (Math.Abs(e.X-crect.Left) < 4) col--;
				}

				if (col < 0)
				{
					resizedcol = -1;
				}
				else
				{
					resizedcol = col;
				}
				this.PanelMessage("M-dn Resize col:"+col);
				return;
			}
			if (hit.Type == System.Windows.Forms.DataGrid.HitTestType.Cell || hit.Type == System.Windows.Forms.DataGrid.HitTestType.RowHeader)
			{
				if (dynalad  != null) dynalad.DrawSelection(" ");

				int row = dataGrid1.HitTest(e.X,e.Y).Row;
				int col = dataGrid1.HitTest(e.X,e.Y).Column;
				this.scol = col;
				this.srow = row;

				startcell = new DataGridCell(row,col);
				clickedrow = startcell.RowNumber = row;
				startcell.ColumnNumber = col;

				DataView dv = (DataView)dataGrid1.DataSource;
				int circuit = (int)dv[row]["Circuit"];
				int block = (int)dv[row]["Block"];
				int number = (int)dv[row]["Number"];

				if (hit.Type == System.Windows.Forms.DataGrid.HitTestType.RowHeader)
				{
					// Row header selects the whole circuit (mode 3); Paste follows
					// program.canpaste, which circuit-level copy and cut set.
					seltype = 3;
					if (program.canpaste) EnablePaste();
					else DisablePaste();
					// The row's own Number picks between comment and circuit height rules.
					this.SetRowHeight(row, number);
				}
				else
				{
					// Comment rows cancel any drag state and get no handle.
					if (number < 0) 
					{
						ldraw.Visible = false;
						bHaveMouse = false;
						ldrawstart = false;
						return;
					}

					ptOriginal.X = e.X;	
					ptOriginal.Y = e.Y;	

					// 16x16 dead zone around the press; MouseMove starts a rubber band only after
					// leaving it.
					rOriginal = new Rectangle( e.X - 8, e.Y - 8, 16, 16 );

					ptLast.X = -1;	
					ptLast.Y = -1;	

					LadColumn ct = (LadColumn)dataGrid1.TableStyles["Lad"].GridColumnStyles[col];
					
					string typ  = (string)dataGrid1[startcell];
					// Only non-empty cells in columns of type 0 or 1 get a handle: left half gives
					// mode 1, right half mode 2.
					if ((ct.LType() == 1 || ct.LType() == 0) && !typ.StartsWith("%00"))
					{
						
						Rectangle rec = dataGrid1.GetCellBounds(row,col);
						if (e.X < rec.Left + rec.Width/2)
						{
							seltype = 1;
						}
						else
						{
							seltype = 2;
						}
						SetDrawLabel(row, col, seltype);
					}
					else
					{
						seltype = 0;
					}
					if (ladcopied) EnablePaste();
					else DisablePaste();

				}
				
				AutoSetVisibleLads();
			}
		}





		/// <summary>
		/// Updates the rubber band, the cell tooltip, or, during a connection drag, the preview
		/// path and the green end marker.
		/// </summary>
		private void dataGrid1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			DataView dv = (DataView)dataGrid1.DataSource;
			System.Windows.Forms.DataGrid.HitTestInfo hi = dataGrid1.HitTest(e.X, e.Y);
			int row = dataGrid1.HitTest(e.X,e.Y).Row;
			int col = dataGrid1.HitTest(e.X,e.Y).Column;
			Point ptMove = new Point(e.X, e.Y);

			if (rOriginal != Rectangle.Empty && !rOriginal.Contains( ptMove) )
			{
				if (!ldrawstart)
				{
					// Dragging has started, interesting stuff happens here.
					bHaveMouse = true;
				}
			}
			if (bHaveMouse)
			{
				// Undraw the previous rectangle, if there is one.
				if (ptLast.X != -1)
				{
					DrawReversibleRectangle( ptOriginal, ptLast );
				}
				// Draw the new rectangle by calling DrawReversibleRectangle again.
				ptLast = ptMove;

				DrawReversibleRectangle( ptOriginal, ptMove );
			}
			if (hi.Type != System.Windows.Forms.DataGrid.HitTestType.Cell )
				return;

			string cbuf;
			// Outside a connection drag only the tooltip is handled, rebuilt when the hovered cell
			// changes and using the project's comment mode.
			if (!ldrawstart)
			{
				if (row >= dv.Count) return;
				if (row != rowo || col != colo)
				{
					rowo = row;
                    colo = col;

					if (toolTip1 != null && toolTip1.Active)
					{
						toolTip1.Active = false;
					}

					cbuf = dataGrid1[row,col].ToString();
					string cmm = this.program.project.prjprop.РежимКомментариев;
					string tip = parameters.GetLadToolTip(cbuf, cmm);

					if (tip.Length > 0)
					{
						toolTip1.SetToolTip(dataGrid1, tip);
						toolTip1.Active = true;
					}
				}
				return;
			}

			// линия соединения перерисовывается
			int cir = (int)dv[row]["Circuit"];
			int cblk = (int)dv[row]["Block"];
			int num = (int)dv[row]["Number"];
			Point ptM = ptMove;

			if (ptConn0.X != -1 ) DrawReversiblePath(ptConn0, ptConn1);

			// Over another circuit or a comment row the path end stays where it was, so the line
			// cannot leave the circuit being edited.
			if (cir != CurrCircuit || num < 0)
			{
				ptM = ptConn1;
			}
			ptConn1 = ptM;
			DrawReversiblePath(ptConn0, ptConn1);

			// конец линии зависает на том элементе, от которого тянем,
			// а не там, где сейчас мышь - 
			// сделано из за того, что mg.up возвращает старое значение
			if (cir != CurrCircuit || num < 0)
			{
				return;
			}
			// перерисовка соединения и подсветка соединения блоков
			if (movcell.RowNumber == row && movcell.ColumnNumber == col) return;

			movcell.RowNumber = row;
			movcell.ColumnNumber = col;

			if (col < 0  || row < 0  || row >= dv.Count) return;

            LadColumn ct;
            try
            {
                ct = (LadColumn)dataGrid1.TableStyles["Lad"].GridColumnStyles[col];
            }
            catch
            {
                ct = null;
            }

			string typ  = (string)dataGrid1[startcell];

			// The end marker shows only when DynaLad reports available connection points between
			// the start and hovered positions, given in circuit row Numbers; same-column targets
			// are never offered.
			if ((ct.LType() == 1 || ct.LType() == 0) && !typ.StartsWith("%00"))
			{
				int r = 0;
				if (startcell.ColumnNumber != col)
				{
					r = dynalad.AvailablePoints((int)dv[startcell.RowNumber]["Number"], startcell.ColumnNumber, (int)dv[movcell.RowNumber]["Number"], movcell.ColumnNumber);
				}

				if (r > 0)
				{
					int ofs = 22+2;
					Rectangle rec = dataGrid1.GetCellBounds(row,col);
					lconn.Top = rec.Top+ofs-10;
					lconn.Left = rec.Left + rec.Width/2-10;
					lconn.BringToFront();
					lconn.Visible = true;
				}
				else
				{
					lconn.Visible = false;
				}
			}
			else
			{
				lconn.Visible = false;
			}
		}

		/// <summary>
		/// Ends any drag, applies a pending column resize, opens the parameter editor when a
		/// non-empty cell was pressed and released in place, and then applies the selection.
		/// </summary>
		private void dataGrid1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			mdown = false;
			bHaveMouse = false;
			rOriginal = Rectangle.Empty;

			Point ptMove;
			// Erases the last rubber-band frame with a second XOR draw.
			if (ptLast.X != -1)
			{
				ptMove = new Point(e.X, e.Y);
				DrawReversibleRectangle( ptOriginal, ptLast );
			}

			ptLast.X = -1;	
			ptLast.Y = -1;	
			ptOriginal.X = -1;
			ptOriginal.Y = -1;

			ptConn0.X = -1;	
			ptConn0.Y = -1;	
			ptConn1.X = -1;	
			ptConn1.Y = -1;	

			System.Windows.Forms.DataGrid.HitTestInfo hit = dataGrid1.HitTest(e.X, e.Y);
			int row = dataGrid1.HitTest(e.X,e.Y).Row;
			int col = dataGrid1.HitTest(e.X,e.Y).Column;

			// New width is the distance from the column's left edge to the release point; the rest
			// of the release handling is skipped.
			if (resizedcol > -1)
			{
				Rectangle cr = dataGrid1.GetCellBounds(0,resizedcol);
				int newwidth = e.X-cr.Left;
				this.PanelMessage("M-up resize col:"+resizedcol.ToString()+" new w:"+newwidth.ToString());
				SetColumnWidth(resizedcol, newwidth);
				resizedcol = -1;
				return;
			}
			if (hit.Type != System.Windows.Forms.DataGrid.HitTestType.Cell 
							&& hit.Type != System.Windows.Forms.DataGrid.HitTestType.RowHeader) return;

			DataView dv = (DataView)dataGrid1.DataSource;
			if (col < 0) col = 0;
			stopcell = new DataGridCell( row, col);
			int ccircuit = (int)dv[row]["Circuit"];
			int cblock = (int)dv[row]["Block"];
			int nnum = (int)dv[row]["Number"];
			
			try
			{
				string ntyp = (string)dv[row]["i"+col.ToString()];
				this.ecol = col;
				this.erow = row;

				// Same cell pressed and released on a non-empty element opens its parameter editor
				// at the mouse point with the pressed button; any other release closes the editor.
				if (startcell.ColumnNumber == col && startcell.RowNumber == row && !ntyp.StartsWith("%00"))
				{
					parameters.EditLadParameters(new Point(e.X, e.Y), e.Button);
				}
				else
				{
					parameters.StopEditing();
				}
			}
			catch (System.Exception exc )
			{
				System.Windows.Forms.MessageBox.Show(exc.ToString(), "Debug");
			}
			ldrawstart = false;
			// Runs CellChange directly instead of through timer2.
			this.CellChange();

		}

		/// <summary>
		/// Enables Undo, marks the project and editor changed, and flags the current circuit in
		/// chcircs; an index error there is ignored.
		/// </summary>
		public void DocumentChanged()
		{
			tbUndo.Enabled = true;
			this.toolBar1.Refresh();

			this.project.Modified();
			this.EditorChanged();
			try
			{
				chcircs[CurrCircuit] = 1;
			}
			catch
			{
			}
		}

        public void RefreshNames()
        {
            dynalad.RefreshNames();
        }
		#endregion

		#region KeyEvents

		/// <summary>
		/// F12 toggles dbg, F11 dumps DynaLad's result for the circuit, Delete deletes the
		/// selection, and F10 lists every row as block.circuit.number with its first column.
		/// </summary>
		private void dataGrid1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			clickedrow = -1;
			if (e.KeyData == System.Windows.Forms.Keys.F12)
			{
				dbg = !dbg;
				MessageBox.Show("Debug is "+dbg.ToString());
			}
			if (e.KeyData == System.Windows.Forms.Keys.F11)
			{
				// отладка результирующей цепи
				dynalad.Dresult("Circuit "+CurrCircuit.ToString());
			}
			if (e.KeyData == System.Windows.Forms.Keys.Delete)
			{
				this.Delete();
			}
			if (e.KeyData == System.Windows.Forms.Keys.Insert)
			{
				return;
			}
			if (e.KeyData == System.Windows.Forms.Keys.F10)
			{
				System.Data.DataTable table = ((System.Data.DataView)dataGrid1.DataSource).Table;
				System.Data.DataView dv = new DataView(table);
				dv.Sort = "Block,Circuit,Number";

				string mess="";
				for (int i=0; i < dv.Count; i++)
				{
					mess += System.String.Format(" {0}.{1}.{2} {3}\n\r", (int)dv[i]["Block"], (int)dv[i]["Circuit"],
						(int)dv[i]["Number"], (string)dv[i]["i0"] );
				}
				MessageBox.Show(mess, System.String.Format("Block {0} circuit {1}", CurrBlock, CurrCircuit));
			}
		}

		private int GetCurrentNumber()
		{
			return (this.GetRowNumber(this.dataGrid1.CurrentCell.RowNumber));
		}

		/// <summary>
		/// Returns the row's Number, or -1 outside the view; callers treat any negative value as
		/// "not a circuit row", which also covers comment rows.
		/// </summary>
		private int GetRowNumber(int row)
		{
			System.Data.DataView dv = (DataView)dataGrid1.DataSource;
			if (row > -1 && row < dv.Count)
				return ((int)dv[row]["Number"]);
			else
				return (-1);
		}

		#endregion

		#region AddLad
		/// <summary>
		/// Replaces the DynaLad selection with the given element string, or with "Paste" from
		/// Paste, then resizes, marks the document changed and schedules CellChange.
		/// </summary>
		private void AddLad(string ldr)
		{
			if (this.Circuits == 0) return;

			if (this.GetCurrentNumber() < 0 )
			{
				MessageBox.Show("Укажите позицию вставки", "Редактирование LAD");
				return;
			}
			
			this.PrepUndo();
			// BeginInit/EndInit keep the grid from redrawing while DynaLad rewrites cells.
			this.dataGrid1.BeginInit();

			this.dynalad.ReplaceSelected(ldr);

			dataGrid1.Refresh();
			this.AutoSetVisibleLads();
			this.AutoSizeGrid();
			this.dataGrid1.EndInit();
			this.DocumentChanged();
			this.GetVisibleRows();
			timer2.Start();
		}

		/// <summary>
		/// Replaces the element in column i64 of the circuit's first row with the given type,
		/// keeping the old C parameter; for type 33 the user picks a function number first.
		/// </summary>
		private void AddFun(string ladline)
		{
			ScrollToView();
			this.PrepUndo();

			int nfun = -1;

			System.Data.DataTable table = ((System.Data.DataView)dataGrid1.DataSource).Table;
			System.Data.DataView dv = new DataView(table);
			dv.RowFilter = "Block = " + this.CurrBlock + " AND Circuit = " + CurrCircuit + " AND Number > -1";
			dv.Sort = "Number ASC";

			if (dv.Count == 0 ) return;
			string lin = (string)dv[0]["i64"];

			// Replacing anything other than a "%05" cell needs confirmation.
			if (!lin.StartsWith("%05")) // Попробовать заменить катушку на другую функцию
			{
				DialogResult dr = MessageBox.Show("Подтвердите или откажитесь от изменения", "Замена катушки",System.Windows.Forms.MessageBoxButtons.OKCancel);
				if ( dr != DialogResult.OK ) return;
			}

			this.PrepUndo();

			// для функции F33 надо выбрать номер функции
			if (ladline.IndexOf("33") > 0) 
			{
				FuncChoose fc = new FuncChoose(this.instance);
				fc.ShowDialog(this.project.DockPanel);
				nfun = fc.nfun;
				if (nfun < 0) return;
				ladline = ladline + "N:" + nfun.ToString() + ";";
			}

			// Example: old "%31 C:T5;;" with new "%32 C:;;" becomes "%32 C:T5;;"; with function 3
			// chosen, "%33 C:;;" becomes "%33 C:T5;N:3;;".
			ReadParametersFromString(lin);

			if (nfun > -1)
			{
				dv[0]["i64"] = ladline.Substring(0,6) + param[0] + ";N:"+nfun.ToString()+";;";
			}
			else
			{
				dv[0]["i64"] = ladline.Substring(0,6) + param[0] + ";;";
			}

			dynalad.RefreshNames();
            dv = (DataView)dataGrid1.DataSource;

            int fr = dv.Find(new object[] { this.CurrBlock, CurrCircuit, 0 });
            // The row height is recomputed because types 32 and 33 make the row taller.
            this.SetRowHeight(fr, 0);

			dataGrid1.Refresh();
			this.DocumentChanged();
		}

		/// <summary>
		/// Splits an element string from index 3 into key:value; pairs: "%20 C:X1;N:2;" gives
		/// param[0] "X1" and param[1] "2"; pairs with an empty value such as "C:;" do not match and
		/// leave the slot empty.
		/// </summary>
		public void ReadParametersFromString(string source)
		{
			param = new string[]{"","","","","",""};

			Regex rx = new Regex(@"(?<type>\w+):(?<data>[^;]+);");

			MatchCollection ms = rx.Matches(source.Substring(3));
			for (int i=0; i < ms.Count; i++)
			{
				switch(ms[i].Groups["type"].Value)
				{
					case "C":
						param[0] = ms[i].Groups["data"].Value;
						break;
					case "N":
						param[1] = ms[i].Groups["data"].Value;
						break;
					case "S":
						param[2] = ms[i].Groups["data"].Value;
						break;
					case "D":
						param[3] = ms[i].Groups["data"].Value;
						break;
					case "R":
						param[4] = ms[i].Groups["data"].Value;
						break;
					default:
						param[5] += ms[i].Value + "\n\r";
						break;
				}
			}
		}

		#endregion
		/// <summary>
		/// Deletes by selection mode: modes 0 to 2 delete the DynaLad element selection, mode 3 the
		/// selected circuits.
		/// </summary>
		private void DelLad()
		{
			parameters.StopEditing();
			cellchanged = true;
			dynalad.DrawSelection(" ");
			DataView dv = (DataView)dataGrid1.DataSource;


			dataGrid1.BeginInit();
			switch (this.seltype)
			{
				case 0:
				case 1:
				case 2:	dynalad.DeleteSelected();
					break;
				case 3: this.DeleteSelected();
					break;
			}
			
			timer2.Start();
			dataGrid1.Refresh();
			this.AutoSizeGrid();
			dataGrid1.EndInit();
		}

		/// <summary>
		/// Builds the program and, with run set, also loads it; the grid is refit only when the
		/// build succeeds.
		/// </summary>
		private void RunLad(bool run)
		{
			program.BuildCode(run);
			if ( program.errbuild)
			{

			}
			else
 				AutoSizeGrid();
		}

		// Получить тип катушки в строке
		private int GetLadType(int Row, int Col, System.Data.DataView d)
		{
			// Parses the two digits after the first character; a non-numeric type throws
			// FormatException.
			string source = (string)d[Row][Col];

			return Convert.ToInt32(source.Substring(1,2));
		}

		private string GetLadName(int Row, int Col, System.Data.DataView d)
		{
			return (GetLadName((string)d[Row][Col]));
		}

		private string GetLadName(string lad)
		{
			int lbr2 = lad.IndexOf(":",  4);
			if (lbr2 < 0) return "";

			if (lad.Length > 6) return lad.Substring(lbr2+1,lad.IndexOf(";", lbr2) - lbr2-1);
			else return " ";
		}

		/// <summary>
		/// Appends an "O:???;" slot to the coil cell once, so DrawState has three characters to
		/// overwrite with the timer value; the ";O:" test keeps it from being added twice.
		/// </summary>
		private void AddTimerM(int row, DataView dv)
		{
			string ldr = (string)dv[row][maxlads];
			if (ldr.IndexOf(";O:") == -1)
			{
				ldr = ldr + "O:???;;";
				dv[row][maxlads] = ldr;
			}
		}
		/// <summary>
		/// Rebuilds the watch list from the visible rows: each circuit's coil in column maxlads,
		/// plus every odd column holding type 20 (read as is) or 21 (read inverted); coil types 31
		/// and 32 also get a value slot and an entry in TimerValues.
		/// </summary>
		private void CreateLads()
		{
			HardwareMonitor hrd = program.instance.hmonitor;

			laditems = 0;
			LadNames = new string[maxv];
			LadRow = new int[maxv];
			LadCol = new int[maxv];
			LadVal = new int[maxv];

			DataView dv = (DataView)dataGrid1.DataSource;

			hrd.TimerValues.Clear();

			for (int row = this.rowfrom;row <= this.rowto; row++)
			{
				if (row >= dv.Count) return;
				if ((int)dv[row]["Number"] == 0)
				{
					string lad = GetLadName(row,maxlads,dv);
					LadNames[this.laditems] = lad;
					LadRow[this.laditems] = row;
					LadCol[this.laditems] = maxlads;
					LadVal[this.laditems] = 0;
					this.laditems++;

					string styp  = (string)dv[row][maxlads];
					if (styp.Substring(1,2) == "31" || styp.Substring(1,2) == "32")
					{
						AddTimerM(row, dv);
						hrd.TimerValues.Add(lad, -1);
					}
				}
				// Stops at maxv entries; LadNames keeps its full length, so unused names stay
				// null.
				if (laditems > maxv-1) return;
				for (int i=1; i <= maxlads; i+=2)
				{
					if (laditems > maxv-1) return;
					int ltyp = GetLadType(row, i, dv);
					if (ltyp == 20 || ltyp == 21 )
					{
						LadNames[this.laditems] = GetLadName(row,i,dv);
						LadRow[this.laditems] = row;
						LadCol[this.laditems] = i;
						LadVal[this.laditems] = ltyp-20;
						this.laditems++;
					}
				}
			}
			
		}


		private void EnablePaste()
		{
			// Index 8 is the Paste button in the order built by the constructor.
			this.toolBar1.Buttons[8].Enabled = true;
		}

		private void DisablePaste()
		{
			this.toolBar1.Buttons[8].Enabled = false;
		}

		/// <summary>
		/// Clears any selection and puts the current cell and a left handle on the current
		/// circuit's first row.
		/// </summary>
		private void ScrollToCircuit()
		{

            if (dynalad != null) dynalad.DrawSelection(" ");
			dynalad.ResetSelection();
			DataView dv = (DataView)dataGrid1.DataSource;
			int fr = dv.Find(new object [] {CurrBlock, CurrCircuit,0});
			connStart = false;
			ldraw.Visible = false;
			lconn.Visible = false;
			System.Windows.Forms.DataGridCell current = new DataGridCell(fr,0);
			dataGrid1.CurrentCell = current;
			startcell = current;
			dynalad.SetCircuit(CurrBlock,CurrCircuit, datatable);
			dynalad.SetSelection(0,0,0,0,1);
			RedrawLabel();
			this.GetVisibleRows();
		}

		/// <summary>
		/// When srow is off screen, jumping first to rowfrom and then to srow makes the grid scroll
		/// to it before the full cell is restored.
		/// </summary>
		void ScrollToView()
		{
			if (this.srow >= rowfrom && this.srow <= rowto ) return;
			System.Windows.Forms.DataGridCell current = new DataGridCell(this.srow,this.scol);
			dataGrid1.CurrentCell = new DataGridCell(rowfrom,0);
			dataGrid1.CurrentCell = new DataGridCell(this.srow,0);
			dataGrid1.CurrentCell = current;
			GetVisibleRows();
		}


#region Toolbar

		private void Copy()
		{
			System.Collections.ArrayList list = GetSelectedCircuits();

			// Row-header or circuit selections copy whole circuits and enable Paste at once;
			// otherwise DynaLad copies the element selection and Paste is enabled on the next cell
			// click.
			if (this.rowheaderselected || list.Count > 0)
			{
				this.CopySelected();
				program.canpaste = true;
				EnablePaste();
			}
			else
			{
				dynalad.CopySelected();
				this.ladcopied = true;
			}
		}
		private void Paste()
		{
			this.PrepUndo();

			System.Collections.ArrayList list = GetSelectedCircuits();

			if (this.rowheaderselected || list.Count > 0)
			{
				// DynaLad is parked on circuit 99999 while circuits are pasted, then rebound to
				// the current one.
				dynalad.SetCircuit(CurrBlock, 99999, datatable);
				this.Paste(CurrCircuit);
				dynalad.SetCircuit(CurrBlock, CurrCircuit, datatable);
			}
			else
			{
				AddLad("Paste");
			}

			GetVisibleRows();
			DocumentChanged();
		}

		private void Cut()
		{
			this.PrepUndo();

			System.Collections.ArrayList list = GetSelectedCircuits();

			if (this.rowheaderselected || list.Count > 0)
			{
				this.CutSelected();
				program.canpaste = true;
				EnablePaste();
			}
			else
			{
				dynalad.CutSelected();
				this.ladcopied = true;
				EnablePaste();
			}

			RedrawLabel();
			this.DocumentChanged();
		}

		private void Delete()
		{
			this.PrepUndo();

			System.Collections.ArrayList list = GetSelectedCircuits();

			if (this.rowheaderselected || list.Count > 0)
			{
                // The scroll handler is detached and mdown set while circuits are deleted, so
                // neither scroll events nor current-cell changes reschedule CellChange halfway
                // through.
                dataGrid1.Scroll -= new System.EventHandler(dataGrid1_Scroll);

                this.mdown = true;
				this.DeleteSelected();
				
                this.mdown = false;

                this.dataGrid1.Scroll += new System.EventHandler(dataGrid1_Scroll);
			}
			else
			{
				this.chcircs[CurrCircuit] = 1;
				this.DelLad();
				
			}
			this.DocumentChanged();
            ShiftLabel();
		}

		/// <summary>
		/// Inserts a circuit at the current position when a row header is selected, after the
		/// current circuit otherwise, or appends one at the end; it then selects the new circuit.
		/// </summary>
		private void NewCirc()
		{
			this.PrepUndo();
			int newpos;

			if (rowheaderselected) //selected circuit number-1;
			{
				if (this.Circuits > CurrCircuit)
				{
					newpos = CurrCircuit;
					InsNew(CurrCircuit);
					CurrCircuit = newpos;
				}
			}
			else
			{
				if (this.Circuits > CurrCircuit + 1)
				{
					newpos = CurrCircuit + 1;
					InsNew(newpos);
					CurrCircuit = newpos;
				}
				else
				{
					this.NewCircuit();
					this.CurrCircuit = this.Circuits-1;
				}
			}
            ShiftLabel();

			dynalad.SetCircuit(CurrBlock, CurrCircuit, datatable);

			DocumentChanged();
			this.GetVisibleRows();
		}

		/// <summary>
		/// Dispatches on button index; Build and Build &amp; Run stop watching during the build and
		/// restart it afterwards when it was active.
		/// </summary>
		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			bool debug = this.debug;
			switch(toolBar1.Buttons.IndexOf(e.Button))
			{
				case 0: // New circuit
					NewCirc();
					break;
				case 1: // --- 
					break;
				case 2: 
					AddLad("%20 C:;;");
					break;	
				case 3:
					AddLad("%21 C:;;");
					break;	
				case 4:
					AddFun("%30 C:;;");
					break;	
				case 5:
					break;	// ---
				case 6: 
					this.ScrollToView();
					this.Cut(); 
					this.GetVisibleRows();
					break;
				case 7: 
					this.ScrollToView(); 
					this.Copy(); 
					break;
				case 8: 
					this.ScrollToView(); 
					Paste(); 
					ShiftLabel();
					break;
				case 9: 
					Delete();
					break;
				case 10:
					Undo();
					dynalad.SetCircuit(CurrBlock, CurrCircuit, datatable);	// Undo put in a new Lad table
					// Undo stays enabled only while the program still has undo steps.
					tbUndo.Enabled = (program.UndoCount() == 0 ? false : true);
					break;
				case 12:	// Компиляция
					if (debug) this.DebugStop();
					RunLad(false);
					if (debug) this.DebugStart();
					break;
				case 13:	// Build & Run
					if (debug) this.DebugStop();
					RunLad(true);
					if (debug) this.DebugStart();
					break;
                case 14:	// Слежение, отладка
                    if (debug)
                    {
                        this.DebugStop();
                    }
					else
                    {
                        this.DebugStart();
                    }
                    GetVisibleRows();
                    dataGrid1.Refresh();
					break;
				case 15: // ---
					break;
				case 16: // Symbols
					if (tbSymtab.Pushed) ShowSymbols();
					else HideSymbols();
					break;
				case 17:	// Снимок экрана
					CircuitToBitmap();
					break;
			}
		}
#endregion Toolbar

		#region PopUp

		/// <summary>
		/// Each menu item replaces the circuit's coil with a different element type through AddFun.
		/// </summary>
		private void menuItemLad1_Click(object sender, System.EventArgs e)
		{
			AddFun("%30 C:;;");
		}

		private void menuItemLad2_Click(object sender, System.EventArgs e)
		{
			AddFun("%31 C:;;");
		}

		private void menuItemLad3_Click(object sender, System.EventArgs e)
		{
			AddFun("%32 C:;;");
		}

		private void menuItemLad4_Click(object sender, System.EventArgs e)
		{
			AddFun("%33 C:;;");
		}
		#endregion

        //		Отладка цепи

        public void DebugStop()
        {
            // Stops polling, clears state markers from watched cells, sets Tag back to "W" and
            // unpresses the Watch button.
            vtimer.Stop();
            curc = -1;
            ClearWatch(curc);
            dataGrid1.CaptionText = "Завершение отладки...";
            dataGrid1.Tag = "W";
            oldr0 = -1;
            oldr1 = -1;
            dataGrid1.Refresh();
            dataGrid1.CaptionText = "";
            tbWatch.Pushed = false;
            debug = false;
        }

        public void DebugStart()
        {
            // Resets the watch state so the first tick rebuilds the list for the rows now visible,
            // and sets Tag to "D".
            curc = -1;
            dataGrid1.CaptionText = "Режим отладки";
            dataGrid1.Tag = "D";
            oldr0 = -1;
            oldr1 = -1;
            this.GetVisibleRows();
            debug = true;
            vtimer.Start();
            tbWatch.Pushed = true;
        }
		private void comboBox2_SelectedValueChanged(object sender, EventArgs e)
		{
			if (this.comboBox2.SelectedIndex > 0)
				ScrollToCircuit(this.comboBox2.SelectedIndex -1);
		}

		/// <summary>
		/// Draws a left-pointing triangle for mode 1 or a right-pointing one for mode 2; other
		/// modes leave the label empty.
		/// </summary>
		private void ldraw_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{

			System.Drawing.Graphics g = e.Graphics;

			int w = ldraw.Width;
			int h = ldraw.Height;

			Point[] a =	{new Point(0,h/2),new Point(6, h/2-5),new Point(6, h/2+5)};
			Point[] b =	{new Point(w-6,h/2-5),new Point(w-1, h/2),new Point(w-6, h/2+5)};

			switch (seltype)
			{
				case 1:
					g.FillPolygon(Brushes.Black, a);
					break;
				case 2:
					g.FillPolygon(Brushes.Black, b);
					break;
			}
		}

		private void ldraw_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (!ldrawstart) return;
			Point ptMove = dataGrid1.PointToClient(ldraw.PointToScreen(new Point(e.X, e.Y)));

			if (ptConn0.X != -1 && ptConn1.X != -1) 
			{
				DrawReversiblePath(ptConn0, ptConn1);
			}

			ptConn1 = ptMove;

			if (ptConn0.X != -1 && ptConn1.X != -1 ) DrawReversiblePath(ptConn0, ptConn1);
		}

		private void lconn_MouseMove(object sender, MouseEventArgs e)
		{
			if (!ldrawstart) return;

			Point ptMove = dataGrid1.PointToClient( lconn.PointToScreen( new Point( e.X, e.Y ) ) );

			if (ptConn0.X != -1 && ptConn1.X != -1 ) 
			{
				DrawReversiblePath(ptConn0, ptConn1);
			}

			ptConn1 = ptMove;

			if (ptConn0.X != -1 && ptConn1.X != -1 ) DrawReversiblePath(ptConn0, ptConn1);

		}

		/// <summary>
		/// Starts a connection drag from the handle's center, unless the press was on the other
		/// half of the handle, which only flips the arrow direction.
		/// </summary>
		private void ldraw_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.parameters.StopEditing();
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				ldrawbtn = 0;
			}
			else
			{
				ldrawbtn = 1;
			}

			ptConn0.X  = ptConn1.X = ldraw.Left + 10;
			ptConn0.Y = ptConn1.Y = ldraw.Top + 11; 
			ldrawstart = true;

			movcell.RowNumber = startcell.RowNumber;
			movcell.ColumnNumber = startcell.ColumnNumber;

			Rectangle rd = ldraw.Bounds;
			int nw = 0;
			if (e.X < rd.Width/2)
			{
				nw = 1;
			}
			else
			{
				nw = 2;
			}

			// Example: with a left handle (mode 1), pressing the right half sets mode 2 and
			// cancels the drag.
			if (nw != seltype)
			{
				seltype = nw;
				ldrawstart = false;
			}

			ldraw.Refresh();
		}

		/// <summary>
		/// Scrolling cancels a connection drag, hides both markers and schedules CellChange to
		/// place them again.
		/// </summary>
		private void dataGrid1_Scroll(object sender, System.EventArgs e)
		{
			ldrawstart = false;
			ldraw.Visible = false;
			lconn.Visible = false;
			this.GetVisibleRows();
            this.timer2.Start();
		}

		/// <summary>
		/// Finds the first and last visible rows by hit-testing two points 50 px from the top and
		/// 20 px from the bottom; rowto includes one more partly visible row, or is the last row
		/// when the bottom point hits no cell.
		/// </summary>
		public void GetVisibleRows()
		{
			System.Windows.Forms.DataGrid.HitTestInfo hit = dataGrid1.HitTest(100,50);
			if (hit.Type == System.Windows.Forms.DataGrid.HitTestType.Cell)
			{
				this.rowfrom = hit.Row;
			}
			hit = dataGrid1.HitTest(100,dataGrid1.Height - 20);
			if (hit.Type == System.Windows.Forms.DataGrid.HitTestType.Cell)
			{
				rowto = Math.Min(hit.Row+1,((DataView)dataGrid1.DataSource).Count-1);
			}
			else
			{
                rowto = ((System.Data.DataView)dataGrid1.DataSource).Count - 1;
			}
		}


		/// <summary>
		/// Green circle that marks a valid connection end.
		/// </summary>
		private void lconn_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			e.Graphics.DrawEllipse(Pens.LimeGreen, 0, 0, lconn.Width-1, lconn.Height-1);
		}

		/// <summary>
		/// Erases the preview path, asks DynaLad to connect using the stored direction and button,
		/// then refits and marks the document changed.
		/// </summary>
		private void lconn_MouseDown(object sender, MouseEventArgs e)
		{
			this.PrepUndo();
			ldrawstart = false;
			ldraw.Visible = false;
			lconn.Visible = false;
			DrawReversiblePath(ptConn0, ptConn1);
			dynalad.Connect(this.ldrawdir, this.ldrawbtn);
			dataGrid1.Refresh();
			this.AutoSetVisibleLads();
			this.AutoSizeGrid();
			this.GetVisibleRows();
			this.DocumentChanged();
		}

		/// <summary>
		/// Polls watched values once per tick; the timer is stopped during the work and restarted
		/// afterwards even after an exception, so ticks never overlap.
		/// </summary>
		private void vtimer_Tick(object sender, System.EventArgs e)
		{
			vtimer.Stop();

			try
			{
				bool reset = false;
				HardwareMonitor hrd = program.instance.hmonitor;
				// A lost connection ends watching.
				if (!hrd.connected)
				{
					this.DebugStop();
					return;
				}

				this.loops ++;

				if (loops > 100)
				{
					reset = true;
					loops = 0;
				}

				int circ = CurrCircuit;
				if (dataGrid1.CaptionText != "Отладка")
					dataGrid1.CaptionText = "Отладка";
				// The watch list is rebuilt when the visible range changed or on every 101st tick:
				// old watches are removed, the list rebuilt, and new ones set.
				if (oldr0 != rowfrom || oldr1 != rowto || reset)
				{
					oldr0 = rowfrom;
					oldr1 = rowto;
					hrd.SetWatches(LadNames, false);
					this.CreateLads();
					hrd.SetWatches(LadNames, true);
					curc = circ;
				}

				int val = 0;

				for (int i=0; i < laditems; i++)
				{
					val = hrd.ReadWatch(LadNames[i]);

					// Inverted entries flip bit 0 of the value; the first entry is never inverted.
					if (i > 0)
					{
						if (LadVal[i] == 1)
						{
							val ^= 1;
						}
					}
					DrawWatch(LadRow[i],LadCol[i], val);
				}
				dataGrid1.Invalidate();	// Mono: DataGrid не перерисовывает ячейки, измененные через DataView
			}
			catch
			{
			}
			vtimer.Start();
		}

		/// <summary>
		/// Writes a space over the state character (index 3) of every cell in columns 0 to 64 of
		/// every circuit row, e.g. "%20!C:X;" becomes "%20 C:X;".
		/// </summary>
		void ClearAllSelections()
		{
			DataView dv = (DataView)dataGrid1.DataSource;
			for (int r = 0; r < dv.Count; r++)
			{
				if ((int)dv[r]["Number"] < 0) continue;
				for (int c = 0; c < 65; c++)
				{
					string lad = (string)dv[r][c];
					string rest = "";
					if (lad.Length > 3) rest = lad.Substring(4);
					string newlad = lad.Substring(0,3)+" "+rest;
					dv[r][c] = newlad;
				}
			}
		}

		/// <summary>
		/// Removes the hardware watches and blanks the state character of each watched cell; LadRow
		/// holds grid row indices, and rows beyond the view are skipped.
		/// </summary>
		void ClearWatch(int circuit)
		{
			DataView dv = curcircview;
			HardwareMonitor hrd = this.program.instance.hmonitor;
			hrd.SetWatches(LadNames, false);
			for (int i = 0; i < laditems; i++)
			{
				int row = LadRow[i];
				int col = LadCol[i];
				if (row >= dv.Count) continue;
				string lad = (string)dv[row][col];
				string rest = "";
				if (lad.Length > 3) rest = lad.Substring(4);
				string newlad = lad.Substring(0,3)+" "+rest;
				dv[row][col] = newlad;
			}
		}

		/// <summary>
		/// Marks the watched cell and, when the next column is an even connector, marks it with the
		/// same value so the connector shows the element's output.
		/// </summary>
		private void DrawWatch(int row, int col, int data)
		{
			DataView dv = (DataView)dataGrid1.DataSource;
			int crc = (int)dv[row]["Circuit"];

			string lad  = (string)dv[row][col];
			this.DrawState(dv, row, col, data, GetLadType(lad));

			int ncol = col+1;
			if (ncol >= maxlads) return;
			lad  = (string)dv[row][ncol];
			int nochk = GetLadType(lad);
			if (ncol%2 == 0)
			{
				this.DrawState(dv, row, ncol, data, 0);
			}
		}
		
		private int GetLadType(string lad)
		{
			return Convert.ToInt32(lad.Substring(1,2));
		}

		/// <summary>
		/// Writes '!' at index 3 for a nonzero value or ' ' for zero, writing back only when the
		/// string changed; coil cells of type 31 or 32 also get the timer value in their O: slot.
		/// </summary>
		private void DrawState(DataView dv, int row, int col, int data, int ladtype)
		{
			StringBuilder sb = new StringBuilder((string)dv[row][col]);
			string str = sb.ToString();
			string newst = "";
			if (data != 0)
			{
				sb[3] = '!';
			}
			else
			{
				sb[3] = ' ';
			}

			newst = sb.ToString();
			if (str != newst) dv[row][col] = newst;
			if (col < maxlads) return;

			if (ladtype == 31 || ladtype == 32)
			{
				int beg = -1;
				// The last "O:" in the string is searched from the end; beg is the index of the
				// three value characters.
				for (int i=sb.Length-1; i > 6; i--)
				{
					if (sb[i]==':' && sb[i-1]=='O')
					{
						beg = i+1;
						break;
					}
				}

				if (beg > 5)
				{
                    HardwareMonitor hrd = this.program.instance.hmonitor;
					int vv = hrd.ReadTimerValue(this.GetLadName(sb.ToString()));
					string sc = "???";
					// Only the last three digits fit, padded with spaces: 1234 becomes "234", 7
					// becomes "7  "; a negative value leaves the slot as it was.
					if (vv > -1)
					{
						sc = Convert.ToString(vv, 10);
						if (sc.Length > 3)
						{
							sc = sc.Substring(sc.Length-3);
						}
						for (int i=0; i < 3; i++)
						{
							if (i < sc.Length)
								sb[beg+i] = sc[i];
							else
								sb[beg+i] = ' ';
						}

						newst = sb.ToString();
						if (str != newst)
						{
							dv[row][col] = newst;
						}
					}
				}
			}

		}

		/// <summary>
		/// Reloads display settings from the project properties: auto width, whether comment rows
		/// are shown (Number &gt; -1000) or only circuit rows (Number &gt; -1), and the editing
		/// mode.
		/// </summary>
		private void LadEditor_Enter(object sender, EventArgs e)
		{
			string auto = this.program.project.prjprop.АвтоподстройкаШирины;
			if (auto == "Да")
			{
				AutoresizeLad = true;
			}
			else
			{
				AutoresizeLad = false;
			}

			string comm = this.program.project.prjprop.РежимКомментариевЦепей;
			if (comm == "Полный")
			{
				this.MainViewRowFilter = " AND Number > -1000";
			}
			else
			{
				this.MainViewRowFilter = " AND Number > -1";
			}
			RefreshViewFilter();
			this.AutoSizeGrid();
			circcommentmode = comm;
			editmod = this.project.prjprop.РежимРедактирования == "Абсолютные адреса";
			this.GetVisibleRows();
		}

		private void LadEditor_Leave(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Resumes watching if it was on when the window was deactivated.
		/// </summary>
		private void LadEditor_Activate(object sender, System.EventArgs e)
		{
			if(debugpaused)
			{
				this.DebugStart();
			}
			timer1.Enabled = true;
		}

		/// <summary>
		/// Stops both timers and watching, remembering in debugpaused whether watching was on.
		/// </summary>
		public void DeactivateMe()
		{
			vtimer.Stop();
			this.timer2.Stop();
			timer1.Enabled = false;
			HardwareMonitor hrd = program.instance.hmonitor;
			debugpaused = debug;
			this.DebugStop();
		}
		private void LadEditor_Deactivate(object sender, System.EventArgs e)
		{
			DeactivateMe();
		}

		/// <summary>
		/// Row range and handle position are recomputed after a resize.
		/// </summary>
		private void dataGrid1_Resize(object sender, System.EventArgs e)
		{
			this.GetVisibleRows();
            this.timer2.Start();
		}

		private void menuItemGrid1_Click(object sender, EventArgs e)
		{
		}

		private void menuItemGrid2_Click(object sender, EventArgs e)
		{
		}

		private void menuItemGrid3_Click(object sender, EventArgs e)
		{
		}

		private void menuItemGrid4_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Designer layout; the image list is padded with blank 16x16 images to 43 entries so every
		/// ImageIndex used by the toolbar, up to 42, resolves.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LadEditor));
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid2)).BeginInit();
			this.SuspendLayout();
			// 
			// dataGrid1
			// 
			this.dataGrid1.Size = new System.Drawing.Size(977, 61);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			for(int i = this.imageList1.Images.Count; i < 43; i++) this.imageList1.Images.Add(new System.Drawing.Bitmap(16, 16)); // blank placeholders
			this.imageList1.Images.SetKeyName(0, "");
			this.imageList1.Images.SetKeyName(1, "");
			this.imageList1.Images.SetKeyName(2, "");
			this.imageList1.Images.SetKeyName(3, "");
			this.imageList1.Images.SetKeyName(4, "");
			this.imageList1.Images.SetKeyName(5, "");
			this.imageList1.Images.SetKeyName(6, "");
			this.imageList1.Images.SetKeyName(7, "");
			this.imageList1.Images.SetKeyName(8, "");
			this.imageList1.Images.SetKeyName(9, "");
			this.imageList1.Images.SetKeyName(10, "");
			this.imageList1.Images.SetKeyName(11, "");
			this.imageList1.Images.SetKeyName(12, "");
			this.imageList1.Images.SetKeyName(13, "");
			this.imageList1.Images.SetKeyName(14, "");
			this.imageList1.Images.SetKeyName(15, "");
			this.imageList1.Images.SetKeyName(16, "");
			this.imageList1.Images.SetKeyName(17, "");
			this.imageList1.Images.SetKeyName(18, "");
			this.imageList1.Images.SetKeyName(19, "");
			this.imageList1.Images.SetKeyName(20, "");
			this.imageList1.Images.SetKeyName(21, "");
			this.imageList1.Images.SetKeyName(22, "");
			this.imageList1.Images.SetKeyName(23, "");
			this.imageList1.Images.SetKeyName(24, "");
			this.imageList1.Images.SetKeyName(25, "");
			this.imageList1.Images.SetKeyName(26, "");
			this.imageList1.Images.SetKeyName(27, "");
			this.imageList1.Images.SetKeyName(28, "");
			this.imageList1.Images.SetKeyName(29, "");
			this.imageList1.Images.SetKeyName(30, "");
			this.imageList1.Images.SetKeyName(31, "");
			this.imageList1.Images.SetKeyName(32, "");
			this.imageList1.Images.SetKeyName(33, "");
			this.imageList1.Images.SetKeyName(34, "");
			this.imageList1.Images.SetKeyName(35, "");
			this.imageList1.Images.SetKeyName(36, "");
			this.imageList1.Images.SetKeyName(37, "");
			this.imageList1.Images.SetKeyName(38, "");
			this.imageList1.Images.SetKeyName(39, "");
			this.imageList1.Images.SetKeyName(40, "");
			this.imageList1.Images.SetKeyName(41, "");
			this.imageList1.Images.SetKeyName(42, "");
			// 
			// splitter1
			// 
			this.splitter1.Size = new System.Drawing.Size(977, 3);
			// 
			// dataGrid2
			// 
			this.dataGrid2.Size = new System.Drawing.Size(977, 61);
			// 
			// LadEditor
			// 
			this.ClientSize = new System.Drawing.Size(977, 97);
			this.Name = "LadEditor";
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid2)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
