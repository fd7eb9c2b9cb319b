/*
 * Edits one block of a program table ("Stl" or "Lad") in dataGrid1, where rows are grouped into
 * numbered circuits. Within a circuit, a Number of -1000 marks the block's column-width row, other
 * negative numbers mark circuit headers, and zero or above marks content rows. SetParent must run
 * before CreateDataGridStyle, which must run before SetData: the styles need project and instance,
 * and the sizing code reads TableStyles["Lad"] and TableStyles[1]. SetData binds a view sorted by
 * Block, Circuit, Number and builds helper views for headers and the current circuit. Every edit
 * renumbers circuits through Rename and keeps chcircs aligned with them, and the paint handler
 * reads chcircs to mark changed circuits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI;

namespace calrero
{
	public class Editor : ServiceGrid
	{

		/// <summary>
		/// Holds the document table; Paste imports its rows into dataset.Tables[docname].
		/// </summary>
		public DataSet dataset;
		/// <summary>
		/// Filled by PrepUndo with a full copy of datatable; EditorChanged passes it to
		/// program.CreateUndo.
		/// </summary>
		public DataTable preundo = null;    // используется при создании отмены
		protected DataTable datatable;      // составляемый документ
		protected DataTable undotable;      // отменяемый документ
		public DataView undoview = null;     // вид с возможной отменой
		public DataView editview = null;     // правимый вид блока
		/// <summary>
		/// One entry per circuit of the current block, indexed by circuit number. New and pasted
		/// circuits get 1, circuits found at load get 0, and Delete and Paste remove or insert
		/// entries in step with the renumbering. dataGrid1_Paint indexes it by circuit, so it must
		/// stay as long as the circuit count.
		/// </summary>
		public ArrayList chcircs;
		/// <summary>
		/// Element-by-element snapshot of chcircs taken by PrepUndo and sent with preundo to
		/// program.CreateUndo.
		/// </summary>
		public ArrayList uchcircs;
		/// <summary>
		/// Content rows (Number &gt;= 0) of the current circuit; dataGrid1_MouseDown and
		/// SelectCircuit rewrite its filter.
		/// </summary>
		protected DataView curcircview;
		/// <summary>
		/// Its Count gives the number of circuits when SetData runs, because each circuit has one
		/// header row with Number between -1000 and 0.
		/// </summary>
		protected DataView headerview;	// отображение только заголовков цепей
		public string docname;
		protected Fregat instance;
		public ProjectExplorer project;
		public Program program;

		protected StatusBarPanel panel1;        // статус 

		public bool cellchanged = false;
		public int CurrBlock = 0;
		/// <summary>
		/// Block count taken from project.cBlocks; when CurrBlock equals Blocks the block has no
		/// rows yet, and NewCircuit creates it through NewBlock.
		/// </summary>
		protected int Blocks = 0;
		protected int Circuits = 0;
		protected int CurrCircuit = 0;
		protected int curcirc = 999999;
		/// <summary>
		/// Visible contact columns. SetColumnWidth and CreateColumnWidth recompute it as the
		/// highest index below maxlads whose stored width is nonzero.
		/// </summary>
		protected int ladcount = 20;		// столбцов контактов
		protected int maxlads = 64;			// макс. столбцов контактов
		protected int ladwidth = 48;		// ширина столбца контактов
		protected int ladheight = 48;       // высота ступеньки
		protected DataGridRowHeightSetter rowHeights;
		protected bool rowheaderselected = false;

		protected ComboBox comboBox2 = new ComboBox();
		protected Label Label2 = new Label();
		protected ComboBox comboBox3 = new ComboBox();
		protected Label Label3 = new Label();
		protected ToolBarButton toolBarButton1 = new ToolBarButton();
		protected ToolBarButton toolBarButton2 = new ToolBarButton();
		public TextBox tbox = new TextBox();
		public Label pbox = new Label();
		public int pboxval;

		private int rowheaderwidth = 40;
		/// <summary>
		/// srow, scol, erow and ecol hold the selection start and end cells; NewCircuit places them
		/// on the new circuit's first editable row.
		/// </summary>
		public int multisel = 0;
		public int srow = -1;
		public int scol = -1;
		public int erow = -1;
		public int ecol = -1;

		/// <summary>
		/// Appended to the block filter by RefreshViewFilter so that the -1000 width row never
		/// shows in the grid.
		/// </summary>
		protected string MainViewRowFilter = " AND Number > -1000";

		private int width = 410;
		/// <summary>
		/// Row selected by ScrollToCircuit, or -1 when none is selected; the next scroll unselects
		/// it first.
		/// </summary>
		private int selectedrow = -1;
		protected int specColumnWidth = 0;

		// для защиты монопольного использования
		public Queue edqueue = new Queue();


		/// <summary>
		/// Wires the menu, layout, paint and focus handlers. The handlers for the grid and the
		/// toolbar are added later, in EditorLayout.
		/// </summary>
		public Editor()
		{

			// настройка окна редактора...
			dataGrid1.Font = new Font("Lucida Console", 8);
			// Lets the editor dock as a tabbed document or float; the two flags are added together
			// to combine them.
			this.DockableAreas = (DockAreas)((int)DockAreas.Document + (int)DockAreas.Float);
			this.HideOnClose = false;
			Layout += new LayoutEventHandler(Editor_Layout);
			this.Enter += new EventHandler(Editor_Enter);
			this.Closed += new EventHandler(Editor_Closed);
			this.menuItem03.Enabled = true;
			this.menuItem011.Click += new EventHandler(Undo_Click);
			this.menuItem09.Click += new EventHandler(Delete_Click);
			this.toolBar1.Wrappable = true;
			// timer1_Tick resizes rows 50 ms after dataGrid1_Scroll starts the timer.
			this.timer1.Interval = 50;
			dataGrid1.Paint += new PaintEventHandler(dataGrid1_Paint);
		}

		// закрытие вкладкой минует Close редактора: редактор уходит из списка программы и здесь
		private void Editor_Closed(object sender, EventArgs e)
		{
			// program is assigned from outside, so an editor closed before it was set skips the
			// call.
			if (program != null) program.CloseEditor(this);
		}

		/// <summary>
		/// The copy and the new ArrayList are separate objects, so later edits to datatable or
		/// chcircs leave the snapshot unchanged. chcircs must already be filled, which
		/// ArrangeNumbers does during SetData.
		/// </summary>
		public void PrepUndo()     // создать копию перед редактированием (для команды отмены)
		{
			preundo = datatable.Copy();
			uchcircs = new ArrayList();
			for (int i = 0; i < chcircs.Count; i++)
			{
				uchcircs.Add(chcircs[i]);
			}
		}

		public void EditorChanged()
		{
			// TrimEnd before appending keeps a single '*' however often this runs. The undo key is
			// docname plus the block number padded to three digits, for example "Lad" and block 7
			// give "Lad007".
			this.Text = this.Text.TrimEnd('*') + "*";
			program.CreateUndo(docname + CurrBlock.ToString().PadLeft(3, '0'), preundo, uchcircs);
		}

		public void EditorSaved()
		{
			this.Text = this.Text.TrimEnd('*');
		}

		/// <summary>
		/// Builds two table styles, one mapped to "Stl" and one to "Lad", and adds them in that
		/// order, so the "Lad" style sits at index 1 where AutoSizeGrid reads it.
		/// </summary>
		protected void CreateDataGridStyle()
		{
			DataGridTableStyle dgTableStyle;
			DataGridTextBoxColumn commentColumn;

			EditorLayout();

			dataGrid1.RowHeaderWidth = rowheaderwidth;

			// настройка стиля представления STl таблицы
			dgTableStyle = new DataGridTableStyle();
			dgTableStyle.ReadOnly = false;
			dgTableStyle.MappingName = "Stl";
			dgTableStyle.AllowSorting = false;
			dgTableStyle.GridLineStyle = DataGridLineStyle.None;

			// настройка колонок и столбцов...
			commentColumn = new CommentBox();
			commentColumn.MappingName = "Number";
			commentColumn.HeaderText = "Line";
			// Width 0 keeps a column bound to its field but hidden; Number, Address, Block and
			// Circuit are hidden this way.
			commentColumn.Width = 0;
			dgTableStyle.GridColumnStyles.Add(commentColumn);

			commentColumn = new CommentBox();
			commentColumn.MappingName = "Address";
			commentColumn.HeaderText = "Address";
			commentColumn.Width = 0;
			dgTableStyle.GridColumnStyles.Add(commentColumn);

			commentColumn = new CommentBox();
			commentColumn.MappingName = "Label";
			commentColumn.HeaderText = "Label";
			commentColumn.Width = 100;
			dgTableStyle.GridColumnStyles.Add(commentColumn);

			commentColumn = new CommentBox();
			commentColumn.MappingName = "Mnemonic";
			commentColumn.HeaderText = "Mnemonic";
			commentColumn.Width = 80;
			dgTableStyle.GridColumnStyles.Add(commentColumn);

			commentColumn = new CommentBox();
			commentColumn.MappingName = "Contact";
			commentColumn.HeaderText = "Contact";
			commentColumn.Width = 350;
			dgTableStyle.GridColumnStyles.Add(commentColumn);

			DataGridTextBoxColumn textColumn = new DataGridTextBoxColumn();
			textColumn.MappingName = "Block";
			textColumn.HeaderText = "Block";
			textColumn.Width = 0;
			dgTableStyle.GridColumnStyles.Add(textColumn);

			textColumn = new DataGridTextBoxColumn();
			textColumn.MappingName = "Circuit";
			textColumn.HeaderText = "Circuit";
			textColumn.Width = 0;
			dgTableStyle.GridColumnStyles.Add(textColumn);

			dataGrid1.TableStyles.Add(dgTableStyle);

			// настройка стиля представления LAD таблицы
			dgTableStyle = new DataGridTableStyle();
			// Ladder rows start at ladheight (48 px); AutoSizeGrid later changes the height of
			// header rows and row 0.
			dgTableStyle.PreferredRowHeight = ladheight;

			dgTableStyle.ReadOnly = true;
			dgTableStyle.SelectionBackColor = Color.YellowGreen;
			dgTableStyle.MappingName = "Lad";
			dgTableStyle.GridLineStyle = DataGridLineStyle.None;
			dataGrid1.FlatMode = false;
			dgTableStyle.AllowSorting = false;

			// настройка колонок и столбцов...
			LadColumn ladColumn = new LadColumn(0, dgTableStyle.GridColumnStyles.Count, this);
			ladColumn.MappingName = "i0";
			ladColumn.HeaderText = "";
			ladColumn.Width = ladwidth / 2;
			ladColumn.Alignment = HorizontalAlignment.Center;
			dgTableStyle.GridColumnStyles.Add(ladColumn);

			for (int numLadColumns = 1; numLadColumns < maxlads; numLadColumns++)
			{
				ladColumn = new LadColumn(numLadColumns % 2 + 1, dgTableStyle.GridColumnStyles.Count, this);
				ladColumn.MappingName = "i" + numLadColumns.ToString();
				// Below ladcount, even indexes are 24 px and odd ones are 48 px with a header
				// number: i1 shows "1", i3 shows "2" and i19 shows "10". Columns from ladcount up
				// to maxlads-1 get width 0.
				if (numLadColumns < ladcount)
				{
					if (numLadColumns % 2 != 0) ladColumn.HeaderText = (numLadColumns / 2 + 1).ToString();
					if (numLadColumns % 2 == 0)
					{
						ladColumn.Width = ladwidth / 2;
					}
					else
					{
						ladColumn.Width = ladwidth;
					}
					ladColumn.Alignment = HorizontalAlignment.Center;
				}
				else
				{
					ladColumn.Width = 0;
				}
				dgTableStyle.GridColumnStyles.Add(ladColumn);
			}
			// The last contact column, i64, is four ladwidths (192 px) wide. AutoSizeGrid reads
			// its text through grid column index maxlads.
			ladColumn = new LadColumn(3, dgTableStyle.GridColumnStyles.Count, this);
			ladColumn.MappingName = "i" + maxlads.ToString();
			ladColumn.HeaderText = "Контакт";
			ladColumn.Width = ladwidth * 4;
			ladColumn.Alignment = HorizontalAlignment.Center;
			dgTableStyle.GridColumnStyles.Add(ladColumn);

			// добавление спецколонок
			textColumn = new DataGridTextBoxColumn();
			textColumn.MappingName = "Number";
			textColumn.HeaderText = "N";
			textColumn.Width = 0;
			dgTableStyle.GridColumnStyles.Add(textColumn);

			textColumn = new DataGridTextBoxColumn();
			textColumn.MappingName = "Block";
			textColumn.HeaderText = "B";
			textColumn.Width = 0;
			dgTableStyle.GridColumnStyles.Add(textColumn);

			textColumn = new DataGridTextBoxColumn();
			textColumn.MappingName = "Circuit";
			textColumn.HeaderText = "C";
			textColumn.Width = 0;
			dgTableStyle.GridColumnStyles.Add(textColumn);

			dataGrid1.TableStyles.Add(dgTableStyle);

			// стиль для таблицы символов
			project.symtable.AddSymbolTableStyle(dataGrid2);

			// конфигурируем компоненты...
			splitter1.Visible = false;
			dataGrid2.Visible = false;
			dataGrid2.ReadOnly = false;
			dataGrid2.Dock = DockStyle.Top;
			dataGrid2.CaptionText = "Таблица символов";
			// Places the splitter at half the height of the grid's parent. It stays hidden until
			// ShowSymbols.
			splitter1.Top = dataGrid1.Parent.Top + dataGrid1.Parent.Height / 2;
			dataGrid1.Dock = DockStyle.Fill;
			dataGrid1.BringToFront();
			// конец конфигурации...
		}

		/// <summary>
		/// Shows the symbol grid docked at the top, 120 px high, with the splitter below it.
		/// </summary>
		protected void ShowSymbols()
		{
			splitter1.BringToFront();
			dataGrid2.Visible = true;
			splitter1.Visible = true;
			dataGrid2.ReadOnly = false;
			dataGrid2.Dock = DockStyle.Top;
			dataGrid2.CaptionText = "Таблица символов";
			dataGrid2.Height = 120;
		}

		protected void HideSymbols()
		{
			splitter1.Visible = false;
			dataGrid2.Visible = false;
		}

		/// <summary>
		/// Must run only once: each call adds the toolbar controls and buttons again and subscribes
		/// the handlers again. It reads instance.statusBar1, so SetParent must come first.
		/// </summary>
		protected void EditorLayout()
		{
			panel1 = instance.statusBar1.Panels[1];

			// number specifier label
			Label3.Text = "#";
			Label3.Width = 16;
			Label3.Dock = DockStyle.Right;
			Label3.TextAlign = ContentAlignment.MiddleRight;
			Label3.Visible = false;

			// place number specifier combobox
			comboBox3.Size = new System.Drawing.Size(50, toolBar1.Height);
			comboBox3.Dock = DockStyle.Right;
			comboBox3.Visible = false;

			// ПОРЯДОК ЗАВИСИМОСТИ!!!!
			// 1. comboBox3
			toolBar1.Controls.Add(Label3);
			toolBar1.Controls.Add(comboBox3);
			// 2. label Circuit
			Label2.Text = "Цепь";
			Label2.Size = new System.Drawing.Size(50, comboBox2.Height);
			Label2.Dock = DockStyle.Right;
			Label2.TextAlign = ContentAlignment.MiddleRight;
			toolBar1.Controls.Add(Label2);
			// 3. comboBox2
			comboBox2.Items.Add("*");
			comboBox2.SelectedIndex = 0;
			comboBox2.Size = new System.Drawing.Size(50, comboBox2.Height);
			comboBox2.Dock = DockStyle.Right;
			comboBox2.SelectedValueChanged += new EventHandler(comboBox2_SelectedValueChanged);
			toolBar1.Controls.Add(comboBox2);

			// добавляем кнопки на панельку, чтобы можно было добавить цепь
			toolBarButton1.ImageIndex = 8;
			toolBarButton1.ToolTipText = "Новая цепь";
			toolBarButton1.Enabled = true;
			toolBar1.Buttons.Add(toolBarButton1);
			// разделитель
			toolBarButton2.Style = ToolBarButtonStyle.Separator;
			toolBar1.Buttons.Add(toolBarButton2);

			timer1.Tick += new EventHandler(timer1_Tick);
			dataGrid1.Resize += new EventHandler(dataGrid1_Resize);
			dataGrid1.Scroll += new EventHandler(dataGrid1_Scroll);
			dataGrid1.MouseDown += new MouseEventHandler(dataGrid1_MouseDown);
			toolBar1.ButtonClick += new ToolBarButtonClickEventHandler(toolBar1_ButtonClick);
			toolBar1.Visible = true;
			dataGrid1.AllowSorting = false;

			dataGrid1.KeyDown += new KeyEventHandler(dataGrid1_KeyDown);
			SetIconIndex(2);
		}

		/// <summary>
		/// For block 3 the filter becomes "Block = 3 AND Number &gt; -1000", showing headers and
		/// content rows but not the width row.
		/// </summary>
		protected void RefreshViewFilter()
		{
			DataView dv = (DataView)dataGrid1.DataSource;
			dv.RowFilter = "Block = " + CurrBlock.ToString() + MainViewRowFilter;
		}

		/// <summary>
		/// For block 3, circuit 2 this gives "Block=3 AND Circuit=2 AND Number&gt;-1", which keeps
		/// only content rows.
		/// </summary>
		public string CurCircFilter()
		{
			return String.Format("Block={0} AND Circuit={1} AND Number>-1", CurrBlock, CurrCircuit);
		}

		public void SetData(DataSet ds, string dt)
		{
			dataset = ds;

			docname = dt;
			datatable = dataset.Tables[docname];
			DataView dv = new DataView(datatable);
			// This sort order lets ScrollToCircuit call Find with (Block, Circuit, Number) keys.
			dv.Sort = "Block,Circuit,Number";
			// Mono: DataGrid не пересчитывает строки после Reset (смена RowFilter), заново привязываем
			dv.ListChanged += delegate(object s, ListChangedEventArgs e) { if (e.ListChangedType == ListChangedType.Reset) { dataGrid1.DataSource = null; dataGrid1.DataSource = dv; } };
			dataGrid1.DataSource = dv;

			// create column format
			if (docname == "Lad") CreateColumnWidth();

			// создаем представление именно строк, т е номеров цепей (-1000)
			headerview = new DataView(datatable);
			headerview.Sort = "Block,Circuit";
			headerview.RowFilter = "Block = " + CurrBlock.ToString() + " AND Number < 0 AND Number > -1000";
			// Fills chcircs the first time only, with one 0 per existing circuit header.
			ArrangeNumbers();

			Blocks = project.cBlocks;

			CurrCircuit = 0;
			curcircview = new DataView(datatable);
			curcircview.RowFilter = CurCircFilter();
			undoview = new DataView(datatable);
			undoview.RowFilter = CurCircFilter();

			// A block that does not exist yet gets created here. NewBlock(int) calls NewCircuit,
			// which sees Blocks == CurrBlock and calls NewBlock(). That registers the block,
			// raises Blocks, and calls NewCircuit again, which now adds circuit 0.
			if (CurrBlock == Blocks)
			{
				NewBlock(CurrBlock);
			}
			RefreshViewFilter();

			// headerview is live, so a circuit that NewBlock has just created is counted too.
			Circuits = headerview.Count;

			comboBox2.BeginUpdate();
			comboBox2.Items.Clear();
			comboBox2.Items.Add("*");
			for (int i = 0; i < Circuits; i++)
			{
				// The items list the Circuit values of the header rows, in sorted order.
				comboBox2.Items.Add(((int)headerview[i]["Circuit"]).ToString());
			}
			comboBox2.EndUpdate();
			comboBox2.Enabled = true;
			AutoSizeGrid();
			rowHeights = new DataGridRowHeightSetter(dataGrid1);
		}

		protected void Undo()
		{
			// Uses the same key format as EditorChanged, so the undo matches the snapshot
			// registered for this block.
			program.Undo(docname + CurrBlock.ToString().PadLeft(3, '0'));
		}

		public void RefreshView()
		{
			dataGrid1.Refresh();
			curcirc = 0;
		}

		private void Undo_Click(object sender, EventArgs e)
		{
			Undo();
		}

		/// <summary>
		/// Builds the width row from the widths now on screen, read from row 0 of the grid. Columns
		/// past ladcount get 0 and i64 gets 192. It writes the field width, which AutoSizeGrid
		/// later uses as the wrap width; after the loop that field holds 192.
		/// </summary>
		protected void CreateFormatString(DataTable dt)
		{
			DataRow dr = dt.NewRow();
			dr["Comment"] = "";
			dr["Block"] = CurrBlock;
			dr["Circuit"] = 0;
			dr["Number"] = -1000;
			for (int i = 0; i < maxlads + 1; i++)
			{
				if (i < ladcount)
				{
					width = dataGrid1.GetCellBounds(0, i).Width;
				}
				else
				{
					if (i == maxlads) width = ladwidth * 4;
					else width = 0;
				}
				dr["i" + i.ToString()] = width.ToString();
			}
			dt.Rows.Add(dr);
		}

		/// <summary>
		/// Stores newwidth for column col and copies every other column's current on-screen width
		/// into the block's width row, creating the row first if it is missing. ladcount becomes
		/// the last nonzero index among the other columns. For example, with i0 to i19 visible it
		/// becomes 19 and comboBox3 moves to index 19/2-1 = 8.
		/// </summary>
		protected void SetColumnWidth(int col, int newwidth)
		{
			DataView dv = (DataView)dataGrid1.DataSource;
			DataTable dt = dv.Table;
			DataView widthdv = new DataView(dt);
			widthdv.RowFilter = "Block = " + CurrBlock.ToString() + " AND Circuit = 0 AND Number = -1000";
			int newladcount = 0;
			int width = 0;
			DataGridTableStyle dgTableStyle = dataGrid1.TableStyles["Lad"];
			GridColumnStylesCollection colStyles = dgTableStyle.GridColumnStyles;
			if (widthdv.Count == 0)
			{
				CreateFormatString(dt);
			}
			for (int i = 0; i < maxlads + 1; i++)
			{
				if (i == col)
				{
					widthdv[0]["i" + i.ToString()] = newwidth.ToString();
				}
				else
				{
					width = dataGrid1.GetCellBounds(0, i).Width;
					widthdv[0]["i" + i.ToString()] = width.ToString();
					if (width > 0 && i < maxlads) newladcount = i;
				}
			}
			// An i64 width under 10 px is reset to 192 so the last column cannot collapse.
			if (Convert.ToInt32((string)widthdv[0]["i" + maxlads.ToString()]) < 10)
			{
				widthdv[0]["i" + maxlads.ToString()] = Convert.ToString(ladwidth * 4);
			}
			ladcount = newladcount;
			if (comboBox3.Items.Count > 0) comboBox3.SelectedIndex = ladcount / 2 - 1;
		}

		#region Component Designer generated code
		/// <summary>
		/// Sizes both grids and the window. It loads imageList1 from resources and adds empty 16x16
		/// bitmaps until there are 43 images, so each SetKeyName index from 0 to 42 exists.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Editor));
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid2)).BeginInit();
			this.SuspendLayout();
			// 
			// dataGrid1
			// 
			this.dataGrid1.Size = new System.Drawing.Size(738, 348);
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
			// dataGrid2
			// 
			this.dataGrid2.Size = new System.Drawing.Size(738, 348);
			// 
			// Editor
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(738, 384);
			this.Name = "Editor";
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid2)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// If the block has no width row, it adds one with the default layout: i0=24, i1=48 and so
		/// on up to i19=48, i20 to i63=0, and i64=192. In that case the columns keep their style
		/// widths and ladcount is unchanged. Otherwise it applies the stored string widths to the
		/// columns and resets ladcount from them.
		/// </summary>
		protected void CreateColumnWidth()
		{
			DataView dv = (DataView)dataGrid1.DataSource;
			DataTable dt = dv.Table;
			DataView widthdv = new DataView(dt);
			widthdv.RowFilter = "Block = " + CurrBlock.ToString() + " AND Circuit = 0 AND Number = -1000";

			int newladcount = 0;
			int width = 0;
			DataGridTableStyle dgTableStyle = dataGrid1.TableStyles["Lad"];
			GridColumnStylesCollection colStyles = dgTableStyle.GridColumnStyles;

			if (widthdv.Count == 0)
			{
				DataRow dr = dt.NewRow();
				dr["Comment"] = "";
				dr["Block"] = CurrBlock;
				dr["Circuit"] = 0;
				dr["Number"] = -1000;
				for (int i = 0; i < maxlads + 1; i++)
				{
					if (i < ladcount)
					{
						if (i % 2 == 0)
						{
							width = ladwidth / 2;
						}
						else
						{
							width = ladwidth;
						}
					}
					else
					{
						if (i == maxlads) width = ladwidth * 4;
						else width = 0;
					}
					dr["i" + i.ToString()] = width.ToString();
					if (width > 0 && i < maxlads) newladcount = i;
				}
				dt.Rows.Add(dr);
			}
			else
			{
				for (int i = 0; i < maxlads + 1; i++)
				{
					width = Convert.ToInt32((string)widthdv[0]["i" + i.ToString()]);
					colStyles["i" + i.ToString()].Width = width;
					if (width > 0 && i < maxlads) newladcount = i;
				}
				ladcount = newladcount;
			}
		}

		/// <summary>
		/// Picks the column whose text sets header row height: 0 (i0) for the "Lad" table and 2
		/// (Label) for others. The local docname comes from the bound table, not the field.
		/// </summary>
		private int SpecialColumnNumber()
		{
			DataGrid dg = dataGrid1;

			DataView dv = (DataView)dg.DataSource;
			string docname = dv.Table.TableName;
			if (docname == "Lad") return 0;
			return 2;
		}

		public void AutoSizeWidth(int newwidth)
		{
		}

		/// <summary>
		/// Sizes rows in three steps. It first widens ladder columns to their stored widths (never
		/// narrowing them), then reaches the grid's internal row objects through reflection, then
		/// sets a height for each header row and for ladder row 0. Rows with Number above 0 are
		/// left as they are.
		/// </summary>
		public void AutoSizeGrid()
		{
			// calculate row heights
			DataGridColumnStyle textColumn = dataGrid1.TableStyles[1].GridColumnStyles[SpecialColumnNumber()];

			// получаем ширину колонок

			DataView dv = (DataView)dataGrid1.DataSource;
			if (dv.Table.TableName == "Lad")
			{
				DataView widthdv = new DataView(dv.Table);
				widthdv.RowFilter = "Block = " + CurrBlock.ToString() + " AND Circuit = 0 AND Number = -1000";

				if (widthdv.Count != 0)
				{
					DataRow tw = widthdv[0].Row;
					int colwidth;
					for (int i = 0; i < maxlads + 1; i++)
					{
						colwidth = Convert.ToInt32((string)tw["i" + i.ToString()]);
						int newwidth = dataGrid1.TableStyles[1].GridColumnStyles[i].Width;
						// Math.Max lets a column only grow here. Shrinking happens only in
						// CreateColumnWidth.
						dataGrid1.TableStyles[1].GridColumnStyles[i].Width = Math.Max(colwidth, newwidth);
					}
					tw = null;
				}
				widthdv = null;
			}
			int numRows = dv.Count;
			Graphics dc = Graphics.FromHwnd(dataGrid1.Handle);
			StringFormat format = new StringFormat(StringFormat.GenericDefault);
			SizeF sz;
			// начало
			MethodInfo mi = dataGrid1.GetType().GetMethod("get_DataGridRows", BindingFlags.NonPublic | BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.Public);
			Array gridrows = (Array)mi.Invoke(dataGrid1, null);
			ArrayList rows = new ArrayList();
			foreach (object o in gridrows)
			{
				if (o.ToString().EndsWith("DataGridRelationshipRow")) rows.Add(o);
			}
			Font fontBold = new Font(dataGrid1.Font, FontStyle.Bold);
			// окончание
			for (int i = 0; i < numRows; i++)
			{
				// A header row's height is its bold text measured at the wrap width held by the
				// field width, plus 8 px. For example, a measured height of 13.6 rounds to 14,
				// giving 22.
				if ((int)dv[i]["Number"] < 0)
				{
					string text = dataGrid1[i, SpecialColumnNumber()].ToString();
					sz = dc.MeasureString(text, fontBold, width, format);
					int newHeight = Convert.ToInt32(sz.Height);
					newHeight += 8;
					PropertyInfo pi = rows[i].GetType().GetProperty("Height");
					// пробуем менять высоту строк
					pi.SetValue(rows[i], newHeight, null);
				}
				else
				{
					if ((int)dv[i]["Number"] == 0 && docname.StartsWith("Lad"))
					{
						// conditional LADDER header row
						int newHeight = ladheight;
						string pron = dataGrid1[i, maxlads].ToString();

						// Takes the second and third characters of the i64 cell: "32" gives 64 px,
						// "33" gives 96 px, and anything else keeps 48. The text must be at least
						// three characters long for Substring.
						switch (pron.Substring(1, 2))
						{
							case "32":
								newHeight = 64;
								break;
							case "33":
								newHeight = 96;
								break;
						}
						PropertyInfo pi = rows[i].GetType().GetProperty("Height");
						pi.SetValue(rows[i], newHeight, null);
					}
				}
			}
			dc.Dispose();
		}

		public void SelectCircuit(int circ)
		{
			// Clamps to the last circuit, so with 5 circuits a request for 9 selects 4. Negative
			// values are not clamped.
			CurrCircuit = Math.Min(circ, Circuits - 1);
			curcircview.RowFilter = CurCircFilter();
		}

		public void ScrollToCircuit(int circ)
		{
			try
			{
				if (selectedrow != -1) dataGrid1.UnSelect(selectedrow);
			}
			catch
			{
				selectedrow = -1;
			}

			SelectCircuit(circ);
			DataView dv = (DataView)dataGrid1.DataSource;

			// Looks for row 0 of the circuit through the view's sort keys. If the circuit has no
			// row 0, nothing is selected.
			int rn = dv.Find(new object[] { CurrBlock, CurrCircuit, 0 });
			if (rn < 0) return;
			try
			{
				dataGrid1.CurrentCell = new DataGridCell(rn, 0);
				dataGrid1.Select(rn);
				selectedrow = rn;
			}
			catch
			{
			}
		}

		private void Delete_Click(object sender, EventArgs e)
		{
			DeleteSelected();
		}

		protected void DeleteSelected()
		{
			ArrayList selcircs = GetSelectedCircuits();
			Delete(selcircs);
			selcircs = null;
		}

		protected void ArrangeNumbers()
		{
			bool changed = false;
			// запоминаем изменения ТГ
			if (program != null)
			{
				if (chcircs == null)
				{
					chcircs = program.BlockChanges(CurrBlock);
					for (int i = 0; i < headerview.Count; i++) chcircs.Add(0);
				}
			}
			// рассчитываем размер
			if (changed) AutoSizeGrid();
		}

		/// <summary>
		/// Refuses to delete when only one circuit remains or when the list is empty. It walks the
		/// sorted list from the highest circuit down, so each lower number is still valid after the
		/// ones above it are renumbered. For example, deleting [1,3] from 0..4 removes 3 and
		/// renames 4 to 3, then removes 1 and renames 2 to 1 and 3 to 2.
		/// </summary>
		protected void Delete(ArrayList circs)  // удаление набора цепей из отображения таблицы
		{
			if (Circuits == 1) return;
			if (circs.Count == 0) return;
			dataGrid1.BeginInit();
			DataView dv = new DataView(datatable);
			int chfocus = Math.Max(CurrCircuit, 0);
			if (chfocus == Circuits - 1)
			{
				chfocus--;
			}
			CurrCircuit = (int)circs[0];
			for (int i = circs.Count - 1; i >= 0; i--)
			{
				int c = (int)circs[i];
				chcircs.RemoveAt(c);
				dv.RowFilter = "Block = " + CurrBlock.ToString() + " AND Circuit = " + c.ToString();
				int maxr = dv.Count;
				for (int j = 0; j < maxr; j++)
				{
					// Deletes from the last index down, because each deletion shrinks the filtered
					// view.
					dv.Delete(maxr - j - 1);
				}
				// headerview already excludes the deleted header here, so Count equals the old
				// highest circuit number, and the loop shifts every later circuit down by one.
				for (int j = c + 1; j <= headerview.Count; j++)
				{
					Rename(j, j - 1);
				}
				// зачищаем из комбо
				comboBox2.SelectedIndex = 0;
				// Removes the last combo item and resets the selection to "*", which matches the
				// count after the shift.
				comboBox2.Items.RemoveAt(comboBox2.Items.Count - 1);
				comboBox2.Update();

				Circuits--;
			}
			AutoSizeGrid();
			project.IsModified = true;
			dataGrid1.EndInit();
		}

		/// <summary>
		/// Returns the distinct circuit numbers of the selected content rows (Number &gt; -1),
		/// sorted ascending; Delete and Copy depend on that order.
		/// </summary>
		protected ArrayList GetSelectedCircuits()
		{
			ArrayList circs = new ArrayList();
			DataView dv = (DataView)dataGrid1.DataSource;
			int maxr = dv.Count, circ = -1;
			for (int i = 0; i < maxr; i++)
			{
				if (dataGrid1.IsSelected(i))
				{
					circ = (int)dv[i]["Circuit"];
					if (circs.IndexOf(circ) == -1)
					{
						if ((int)dv[i]["Number"] > -1)
						{
							circs.Add(circ);
						}
					}
				}
			}
			circs.Sort();
			return circs;
		}

		protected void CopySelected()
		{
			ArrayList selcircs = GetSelectedCircuits();
			Copy(selcircs);
			selcircs = null;
		}

		/// <summary>
		/// Replaces the program's clipboard table with the given circuits, headers included,
		/// renumbered 0..n-1 in list order. Copying circuits 2 and 5 stores them as 0 and 1.
		/// </summary>
		protected void Copy(ArrayList circs)
		{
			DataView dv = new DataView(datatable);
			program.circtable = datatable.Clone();
			program.circtablename = docname;
			program.circtable.Clear();
			program.canpaste = true;
			for (int i = 0; i < circs.Count; i++)
			{
				dv.RowFilter = "Block = " + CurrBlock.ToString() + " AND Circuit = " + ((int)circs[i]).ToString() + " AND Number > -1000";
				dv.Sort = "Number ASC";
				int maxr = dv.Count;
				for (int j = 0; j < maxr; j++)
				{
					// Imports the rows in Number order, because the view is sorted by Number.
					program.circtable.ImportRow(dv[j].Row);
				}
				DataView clv = new DataView(program.circtable); // правильный CurrBlock!!!!
				clv.RowFilter = "Block = " + CurrBlock.ToString() + " AND Circuit = " + ((int)circs[i]).ToString();
				dv.Sort = "Circuit,Number ASC";
				// Because the list is ascending, the new number i never exceeds the old one, so
				// renumbering cannot merge with an earlier copied circuit. It iterates backward
				// because each changed row leaves clv's filter.
				for (int j = 0; j < maxr; j++)
				{
					clv[maxr - j - 1]["Circuit"] = i;
				}
			}
			program.canpaste = true;
		}

		protected void CutSelected()
		{
			CopySelected();
			DeleteSelected();
		}

		/// <summary>
		/// Pastes only clipboard rows copied from a table of the same name. Clipboard circuits are
		/// inserted at c1 from the last to the first, so each insert pushes the earlier ones down.
		/// For example, clipboard circuits 0 and 1 pasted at 2 end up as 2 and 3, and the old
		/// circuit 2 becomes 4.
		/// </summary>
		protected void Paste(int c1)
		{
			if (program.circtablename != docname) return;
			int chfocus = c1;

			ArrayList selcircs = GetSelectedCircuits();

			selcircs = new ArrayList();
			DataView pv = new DataView(program.circtable);
			pv.Sort = "Circuit,Number ASC";
			int maxr = pv.Count;

			int lastch = -1;
			for (int i = 0; i < maxr; i++)     // составляем список цепей, которые будем добавлять
			{
				lastch = (int)pv[i]["Circuit"];
				if (selcircs.IndexOf(lastch) == -1)
				{
					selcircs.Add(lastch);
				}
			}
			DataTable dt = program.circtable.Clone();
			for (int c = selcircs.Count - 1; c >= 0; c--)
			{
				chcircs.Insert(chfocus, 1);
				// Renames from the top down so that moving circuit i to i+1 never lands on a
				// circuit that has not moved yet.
				for (int i = Circuits - 1; i >= chfocus; i--)
				{
					Rename(i, i + 1);           //  добавляем номер цепи для каждого ряда
				}
				// Uses the loop index as the clipboard circuit number, which matches the 0..n-1
				// numbering Copy produces.
				pv.RowFilter = "Circuit = " + c.ToString();		// выбираем строки по ТГ цепи
				int maxj = pv.Count;
				for (int j = 0; j < maxj; j++)
				{
					// Each row passes through the scratch table so that its Circuit and Block can
					// be changed before it is imported into the document table.
					dt.Clear();
					dt.ImportRow(pv[j].Row);
					dt.Rows[0]["Circuit"] = chfocus;				// переходим к текущей цепи
					dt.Rows[0]["Block"] = CurrBlock;				// и в текущий блок
					dataset.Tables[docname].ImportRow(dt.Rows[0]);	// импортируем строки в свой DataSet
				}
				Circuits++;		// добавили цепь
				comboBox2.Items.Add(Circuits.ToString());
				comboBox2.Update();
			}
			AutoSizeGrid();
			project.IsModified = true;
		}

		/// <summary>
		/// Moves every row of a circuit in the current block to newcirc. It iterates backward
		/// because changed rows drop out of the filter. newcirc should be empty, or the two
		/// circuits' rows are merged.
		/// </summary>
		protected void Rename(int circ, int newcirc)
		{
			DataView dv = new DataView(datatable);
			dv.RowFilter = "Block = " + CurrBlock.ToString() + " AND Circuit = " + circ.ToString();
			int maxr = dv.Count;
			for (int i = maxr - 1; i >= 0; i--)
			{
				dv[i]["Circuit"] = newcirc;
			}
		}

		/// <summary>
		/// Builds a new circuit from circuit 0 as a template while keeping the user's clipboard. It
		/// saves undo state and stores the clipboard, copies circuit 0, and keeps only its first
		/// two rows by Number. It clears i0 of the first row, fills all contact cells of the second
		/// row, pastes the result at circ, restores the clipboard and marks the editor changed.
		/// Circuit 0 must have at least two rows, because dv[1] is used.
		/// </summary>
		protected void InsNew(int circ)
		{
			PrepUndo();
			DataTable clipboard = program.circtable.Copy();
			string clipname = program.circtablename;
			ArrayList newcirc = new ArrayList();
			newcirc.Add(0);
			// Copy also sets circtablename to docname, so Paste's table-name check passes.
			Copy(newcirc);
			DataView dv = new DataView(program.circtable);
			dv.Sort = "Number";
			if (dv.Count > 0)
			{
				dv[0]["i0"] = "";                                                    // перв ряд строк
				for (int i = 0; i < maxlads + 1; i++)
				{
					dv[1]["i" + i.ToString()] = "%05     ";     // второй ряд строк
				}
				// теперь удаляем все остальные строки
				for (int i = dv.Count - 1; i > 1; i--)
				{
					dv[i].Delete();
				}
				Paste(circ);
				CurrCircuit = circ;
				program.circtable = clipboard;
				program.circtablename = clipname;
				EditorChanged();
			}
		}

		/// <summary>
		/// Must run before CreateDataGridStyle and EditorLayout, which use project and instance.
		/// </summary>
		public void SetParent(ProjectExplorer prj)
		{
			project = prj;
			instance = prj.GetParent();
		}

		/// <summary>
		/// Registers the block with the project under the name "Block" plus the old count, raises
		/// Blocks so that NewCircuit no longer recurses, then builds its first circuit.
		/// </summary>
		private void NewBlock()
		{
			DataView dv = (DataView)dataGrid1.DataSource;
			DataTable dt = dv.Table;
			// ссылка на менеджер проекта обязательна!
			project.AddProgramBlock("Block" + Blocks.ToString(), dt.TableName, "новый блок...");
			Blocks++;
			NewBlock(CurrBlock);
			EditorChanged();
		}

		private void NewBlock(int blk)
		{
			Circuits = 0;
			CurrBlock = blk;
			// мултисовместимый НовыйБлок
			NewCircuit();
		}

		/// <summary>
		/// Queues a token such as "3-0" (circuit and context ID) on a synchronized wrapper of
		/// edqueue, then polls every 100 ms until that token is at the head. Each call must be
		/// paired with FinishTurn, which removes the head; otherwise later callers wait forever.
		/// Two callers with the same circuit and context produce the same token.
		/// </summary>
		private void IsMyTurn(int circuit)
		{
			int ctxid = System.Threading.Thread.CurrentContext.ContextID;
			Queue mqueue = Queue.Synchronized(edqueue);
			string send = String.Format("{0}-{1}", circuit, ctxid);
			mqueue.Enqueue(send);
			string curr = "";
			while (true)
			{
				curr = (string)mqueue.Peek();
				if (curr == send) return; else { System.Threading.Thread.Sleep(100); };
			}
		}

		private void FinishTurn()
		{
			Queue mqueue = Queue.Synchronized(edqueue);
			mqueue.Dequeue();
		}

		/// <summary>
		/// When nLine is -1, the new row takes the next number after the circuit's highest one. For
		/// example, rows 0, 1 and 2 give 3, a circuit holding only its -999 header gives -998, and
		/// an empty circuit gives 0. Any other nLine is used as given. The grid is resized after
		/// every added row.
		/// </summary>
		protected void dataTableAddRow(DataTable dt, int nBlk, int nCirc, int nLine)
		{
			DataView dvs = new DataView(dt);

			dvs.RowFilter = "Block = " + nBlk.ToString() + " AND Circuit = " + nCirc.ToString();
			dvs.Sort = "Block,Circuit,Number";

			DataRow dr = dt.NewRow();
			dr["Comment"] = "";
			dr["Block"] = nBlk;
			dr["Circuit"] = nCirc;
			if (nLine != -1) dr["Number"] = nLine; else
			{
				if (dvs.Count > 0) dr["Number"] = 1 + (int)dvs[dvs.Count - 1]["Number"]; else dr["Number"] = 0;
			}
			dt.Rows.Add(dr);
			AutoSizeGrid();
		}

		protected void NewCircuit()
		{
			DataTable dt = ((DataView)dataGrid1.DataSource).Table;
			DataView curchview = new DataView(dt);
			project.IsModified = true;
			if (Blocks == CurrBlock)
			{
				NewBlock();
			}
			else
			{
				// The new circuit takes the number Circuits (before the increment) and a chcircs
				// entry of 1, so the paint handler marks it as changed.
				chcircs.Add(1);
				Circuits++;
				CurrCircuit = Circuits - 1;

				IsMyTurn(CurrCircuit);

				dataTableAddRow(dt, CurrBlock, CurrCircuit, -999);

				// curchview has no Sort, so rows appear in insertion order: [0] is the -999 header
				// just added and [1] is the row 0 added next.
				curchview.RowFilter = "Block = " + CurrBlock.ToString() + " AND Circuit = " + CurrCircuit.ToString() + " AND Number > -1000";

				if (dt.TableName == "Stl")
				{
					curchview[0]["Label"] = "";
				}
				else    // nLadderFormat
				{
					curchview[0]["i0"] = "";
				}
				dataTableAddRow(dt, CurrBlock, CurrCircuit, 0);

				if (dt.TableName != "Stl")   // nLadderFormat: очищаем поля ввода
				{
					// Fills all 65 contact cells, i0 to i64, of the new row 0 with the same text.
					for (int i = 0; i <= maxlads; i++) curchview[1]["i" + i.ToString()] = "%05    ";
					// If the project's comment mode equals "Полный", the selection starts on row
					// 1; otherwise it starts on row 0.
					if (project.prjprop.РежимКомментариевЦепей == "Полный")
					{
						srow = erow = 1;
					}
					else
					{
						srow = erow = 0;
					}
					// последний ряд
					scol = ecol = 0;
				}
				curchview.RowFilter = "Block = " + CurrBlock.ToString() + " AND Number > -1000";
				FinishTurn();

				comboBox2.Items.Add(CurrCircuit.ToString());
				comboBox2.SelectedIndex = 0;
				// For the first circuit of a block, BlockChanged rebuilds the view filter, the
				// count and the combo from the rows themselves.
				if (Circuits == 1)   // впервые вызвали - для правильного отображения пустых блоков
				{
					BlockChanged();
				}
				else
				{
					CircuitChanged();
				}
			}
		}

		private void BlockChanged()
		{
			DataView dv = (DataView)dataGrid1.DataSource;
			dv.RowFilter = "Block = " + CurrBlock.ToString() + " AND Number > -1000";
			Circuits = 0;
			// просматриваем последний ряд по номеру цепи
			if (dv.Count > 0)
			{
				// The view is sorted by Block, Circuit, Number, so the last row carries the
				// highest circuit. A last circuit of 4 gives 5 circuits.
				Circuits = 1 + (int)dv[dv.Count - 1]["Circuit"];
			}
			CurrCircuit = 0;
			comboBox2.BeginUpdate();
			comboBox2.Items.Clear();
			comboBox2.Items.Add("*");
			for (int i = 0; i < Circuits; i++)
			{
				comboBox2.Items.Add(i.ToString());
			}
			comboBox2.EndUpdate();
			comboBox2.Enabled = true;
		}

		private void CircuitChanged()
		{
		}

		private void comboBox1_SelectedValueChanged(object sender, EventArgs e)
		{
			BlockChanged();
		}

		private void comboBox2_SelectedValueChanged(object sender, EventArgs e)
		{
			// Index 0 ("*") and index 1 both select circuit 0.
			CurrCircuit = Math.Max(0, comboBox2.SelectedIndex - 1);
			CircuitChanged();
		}

		public void PanelMessage(string txt)
		{
			// panel1 is set in EditorLayout, which must run first.
			panel1.Text = txt;
		}

		private void dataGrid1_Resize(object sender, EventArgs e)
		{
		}

		private void dataGrid1_Scroll(object sender, EventArgs e)
		{
			timer1.Start();
		}

		private void dataGrid1_MouseDown(object sender, MouseEventArgs e)
		{
			// определяем нажатие по RowHeader и устанавливаем в нем комментарий
			rowheaderselected = false;
			DataGrid.HitTestInfo ht = dataGrid1.HitTest(e.X, e.Y);
			DataView dvc = (DataView)dataGrid1.DataSource;
			DataTable dca = dvc.Table;
			int row = dataGrid1.HitTest(e.X, e.Y).Row;
			int column = dataGrid1.HitTest(e.X, e.Y).Column;
			// Clicking a cell below the last row adds a row to the current circuit before
			// selecting it; the new row then sits at the clicked index. Both circuit views are
			// refiltered to the circuit that was clicked.
			if (ht.Type == DataGrid.HitTestType.Cell)
			{
				if (row > dvc.Count - 1) dataTableAddRow(dca, CurrBlock, CurrCircuit, -1);
				for (int i = 0; i < dvc.Count; i++) dataGrid1.UnSelect(i);	// Mono снимает выделение строк по щелчку, только если ячейка не текущая
				dataGrid1.CurrentCell = new DataGridCell(row, column);
				CurrCircuit = (int)dvc[row]["Circuit"];
				string filter = "Block = " + CurrBlock.ToString() + " AND Circuit = " + CurrCircuit.ToString() + " AND Number > -1";
				undoview.RowFilter = filter;
				curcircview.RowFilter = filter;
			}
			if (ht.Type == DataGrid.HitTestType.RowHeader)
			{
				// Clicks on a row header past the last row are ignored; a hit on a real row
				// selects that row's circuit and sets rowheaderselected.
				if (row > dvc.Count - 1) return;
				dataGrid1.CurrentCell = new DataGridCell(row, 0);
				CurrCircuit = (int)dvc[row]["Circuit"];
				string filter = "Block = " + CurrBlock.ToString() + " AND Circuit = " + CurrCircuit.ToString() + " AND Number > -1";
				undoview.RowFilter = filter;
				curcircview.RowFilter = filter;
				rowheaderselected = true;
			}
			dataGrid1.CaptionText = "Цепь " + CurrCircuit.ToString();
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			// Stops the timer first so that the resize runs once per start.
			timer1.Stop();
			AutoSizeGrid();
		}

		/// <summary>
		/// Adds a row to the current cell's circuit, numbered one above the current row; existing
		/// rows keep their numbers. The finally block releases the queue turn even if reading the
		/// current row throws.
		/// </summary>
		public void AddRow()
		{
			IsMyTurn(CurrCircuit);
			try
			{
				DataView dv = (DataView)dataGrid1.DataSource;
				DataTable dt = dv.Table;
				int row = dataGrid1.CurrentCell.RowNumber;	// информация о текущей ячейке в порядке строк дата таблицы
				int column = dataGrid1.CurrentCell.ColumnNumber;
				int block = (int)dv[row]["Block"];
				int circuit = (int)dv[row]["Circuit"];
				int line = 1 + (int)dv[row]["Number"];

				DataRow dr = dt.NewRow();
				dr["Comment"] = "";
				dr["Block"] = block;
				dr["Circuit"] = circuit;
				dr["Number"] = line;
				dt.Rows.Add(dr);
			}
			finally
			{
				FinishTurn();
			}
			AutoSizeGrid();
		}

		/// <summary>
		/// Shifts every row of the circuit numbered at or above the insert point up by one, then
		/// adds the new row there. For example, with rows 0 to 3 and the cursor on row 1, rows 3
		/// and 2 become 4 and 3 and the new row gets 2. The DESC sort walks from the top and stops
		/// at the first lower number.
		/// </summary>
		public void InsertRow()
		{
			IsMyTurn(CurrCircuit);
			try
			{
				DataView dv = (DataView)dataGrid1.DataSource;
				DataTable dt = dv.Table;
				int row = dataGrid1.CurrentCell.RowNumber;	// информация о текущей ячейке в порядке строк дата таблицы
				int column = dataGrid1.CurrentCell.ColumnNumber;
				int block = (int)dv[row]["Block"];
				int circuit = (int)dv[row]["Circuit"];
				int line = 1 + (int)dv[row]["Number"];

				DataRow dr = dt.NewRow();
				dr["Comment"] = "";
				dr["Block"] = block;
				dr["Circuit"] = circuit;
				dr["Number"] = line;

				DataView dve = new DataView(dt);
				dve.RowFilter = "Block = " + block.ToString() + " AND Circuit = " + circuit.ToString();
				dve.Sort = "Circuit,Number DESC";
				int rn;
				for (int i = 0; i < dve.Count; i++)
				{
					rn = (int)dve[i]["Number"];
					if (line <= rn)
					{
						DataRowView rv = dve[i];
						rv.BeginEdit();
						rv["Number"] = rn + 1;
						rv.EndEdit();
					}
					else break;
				}
				dt.Rows.Add(dr);
			}
			finally
			{
				FinishTurn();
			}
			AutoSizeGrid();
		}

		private void dataGrid1_KeyDown(object sender, KeyEventArgs e)
		{
		}

		private void toolBar1_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			switch (toolBar1.Buttons.IndexOf(e.Button))
			{
				case 0: // new circuit
					break;
				case 1: // insert circuit
					break;
			}
		}

		public void EdLayout()
		{
			// Growing the height by one pixel forces the window to lay out again.
			this.Size = new Size(this.Size.Width, this.Size.Height + 1);
		}

		private void Editor_Layout(object sender, LayoutEventArgs e)
		{
			// Each Layout event enlarges the window by one pixel in both directions and repaints
			// it.
			this.Size = new Size(this.Size.Width + 1, this.Size.Height + 1);
			Refresh();
		}

		private void Editor_Enter(object sender, EventArgs e)
		{
			program.CurrentDoc = this.Text;
			program.SetCurrentBlock(CurrBlock);
			string blktyp = program.BlockType(CurrBlock);
			// Editing is allowed only while the program reports this editor's table name as the
			// block's type; otherwise the grid and toolbar are disabled and a read-only caption is
			// shown.
			if (blktyp == docname)
			{
				dataGrid1.CaptionText = "";
				toolBar1.Enabled = true;
				dataGrid1.Enabled = true;
			}
			else
			{
				dataGrid1.CaptionText = "Только чтение. Текущее представление блока изменено.";
				dataGrid1.Enabled = false;
				toolBar1.Enabled = false;
			}
		}
		public void RefreshDG()
		{
			dataGrid1.Refresh();
			// Blocks the calling thread for two seconds after the repaint.
			System.Threading.Thread.Sleep(2000);
		}

		/// <summary>
		/// Draws "circuit.number" labels, such as "2.5", into the row header of each visible
		/// content row. It starts at TopRow and stops at the grid bottom or the last row. For
		/// ladder editors, rows between LadEditor's rowfrom and rowto also get a 3-px bar: orange
		/// when debug is set, otherwise green when the circuit's chcircs entry is nonzero.
		/// </summary>
		private void dataGrid1_Paint(object sender, PaintEventArgs e)
		{
			if (e.ClipRectangle == Rectangle.Empty) return;

			Rectangle rc = new Rectangle(e.ClipRectangle.Location, e.ClipRectangle.Size);

			// A clip exactly 40 px wide, the row header width, is not drawn.
			if (rc.Width == 40) return;

			int firstrow = TopRow();
			if (firstrow < 0) return;
			// перед этим необходимо определить первую отображенную строку, иначе Click() не вычислит эту позицию
			int r_height = dataGrid1.GetCellBounds(firstrow, 0).Height + 1;
			int r_top = dataGrid1.GetCellBounds(firstrow, 0).Top + 2;

			int number = 0;
			int circuit = 0;
			Rectangle crect;
			string cell;
			Font cfont = dataGrid1.Font;
			Brush cbrush = new SolidBrush(Color.DimGray);
			StringFormat format = new StringFormat(StringFormat.GenericTypographic);
			format.Alignment = StringAlignment.Center;

			CurrencyManager cm = (CurrencyManager)this.BindingContext[dataGrid1.DataSource, dataGrid1.DataMember];
			DataView dataview = (DataView)dataGrid1.DataSource;
			DataView undoview = new DataView(undotable);
			int ssrow = -1;
			int eerow = -1;
			bool db = false;
			if (docname.ToLower().StartsWith("lad"))
			{
				LadEditor le = (LadEditor)this;
				ssrow = le.rowfrom;
				eerow = le.rowto;
				db = le.debug;
			}

			while (r_top < dataGrid1.Height - r_height && firstrow < cm.Count)
			{
				number = (int)dataview[firstrow]["Number"];
				circuit = (int)dataview[firstrow]["Circuit"];
				crect = dataGrid1.GetCellBounds(firstrow, 0);
				r_height = crect.Height + 1;
				if (crect.IntersectsWith(rc))
				{
					int offset = crect.Left;
					// Moves the cell rectangle to x = 0 and narrows it to the row header width, so
					// the label lands in the header.
					crect.Offset(-offset, 0);
					crect.Width = rowheaderwidth;
					if (number >= 0)
					{
						cell = string.Format("{0}.{1}", circuit, number);
						if (firstrow >= ssrow && firstrow <= eerow)
						{
							Rectangle cr = crect;
							cr.Width = 3;
							cr.Offset(1, 0);
							if (db)
							{
								e.Graphics.FillRectangle(Brushes.Orange, cr);
							}
							else
							{
								if ((int)chcircs[circuit] != 0) e.Graphics.FillRectangle(Brushes.LimeGreen, cr);
							}
						}
						e.Graphics.DrawString(cell, cfont, cbrush, crect, format);
					}
				}
				r_top += r_height;
				firstrow += 1; // можно заменить - только верно вычислять последний ряд
			}
		}

		/// <summary>
		/// Takes the row under the point (100, 50) in the grid as the first visible row, or -1 when
		/// that point is not over a cell.
		/// </summary>
		private int TopRow()
		{
			DataGrid.HitTestInfo ht = dataGrid1.HitTest(new Point(100, 50));
			if (ht.Type == DataGrid.HitTestType.Cell)
			{
				return ht.Row;
			}
			return -1;
		}
	}
}
