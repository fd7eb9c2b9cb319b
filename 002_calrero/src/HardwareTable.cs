/*
 * Provides a hardware input/output configuration editor built on two data grids. OctalNumBox is a
 * grid column that paints integers in a chosen radix and edits them through one TextBox overlaid
 * on the active cell; Commit parses the text back and passes the new and previous values to a
 * validation delegate. HardwareTable binds its upper grid to the slot rows of the "Hardware" table
 * and its lower grid to the "Hdwspec" contact rows of the clicked slot. Dropping a module name on
 * a slot replaces that slot's contacts with the ones listed in the "Modulespec" catalog. SetData
 * must run after the three tables exist, and SlotsNumber must run before the other Slot methods,
 * which read the view it builds.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Runtime.Remoting;
using Compress;


namespace calrero
{
	/// <summary>
	/// DataGridTextBoxColumn intended to editing of values 
	/// presented in octal or any other base
	public class OctalNumBox : DataGridTextBoxColumn 
	{
		private int specColumnNumber = 0;
		/// <summary>
		/// Marks that no row is being edited; StopEditing resets currow to it and
		/// datagrid_MouseMove tests against it.
		/// </summary>
		private const int defaultrow = -1;
		private DataGrid datagrid;
		private Font font;
		/// <summary>
		/// The one editor shared by every row of this column; it stays hidden until Edit places it
		/// over a cell, and SetDataGridInColumn adds it to the grid's controls.
		/// </summary>
		private TextBox textBox = new TextBox();
		/// <summary>
		/// Row whose value is currently in textBox; Commit writes only this row and Edit does
		/// nothing when asked for it again.
		/// </summary>
		private int currow;
		/// <summary>
		/// Radix used for both display (Convert.ToString) and parsing (Convert.ToInt32); these
		/// accept only 2, 8, 10 or 16, so any other value makes Paint draw in red and Commit keep
		/// the old value.
		/// </summary>
		private int cbase = 8;
		private bool colorize = true;
		private StringFormat sf;
		/// <summary>
		/// Cell bounds grown by 8 pixels on each side; the edit is abandoned once the mouse leaves
		/// this area.
		/// </summary>
		private Rectangle cellrect;
		protected ValidateNumberDelegate validateNumberDelegate;
		/// <summary>
		/// Set by grid scrolling and cleared by a mouse press on the grid; while it is true, Edit
		/// opens no editor.
		/// </summary>
		protected bool scrolled = false;


		/// <param name="vnd">Method that takes two arguments: index and value of the cell</param>
		public OctalNumBox(ValidateNumberDelegate vnd) 
		{
			textBox.Visible = false;
			textBox.Multiline = true;
			textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;

			sf = new StringFormat(StringFormat.GenericTypographic);
			sf.Alignment = StringAlignment.Center;
			
			validateNumberDelegate = vnd;
		}

		/// <summary>
		/// Same as the one-argument constructor, but the radix is cb and no range colours are used;
		/// with cb 16, the value 255 shows and edits as "ff".
		/// </summary>
		public OctalNumBox(ValidateNumberDelegate vnd, int cb) 
		{
			cbase = cb;
			colorize = false;
			
			textBox.Visible = false;
			textBox.Multiline = true;
			textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;

			sf = new StringFormat(StringFormat.GenericTypographic);
			sf.Alignment = StringAlignment.Center;
			
			validateNumberDelegate = vnd;
		}
		
		/// <summary>
		/// Remembers the grid and its font, subscribes to its scroll, binding, mouse-move and
		/// mouse-down events, and moves textBox into the grid's controls so the editor is drawn
		/// over the cells.
		/// </summary>
		protected override void 
			SetDataGridInColumn(DataGrid value)
		{
			if(value == null) return; // Mono hands no grid before the table style is on one
			datagrid = value;
			base.SetDataGridInColumn(value);

			font = datagrid.Font;
			datagrid.Scroll+=new EventHandler(datagrid_Scroll);
			datagrid.BindingContextChanged+=new EventHandler(datagrid_BindingContextChanged);

			// Detaches the editor from any previous parent before it is added to this grid.
			if(textBox.Parent!=null)
				textBox.Parent = null;
			if(value!=null)
				value.Controls.Add(textBox);

			datagrid.MouseMove += new MouseEventHandler(datagrid_MouseMove);
			datagrid.Scroll+=new EventHandler(datagrid_Scroll);
			datagrid.MouseDown += new MouseEventHandler(datagrid_MouseDown);

		}

		/// <summary>
		/// Scrolling moves cells out from under the overlay, so an edit in progress is dropped
		/// without a commit.
		/// </summary>
		private void datagrid_Scroll(object sender,EventArgs e)
		{
			scrolled = true;
			if(currow!=-1)
				Abort(currow);
		}
		private void datagrid_BindingContextChanged(object sender,EventArgs e)
		{
			Abort(currow);
		}
		private void datagrid_MouseDown(object sender,MouseEventArgs e)
		{
			scrolled = false;
		}

		/// <summary>
		/// Tells the base column that editing has begun, which makes the grid call Commit when the
		/// cell is left; textBox_KeyDown calls this for every key except Escape.
		/// </summary>
		public void DataIsChanged()
		{
			base.ColumnStartedEditing(datagrid);
		}

		/// <summary>
		/// Stops editing of currenr row (if any), and resets current row in an object
		public void StopEditing()
		{
			textBox.KeyDown -= new KeyEventHandler(textBox_KeyDown);

			textBox.Bounds = Rectangle.Empty;
			currow = defaultrow;
		}
		
		/// <summary>
		/// Only the editor state is reset; the text typed so far is discarded.
		/// </summary>
		protected override void 
			Abort(int Rownum)
		{
			StopEditing();
		}
		
		/// <summary>
		/// Always returns true, so the grid never holds focus in the cell: unparsable text, an
		/// unchanged value or a refusal from the validator all leave the stored value as it was.
		/// Example with radix 8: text "17" parses to 15; if the cell already held 15 nothing
		/// happens, otherwise the delegate decides.
		/// </summary>
		protected override bool 
			Commit(CurrencyManager source, int rownum)
		{
			if (currow != rownum) return true;

			//Get a previuos value
			int initval = -1;
			// initval stays -1 when the stored value cannot be cast to int.
			try {
				initval = (int)GetColumnValueAtRow(source,rownum);
			}
			catch {
			}
			
			//Try to convert new value of the cell
			//to integer with respective base
			int val = -1;
			try {
				val = Convert.ToInt32(textBox.Text, cbase);
				if (val == initval) return true;
				if (validateNumberDelegate(val, initval)) SetColumnValueAtRow(source, rownum, val);
				return true;
			}
			catch {
				return true;
			}
		}
		
		/// <summary>
		/// Opens the editor only when the grid has not scrolled since the last mouse press, the
		/// cell is visible and the row is not already being edited. The value is shown in the
		/// column's radix, or as "?" if that conversion throws.
		/// </summary>
		protected override void 
			Edit(CurrencyManager source, int rownum,
			Rectangle bounds, bool ReadOnly, string InstantText, bool CellIsVisible)
		{

                        if (scrolled)
                                return;
			if (!CellIsVisible)
				return;
			if (rownum == currow)
				return;
			currow=rownum;

			int v = (int)GetColumnValueAtRow(source,rownum);
			string txt = "?";
			try {
				txt = Convert.ToString(v, cbase);
			}
			catch {}
			textBox.Text = txt;
			
			// Insets the editor by one pixel on each side so the cell's grid lines stay visible:
			// bounds (10,20,50,16) give (11,21,48,14).
			Rectangle vr = bounds;
			vr.Offset(1,1);
			vr.Width-=2;
			vr.Height-=2;
			
			// A read-only cell still shows the editor, but disabled.
			textBox.Enabled = !ReadOnly;
			textBox.Bounds = vr;
			textBox.Visible = true;
			
			textBox.Focus();
			textBox.SelectAll();
			// Hooked here and unhooked in StopEditing.
			textBox.KeyDown += new KeyEventHandler(textBox_KeyDown);
			
			// For bounds (10,20,50,16) this gives (2,12,66,32), the area the mouse may move in
			// without aborting.
			cellrect = new Rectangle(bounds.X-8, bounds.Y-8,
				bounds.Width + 16, bounds.Height + 16);
		}
		
		/// <summary>
		/// Returns the cached index when it is not -1; otherwise looks up the grid's table style by
		/// the name of the bound DataView's table, finds the first column mapped to "Number", and
		/// caches its position.
		/// </summary>
		private int SpecialColumnNumber()
		{
			if (specColumnNumber != -1) return specColumnNumber;
			string tablestyle = ((DataView)datagrid.DataSource).Table.TableName;
			string colName;
			for (int i = 0; i < datagrid.TableStyles[tablestyle].GridColumnStyles.Count; i++ )
			{
				colName = datagrid.TableStyles[tablestyle].GridColumnStyles[i].MappingName;
				if (colName == "Number")
				{
					specColumnNumber = i;
					break;
				}
			}
			return specColumnNumber;
		}
		
		/// <summary>
		/// Draws the value in the column's radix. With colouring on, values below 1024 are dark
		/// green, 1024 to 2047 midnight blue, and 2048 or more olive; e.g. 1500 in octal is "2734"
		/// in midnight blue. If the radix conversion throws, the decimal text from the line before
		/// is drawn in red.
		/// </summary>
		protected override void
			Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum,
			Brush BackBrush, Brush ForeBrush, bool AlignToRight)
		{
			Brush colorBrush = Brushes.Black;
			string text = "";
			int value = (int)GetColumnValueAtRow(Source, RowNum);
			text = value.ToString();
			try {
				text = Convert.ToString(value, cbase);
				if (colorize)
				{
					if (value < 1024)
					{
						colorBrush = Brushes.DarkGreen;
					}
					else
					{
						if (value < 2048)
						{
							colorBrush = Brushes.MidnightBlue;
						}
						else
						{
							colorBrush = Brushes.Olive;
						}
					}
				}
			}
			catch {
				colorBrush = Brushes.Red;
			}
			g.FillRectangle(BackBrush, Bounds);
			Rectangle Rtext = Bounds;
			// Text is drawn two pixels below the cell's top edge.
			Rtext.Offset(0,2);
			g.DrawString(text, font, colorBrush, Rtext);
		}

		/// <summary>
		/// Escape cancels the edit; every other key marks the column as edited so the grid will
		/// commit it.
		/// </summary>
		private void textBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyData == System.Windows.Forms.Keys.Escape)
			{
				StopEditing();
			}
			else
				DataIsChanged();
		}

		/// <summary>
		/// The currow test stops repeated aborts while the mouse keeps moving outside the cell.
		/// </summary>
		private void datagrid_MouseMove(object sender, MouseEventArgs e)
		{
			if (!cellrect.Contains(e.X, e.Y))
			{
				if (currow != defaultrow)
				{
					Abort(currow);
				}
			}
		}
	}

	/// <summary>
	/// Dockable form with two grids: dataGrid1 lists rack slots from "Hardware", and dataGrid2
	/// lists the "Hdwspec" contacts of the slot clicked in dataGrid1.
	/// </summary>
	public class HardwareTable : ServiceGrid
	{

		/// <summary>
		/// Number of slot rows the selected rack needs, taken from the "Size" column of its Modules
		/// row.
		/// </summary>
		private int racksize = 0;
		private ProjectExplorer project;

		private ToolBarButton tbNew = new ToolBarButton();
		private ToolBarButton  tbLoad = new ToolBarButton();
		private ToolBarButton tbSave= new ToolBarButton();
		private ToolBarButton tbUse= new ToolBarButton();
		/// <summary>
		/// Lists Modules rows of Type 0 by Name; its selected index is saved as Rackid in
		/// Hdwsettings.
		/// </summary>
		protected System.Windows.Forms.ComboBox comboBox1 = new ComboBox();
		protected System.Windows.Forms.Label Label1 = new Label();
		protected System.Windows.Forms.Button button1 = new Button();

		private OpenFileDialog openFileDialog1;
		private SaveFileDialog saveFileDialog1;

		///<summary> Dataset that constraints module information</summary>
		private DataSet dataset;
		///<summary> Dataset that constraints modules</summary>
		private DataSet hdataset;

		///<summary> View of a module related to the rack selected</summary>
		private DataView dataview;
		///<summary> View of a contact related to the module selected</summary>
		private DataView childview;
		///<summary> View of a dataset's options</summary>
		private DataView dvsettings;
		/// <summary>
		/// Built by SlotsNumber; SlotBaseAddress, SlotType and SlotBaseSize index into it by
		/// position.
		/// </summary>
		private DataView slotview;

		/// <summary>
		/// Mirrors the UseConf column of Hdwsettings and the pushed state of tbUse.
		/// </summary>
		private bool useconf = false;

		/// <summary>
		/// Buttons are added in the order New, Load, Save, Use, and tb_ButtonClick dispatches on
		/// that index, so the order must match its cases. The combo box is placed by hand at x 110
		/// inside the toolbar.
		/// </summary>
		public HardwareTable(ProjectExplorer p)
		{
			project = p;
			Text = "Аппаратура";

			this.dataGrid1.CaptionText = "Настройка ввода-вывода";
			
			ToolBar tb = this.toolBar1;
			tb.ButtonSize = new Size(14,14);
			tbNew.ToolTipText = "Новая конфигурация";
			tbNew.ImageIndex = 32;
			tbLoad.ToolTipText = "Загрузить конфигурацию";
			tbLoad.ImageIndex = 33;
			tbSave.ToolTipText = "Сохранить конфигурацию";
			tbSave.ImageIndex = 34;
			tbUse.ToolTipText = "Применить конфигурацию";
			tbUse.Style = ToolBarButtonStyle.ToggleButton;
			tbUse.ImageIndex = 21;
			
			tb.Buttons.Add(tbNew);
			tb.Buttons.Add(tbLoad);
			tb.Buttons.Add (tbSave);
			tb.Buttons.Add(tbUse);
			
			Label1.Text = "Блок";
			Label1.Dock = DockStyle.Right;
			Label1.Width = 32;
			Label1.TextAlign = ContentAlignment.MiddleRight;
			comboBox1.Dock = DockStyle.None;
			comboBox1.Left = 110;
			comboBox1.Width = 50;
			
			tb.Controls.Add(Label1);
			tb.Controls.Add(comboBox1);
			
			tb.Visible = true;
			tb.ButtonClick+=new ToolBarButtonClickEventHandler(tb_ButtonClick);

			dataGrid1.Dock = DockStyle.Top;
			dataGrid1.Height = 100;
			this.splitter1.Visible = true;

			this.dataGrid2.CaptionText ="Контакты ввода-вывода";
			dataGrid2.Visible = true;

			SetDropEvents();
			
			openFileDialog1 = new OpenFileDialog();
			openFileDialog1.Filter = "Datasets (*.dataset)|*.dataset";
			openFileDialog1.Title = "Загрузить конфигурацию";

			saveFileDialog1 = new SaveFileDialog();
			saveFileDialog1.Filter = "Datasets (*.dataset)|*.dataset";
			saveFileDialog1.Title = "Сохранить конфигурацию";

			this.ShowHint = WeifenLuo.WinFormsUI.DockState.DockLeft;
		}

		public bool UseHardwareConfig()
		{
			return useconf;
		}

		/// <summary>
		/// For each slot with HType 2, parses its Address text as octal and gives each of its
		/// contacts the absolute Address base + Contact, writes that address as octal text into
		/// FormatAddress, and clears Link. Example: Address "100" is 64, so contact 5 gets 69 and
		/// "105".
		/// </summary>
		public void SlotsLink()
		{
			DataView h = new DataView(dataset.Tables["Hardware"], "HType = 2", 
				"ID", DataViewRowState.CurrentRows);
			DataView n = new DataView(dataset.Tables["Hdwspec"], "ID = '0'", "Contact", 
				DataViewRowState.CurrentRows);

			int add = 0;
			DataRowView r;
			for (int i = 0; i < h.Count; i++)
			{
				add = Convert.ToInt32((string)h[i]["Address"], 8);
				// The filter set on n when it is created is replaced here for each slot.
				n.RowFilter = "ID = " + ((int)h[i]["ID"]).ToString();
				for (int j = 0; j < n.Count; j++)
				{
					r = n[j];
					r.BeginEdit();
					r["Address"] = add + (int)r["Contact"];
					r["FormatAddress"] = Convert.ToString(add + (int)r["Contact"], 8);
					r["Link"] = false;
					r.EndEdit();
				}
			}
		}

		/// <summary>
		/// Rebuilds slotview from slots with HType 2, sorted by ID, and returns how many there are.
		/// </summary>
		public int SlotsNumber()
		{
			slotview = new DataView(dataset.Tables["Hardware"], "HType = 2", 
				"ID", DataViewRowState.CurrentRows);
			return slotview.Count;
		}

		/// <summary>
		/// Returns the slot's Address parsed as octal, or -1 when the index is out of range or the
		/// text is not octal.
		/// </summary>
		public int SlotBaseAddress(int slot)
		{
			int r = -1;
			try
			{
				r = Convert.ToInt32((string)slotview[slot]["Address"], 8);
			}
			catch {}
			return r;
		}

		public int SlotType(int slot)
		{
			int r = -1;
			try
			{
				r = Convert.ToInt32((string)slotview[slot]["Type"], 8);
			}
			catch {}
			return r;
		}

		/// <summary>
		/// Counts the contact rows of the slot's ID; the slotview lookup is outside the try, so an
		/// out-of-range index throws here.
		/// </summary>
		public int SlotBaseSize(int slot)
		{
			int id = (int) slotview[slot]["ID"];
			DataView dv = new DataView(dataset.Tables["Hdwspec"], 
				"ID = " + (id).ToString(), "Contact", DataViewRowState.CurrentRows);
			int n = -1;
			try
			{
				n = dv.Count;
			}
			catch{}
			return n;
		}

		private void SetDropEvents()
		{
			dataGrid1.DragOver+=new DragEventHandler(dataGrid1_DragOver);
			dataGrid1.DragDrop +=new DragEventHandler(dataGrid1_DragDrop);
			dataGrid1.DragEnter +=new DragEventHandler(dataGrid1_DragEnter);
			dataGrid1.DragLeave +=new EventHandler(dataGrid1_DragLeave);
		}

		/// <summary> Create tables only for dataset.
		/// Module dataset has been already created</summary>

		public void CreateTables (DataSet ds, DataSet dh)
		{
			dataset = ds;
			hdataset = dh;

			// Hardware
			DataTable hardware = new DataTable("Hardware");
			
			DataColumn dr = new DataColumn("ID", Type.GetType("System.Int32"));
			hardware.Columns.Add(dr);
			dr = new DataColumn("Type", Type.GetType("System.String"));
			dr.DefaultValue = "";
			hardware.Columns.Add(dr);
            dr = new DataColumn("HType", Type.GetType("System.Int32"));
            dr.DefaultValue = 0;
            hardware.Columns.Add(dr);
			dr = new DataColumn("Address", Type.GetType("System.String"));
			dr.DefaultValue = "";
			hardware.Columns.Add(dr);

			dataset.Tables.Add(hardware);

			// Table of hardware parameters
			DataTable hdw = new DataTable("Hdwspec");
			
			dr = new DataColumn("ID", Type.GetType("System.Int32"));
			hdw.Columns.Add(dr);
			dr = new DataColumn("Contact", Type.GetType("System.Int32"));
			hdw.Columns.Add(dr);
			dr = new DataColumn("Link", Type.GetType("System.Boolean"));
			hdw.Columns.Add(dr);
			dr = new DataColumn("Address", Type.GetType("System.Int32"));
			hdw.Columns.Add(dr);
			dr = new DataColumn("Type", Type.GetType("System.Int32"));
			dr.DefaultValue = 0;
			hdw.Columns.Add(dr);
			dr = new DataColumn("Name", Type.GetType("System.String"));
			dr.DefaultValue = "";
			hdw.Columns.Add(dr);
			dr = new DataColumn("Comment", Type.GetType("System.String"));
			dr.DefaultValue = "";
			hdw.Columns.Add(dr);


			dataset.Tables.Add(hdw);

			// Table of common parameters
			DataTable settings = new DataTable("Hdwsettings");
			
			dr = new DataColumn("Rackid", Type.GetType("System.Int32"));
			dr.DefaultValue = 0;
			settings.Columns.Add(dr);
			dr = new DataColumn("UseConf", Type.GetType("System.Int32"));
			dr.DefaultValue = 0;
			settings.Columns.Add(dr);
			DataRow fr = settings.NewRow();
			settings.Rows.Add(fr);
			
			dataset.Tables.Add(settings);

			hardware = dataset.Tables["Hardware"];
			fr = hardware.NewRow();
			fr["ID"] = 0;
			hardware.Rows.Add(fr);
			fr = hardware.NewRow();
			fr["ID"] = 1;
			hardware.Rows.Add(fr);
			fr = hardware.NewRow();
			fr["ID"] = 2;
			hardware.Rows.Add(fr);
			fr = hardware.NewRow();
			fr["ID"] = 3;
			hardware.Rows.Add(fr);
		}

		/// <summary> Sets a header of a grid</summary>


		public void SetData(DataSet ds, DataSet hs)
		{
			dataset = ds;
			hdataset = hs;
			if (!dataset.Tables.Contains("Hdwsettings"))
			{
				DataTable settings = new DataTable("Hdwsettings");
			
				DataColumn dr = new DataColumn("Rackid", Type.GetType("System.Int32"));
				dr.DefaultValue = 0;
				settings.Columns.Add(dr);
				dr = new DataColumn("UseConf", Type.GetType("System.Int32"));
				dr.DefaultValue = 0;
				settings.Columns.Add(dr);
				DataRow fr = settings.NewRow();
				settings.Rows.Add(fr);
			
				dataset.Tables.Add(settings);

			}
			dvsettings = new DataView(dataset.Tables["Hdwsettings"]);
			
			//кофигурация аппаратуры
			DataGridTableStyle myDataGridStyle =new DataGridTableStyle();
			myDataGridStyle.MappingName = "Hardware"; 

			DataGridColumnStyle dcs = new DataGridTextBoxColumn();
			dcs.MappingName = "ID";
			dcs.HeaderText = "Номер";
			dcs.Width = 30;
			dcs.ReadOnly = true;
			myDataGridStyle.GridColumnStyles.Add(dcs);

			dcs = new UneditableBox();
			dcs.MappingName = "Type";
			dcs.HeaderText = "Модуль";
			dcs.Width = 100;
			dcs.ReadOnly = true;
			myDataGridStyle.GridColumnStyles.Add(dcs);

            dcs = new DataGridTextBoxColumn();
            dcs.MappingName = "HType";
            dcs.HeaderText = "T";
            dcs.Width = 0;
            dcs.ReadOnly = true;
            myDataGridStyle.GridColumnStyles.Add(dcs);

            dcs = new DataGridTextBoxColumn();
			dcs.MappingName = "Address";
			dcs.HeaderText = "Адрес";
			dcs.Width = 50;
			myDataGridStyle.GridColumnStyles.Add(dcs);

            AddDataTableStyle(myDataGridStyle, true);
			
			DataView dv = new DataView(dataset.Tables["Hardware"]);
			dv.Sort = "ID";
			dataGrid1.DataSource = dv;
			dataGrid1.ReadOnly = false;
			dataGrid1.AllowNavigation = false;

			dataview = new DataView(hdataset.Tables["Modules"], "Type = 0", "ID", DataViewRowState.CurrentRows);
			comboBox1.BeginUpdate();
			comboBox1.DataSource = dataview;
			
			comboBox1.DisplayMember = "Name";
			comboBox1.EndUpdate();

			// DataRow column lookup falls back to a case-insensitive match, so "Useconf" here and
			// "rackid" in SetRackSize reach the UseConf and Rackid columns.
			if ((int)dvsettings[0]["Useconf"] == 0)
			{
				useconf = false;
			}
			else
			{
				useconf = true;
			}
			tbUse.Pushed = useconf;
			
			int rackid = (int)dvsettings[0]["Rackid"];
			// The SelectedIndexChanged handler is not attached yet, so the rack size is applied
			// once, by the explicit call below.
			comboBox1.SelectedIndex = rackid;

			racksize = (int)dataview[rackid]["Size"];
			SetRackSize(racksize);

			//Contacts page
			DataTable dataTable =  dataset.Tables["Hdwspec"];
			// FormatAddress is added here only when absent, because CreateTables does not create
			// it; SlotsLink fills it.
			if (!dataTable.Columns.Contains("FormatAddress"))
			{
				DataColumn dc = new DataColumn("FormatAddress", Type.GetType("System.String"));
				dataTable.Columns.Add(dc);
			}
			myDataGridStyle =new DataGridTableStyle();
			myDataGridStyle.MappingName ="Hdwspec"; 

			dcs = new DataGridTextBoxColumn();
			dcs.MappingName = "ID";
			dcs.HeaderText = "Номер";
			dcs.Width = 30;
			dcs.ReadOnly = true;
			myDataGridStyle.GridColumnStyles.Add(dcs);

			dcs = new DataGridTextBoxColumn();
			dcs.MappingName = "Contact";
			dcs.HeaderText = "Contact";
			dcs.Width = 30;
			dcs.ReadOnly = true;
			myDataGridStyle.GridColumnStyles.Add(dcs);

			dcs = new DataGridBoolColumn();
			dcs.MappingName = "Link";
			dcs.HeaderText = "!";
			dcs.Width = 20;
			dcs.ReadOnly = true;
			myDataGridStyle.GridColumnStyles.Add(dcs);

			dcs = new DataGridTextBoxColumn();
			dcs.MappingName = "FormatAddress";
			dcs.HeaderText = "Address";
			dcs.Width = 30;
			dcs.ReadOnly = true;
			myDataGridStyle.GridColumnStyles.Add(dcs);

			dcs = new DataGridTextBoxColumn();
			dcs.MappingName = "Type";
			dcs.HeaderText = "I/O";
			dcs.Width = 0;
			dcs.ReadOnly = true;
			myDataGridStyle.GridColumnStyles.Add(dcs);

			dcs = new DataGridTextBoxColumn();
			dcs.MappingName = "Name";
			dcs.HeaderText = "Name";
			dcs.Width = 150;
			myDataGridStyle.GridColumnStyles.Add(dcs);
			
			dataGrid2.TableStyles.Clear();
			dataGrid2.TableStyles.Add(myDataGridStyle);
			
			childview = new DataView(dataset.Tables["Hdwspec"]);
			dataGrid2.DataSource = childview;
			
			// These handlers are attached at the end of every SetData; LoadConfigFromFile and
			// NewConfig detach them before calling SetData again, so each stays subscribed once.
			comboBox1.SelectedIndexChanged +=new EventHandler(comboBox1_SelectedIndexChanged);
			
			dataGrid1.Click +=new EventHandler(dataGrid1_Click);
		}

		/// <summary>
		/// Set rack gridposition
		private void SetRackSize(int newsize)
		{
			DataTable dt = dataset.Tables["Hardware"];
			int railsize = dt.Rows.Count;
			
			dvsettings[0].BeginEdit();
			dvsettings[0]["rackid"] = comboBox1.SelectedIndex;
			dvsettings[0].EndEdit();
			
			if (newsize == railsize) return;
			
			if (newsize > railsize)
			{
				for (int i = railsize; i < newsize; i++)
				{
					DataRow dr = dt.NewRow();
					dr["ID"] = i;
					dt.Rows.Add(dr);
				}
			}
			else
			{
				for (int i = dt.Rows.Count - 1; i >= 0; i--)
				{
					if ((int)dt.Rows[i]["ID"] >= newsize)
						dt.Rows.RemoveAt(i);
				}
			}
			railsize = newsize;
		}


		private void comboBox1_SelectedIndexChanged(object sender,EventArgs e)
		{
			int grsize = (int)dataview[comboBox1.SelectedIndex]["Size"];
			SetRackSize(grsize);
		}

		/// <summary>
		/// Deletes every contact of slot id, then looks up the module named type in the catalog. It
		/// returns 0 for an unknown name and otherwise the module's Type, and only Type 2 gets
		/// fresh contacts copied from "Modulespec". These are numbered from 0 and named
		/// "M&lt;slot&gt;_&lt;Label&gt;_&lt;contact name&gt;"; slot 3, label "DI" and contact "X1"
		/// give "M3_DI_X1".
		/// </summary>
		private int ReadHardwareSettings(int id, string type)
		{
			DataView hdwspec = new DataView(dataset.Tables["Hdwspec"]);
			hdwspec.RowFilter = "ID = " + id.ToString();
			hdwspec.Sort = "Contact";

			//Strict delete: прежние контакты гнезда уходят при любом новом модуле
			{
				int count = hdwspec.Count;
				for(int i = 0; i < count; i ++)
				{
					// Deletes from the last index down, because the filtered view shrinks after
					// each deletion; AcceptChanges makes each deletion final.
					hdwspec.Delete(count - 1 - i);
					hdwspec.Table.AcceptChanges();
				}
			}

			// Apostrophes are doubled so the name can be used as a quoted literal in the row
			// filter.
			DataView dv = new DataView(hdataset.Tables["Modules"], 
				"Name = '" + (type ?? "").Replace("'", "''") + "'", "ID", DataViewRowState.CurrentRows);
			if (dv.Count == 0)		// такого модуля в каталоге нет
				return 0;
			int ident = (int)dv[0]["ID"];
			string label = (string)dv[0]["Label"];
			int ht = (int) dv[0]["Type"];

			if (ht != 2) return ht;
				
			dv = new DataView(hdataset.Tables["Modulespec"], 
				"ID = " + ident.ToString(), "Contact", DataViewRowState.CurrentRows);

			DataTable dataTable = hdwspec.Table;
			for (int i = 0; i < dv.Count; i ++)
			{
				DataRow dr = dataTable.NewRow();
				dr["ID"] = id;
				dr["Contact"] = i;
				dr["Type"] = (int)dv[i]["Type"];
				dr["Name"] = "M" + id.ToString() + "_" + label + "_" + (string)dv[i]["Name"];
				dataTable.Rows.Add(dr);
				dataTable.AcceptChanges();
			}
			return ht;
		}

		/// <summary>
		/// Only string data may be dropped; anything else shows the no-drop cursor.
		/// </summary>
		private void dataGrid1_DragOver(object sender,DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(typeof(string)))
			{
				e.Effect = DragDropEffects.None;
			}
			else
				e.Effect = DragDropEffects.Copy;
		}

		/// <summary>
		/// Converts the drop point to grid coordinates and accepts it only on a cell in the "Type"
		/// column. The dragged string becomes the slot's module name, and the slot's contacts are
		/// rebuilt. HType then receives the module's type, which decides whether SlotsNumber and
		/// SlotsLink count the slot.
		/// </summary>
		private void	dataGrid1_DragDrop(object sender,DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(string)))
			{
				DataGrid.HitTestInfo hti;

				Point p = dataGrid1.PointToClient(new Point(e.X, e.Y));
				hti = dataGrid1.HitTest(p.X,p.Y);

				if (hti.Type !=  DataGrid.HitTestType.Cell)
					return;

				int row = dataGrid1.HitTest(p.X,p.Y).Row;
				int column = dataGrid1.HitTest(p.X,p.Y).Column;

				DataView dv =  (DataView)dataGrid1.DataSource;
				string columnName = dataGrid1.TableStyles[dv.Table.TableName].GridColumnStyles[column].MappingName;
				if (columnName != "Type")		// модуль ставят только в столбец "Модуль"
					return;
				object val = (string)e.Data.GetData(typeof(System.String));
				dv[row][columnName] = val;

				dataGrid1.Refresh();
				
				//Удаляем предыдущие строки соединений 
				//записываем соединения того типа, что растащили
				int ht = ReadHardwareSettings((int)dv[row]["ID"], (string)dv[row]["Type"]);
               dv[row]["HType"] = ht;

			}
		}

		private void dataGrid1_DragEnter(object sender,DragEventArgs e)
		{
		}

		private void dataGrid1_DragLeave(object sender,EventArgs e)
		{
		}


		/// <summary>
		/// If reading fails, st stays an empty DataSet and the error message is shown. Otherwise
		/// all three tables are replaced by copies, because a DataTable can belong to only one
		/// DataSet. The grids are then rebound.
		/// </summary>
		private void LoadConfigFromFile()
		{
			//выбор имени файла
			if (openFileDialog1.ShowDialog() != DialogResult.OK) return;

			//чтение файла
			
			string filename = openFileDialog1.FileName;
			
			Impex ims = new Impex();
			DataSet st = new DataSet();
			try
			{
				st = (DataSet) ims.ImportData(filename);
			}
			catch
			{}
			
			if  (st.Tables.Contains("Hardware") && st.Tables.Contains("Hdwspec") && st.Tables.Contains("Hdwsettings"))
			{
				dataset.Tables.Remove("Hardware");
				dataset.Tables.Remove("Hdwspec");
				dataset.Tables.Remove("Hdwsettings");

				DataTable dt = st.Tables["Hardware"].Copy();
				dataset.Tables.Add(dt);

				dt = st.Tables["Hdwspec"].Copy();
				dataset.Tables.Add(dt);

				dt = st.Tables["Hdwsettings"].Copy();
				dataset.Tables.Add(dt);

				comboBox1.SelectedIndexChanged -= new EventHandler(comboBox1_SelectedIndexChanged);
				dataGrid1.Click -= new EventHandler(dataGrid1_Click);
				SetData(dataset, hdataset);

				ims = null;
			}
			else
			{
				ErrorMes("Этот файл не содержит аппаратной конфигурации");
			}
		}

		private void ErrorMes(string mes)
		{
			MessageBox.Show(this, mes, "Ошибка конфигурации", MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		/// <summary>
		/// Copies the three tables into a new DataSet, because a table cannot belong to two
		/// DataSets, and Impex writes that DataSet to the chosen file.
		/// </summary>
		private void SaveConfigToFile()
		{
			if (saveFileDialog1.ShowDialog() != DialogResult.OK) return;
			string filename = saveFileDialog1.FileName;
			
			DataTable dt;
			DataSet ht = new DataSet();
			dt = dataset.Tables["Hardware"].Copy();
			ht.Tables.Add(dt);
			dt = dataset.Tables["Hdwspec"].Copy();
			ht.Tables.Add(dt);
			dt = dataset.Tables["Hdwsettings"].Copy();
			ht.Tables.Add(dt);

			//Compress
			
			Impex rt = new Impex();
			rt.ExportData(ht, filename);
			rt = null;
		}

		/// <summary>
		/// Replaces the configuration with four empty slots and default settings, then rebinds the
		/// grids.
		/// </summary>
		private void NewConfig()
		{
			comboBox1.SelectedIndexChanged -= new EventHandler(comboBox1_SelectedIndexChanged);
			dataGrid1.Click -= new EventHandler(dataGrid1_Click);
			dataset.Tables.Remove("Hardware");
			dataset.Tables.Remove("Hdwspec");
			dataset.Tables.Remove("Hdwsettings");
			CreateTables(dataset, hdataset);
			SetData(dataset, hdataset);
		}

		/// <summary>
		/// Docks the window on the left, then acts on the clicked button's position in the toolbar.
		/// </summary>
		private void tb_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			this.DockState = WeifenLuo.WinFormsUI.DockState.DockLeft;
			switch(toolBar1.Buttons.IndexOf(e.Button)) 
			{
				// New button.
				//generates a new hardware config
				case 0:
					NewConfig();
					break;
				// Open button.
				case 1:
					LoadConfigFromFile();
					break;
				// Save button.
				case 2:
					SaveConfigToFile();
					break;
				// Применение конфигурации
				case 3:
					// Toggles use of the hardware configuration, updates the button, calls
					// HardwareLink, and stores the new state as 1 or 0 in the settings row.
					useconf = !useconf;
					tbUse.Pushed = useconf;
					project.program.HardwareLink();
					if (useconf) dvsettings[0]["useconf"] = 1;
						else dvsettings[0]["useconf"] = 0;
					break;
			}
		}
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(HardwareTable));
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid2)).BeginInit();
			// 
			// dataGrid1
			// 
			this.dataGrid1.Name = "dataGrid1";
			this.dataGrid1.Size = new System.Drawing.Size(480, 441);
			// 
			// toolBar1
			// 
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.Size = new System.Drawing.Size(480, 20);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			// 
			// splitter1
			// 
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(480, 3);
			// 
			// dataGrid2
			// 
			this.dataGrid2.Name = "dataGrid2";
			this.dataGrid2.Size = new System.Drawing.Size(480, 441);
			// 
			// HardwareTable
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(480, 467);
			this.DockPadding.Bottom = 3;
			this.DockPadding.Top = 3;
			this.Name = "HardwareTable";
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid2)).EndInit();

		}

		/// <summary>
		/// Filters the contact grid to the ID of the slot in the current row; any failure to read
		/// that row is ignored and the previous filter stays in place.
		/// </summary>
		private void dataGrid1_Click(object sender,EventArgs e)
		{
			int row = dataGrid1.CurrentRowIndex;
			int id = 0;
			try
			{
				DataView dv = (DataView)dataGrid1.DataSource;
				id = (int)dv[row]["ID"];
				childview.RowFilter = "ID = " + id.ToString();
			}
			catch {}
				
		}
	}
}
