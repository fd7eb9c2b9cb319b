/*
 * Hosts the symbol table window. It keeps symbols in a shared DataSet (SymbolTable, XrefTable,
 * Memtypes, Varscopes), shows a filtered view of them in the upper grid and the references of the
 * clicked symbol in the lower grid, and keeps two hashtables (name to address, address to name) in
 * step with cell edits. Ladder code reaches it through LadBase.symtable: FastVarCreate resolves or
 * creates names from their prefixes, and FindVariable turns names into addresses while appending
 * cross-reference rows and counting write references per address. CreateTables must run before
 * SetData, which creates the sview, xview and dvs views that almost every other method uses. The
 * hashtables are rebuilt from dvs lazily when empty, and explicitly after imports and deletions.
 */
using calrero;
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Data.Sql;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.ComponentModel;
using WeifenLuo.WinFormsUI;

namespace calrero
{
	/// <summary>
	/// class for symbolic XREF table
	/// </summary>
	public class SymbolTable : ServiceGrid
	{
		/// <summary>
		/// Shared project DataSet, assigned in CreateTables and again in SetData; every table
		/// lookup by name goes through it.
		/// </summary>
		private DataSet dataset;
		/// <summary>
		/// Symbol rows sorted by Address and filtered by the I/F/M toolbar buttons. It is bound to
		/// dataGrid1, so grid row indexes and selections are indexes into this view.
		/// </summary>
		private DataView sview;
		/// <summary>
		/// Every grid styled by AddSymbolTableStyle: the window's own and the editors' panes.
		/// </summary>
		private ArrayList symgrids=new ArrayList();
		/// <summary>
		/// Cross-reference rows filtered to one symbol ID at a time; FindVariable also appends new
		/// reference rows through its Table.
		/// </summary>
		private DataView xview;
		/// <summary>
		/// Hardware spec rows sorted by ID, then Contact; they feed the drop-down list of the Hvar
		/// column.
		/// </summary>
		private DataView hview;
		/// <summary>
		/// Two-row list (A, M) offered in the Def column drop-down; it lives only in this object,
		/// not in the dataset.
		/// </summary>
		private DataTable vartypes;
		/// <summary>
		/// Unfiltered symbol view sorted by Name, used by Find in the FindVariable overloads and as
		/// the source for CreateVarHash; SynchronizeAddress replaces it with a fresh view.
		/// </summary>
		public DataView dvs;

		ProjectExplorer project;
		private System.Windows.Forms.ToolBarButton tbSep;
		private System.Windows.Forms.ToolBarButton tbXref = new System.Windows.Forms.ToolBarButton();
		private System.Windows.Forms.ToolBarButton tbDel = new System.Windows.Forms.ToolBarButton();
		private System.Windows.Forms.ToolBarButton tbNof = new System.Windows.Forms.ToolBarButton();
		private System.Windows.Forms.ToolBarButton tbSave = new System.Windows.Forms.ToolBarButton();
		private System.Windows.Forms.ToolBarButton tbRead = new System.Windows.Forms.ToolBarButton();
		private System.Windows.Forms.ToolBarButton tbFilterIO;
		private System.Windows.Forms.ToolBarButton tbFilterFI;
		private System.Windows.Forms.ToolBarButton tbFilterMB;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menuItem100;
		private System.Windows.Forms.MenuItem menuItem101;
		private System.Windows.Forms.MenuItem menuItem102;
		private System.Windows.Forms.MenuItem menuItem103;
		private System.Windows.Forms.MenuItem menuItem104;
		private System.Windows.Forms.MenuItem menuItem105;
		private System.Windows.Forms.MenuItem menuItem106;
		private System.Windows.Forms.MenuItem menuItem107;
		private System.Windows.Forms.ToolBarButton tbAdd = new System.Windows.Forms.ToolBarButton();

		/// <summary>
		/// Name to address map with int values; CreateVarHash fills it only from rows whose Address
		/// is above -1, and CreateName and FastVarCreate also add entries directly.
		/// </summary>
		private Hashtable varatab = new Hashtable();
		/// <summary>
		/// Address to name map, the reverse of varatab; CheckAddressExist and ValidateName move
		/// entries as cells are edited.
		/// </summary>
		private Hashtable adrvtab = new Hashtable();
		/// <summary>
		/// Per-address count of 'W' references, filled by the reference-recording FindVariable and
		/// cleared by Reset2IO; a count above 1 means the address is written from more than one
		/// place.
		/// </summary>
		private Hashtable twoiotab = new Hashtable();

		OpenFileDialog openFileDialog1;
		SaveFileDialog saveFileDialog1;

		/// <summary>
		/// Holds the single open AddSymbols dialog; adsdlg_Disposed clears it so the next request
		/// opens a new one.
		/// </summary>
		AddSymbols adsdlg = null;

		/// <summary>
		/// Page origin taken from the bounds at each PrintSymbols call.
		/// </summary>
		int topoffset = 0;
		int leftoffset = 0;

		/// <summary>
		/// Symbol table constructor setups labels and starting window size
		/// </summary>
		public SymbolTable(ProjectExplorer prj)
		{
			// Wires grids, toolbar, drag-drop and focus handlers only; no data is bound here, so
			// both grids stay empty until CreateTables and SetData run.
			project = prj;
			Text = "Таблица символов";
			// The symbol grid docks at the top and the reference grid fills the rest; toolbar
			// button 1 switches between this layout and a full-size symbol grid.
			dataGrid1.Dock = DockStyle.Top;
			dataGrid1.ReadOnly = false;
			dataGrid1.AllowNavigation = false;
			dataGrid2.Dock = DockStyle.Fill;
			dataGrid1.Click+=new EventHandler(dataGrid1_Click);
			this.dataGrid1.DoubleClick+=new EventHandler(dataGrid1_DoubleClick);
			dataGrid2.Click+=new EventHandler(dataGrid2_Click);
			ToolBar tb = toolBar1;
			tb.Width = 250;
			tb.ButtonSize = new System.Drawing.Size(14,14);
			tbXref.ToolTipText = "Показать таблицу ссылок";
			tbXref.ImageIndex = 14;
			tbDel.ToolTipText = "Удалить переменные";
			tbDel.ImageIndex = 13;
			tbNof.ToolTipText = "Отменить сортировку имен";
			tbNof.ImageIndex = 35;
			tbSave.ToolTipText = "Запись отмеченных имен в файл";
			tbSave.ImageIndex = 2;
			tbRead.ToolTipText = "Чтение имен из файла";
			tbRead.ImageIndex = 1;
			tbFilterIO = new ToolBarButton();
			tbFilterFI = new ToolBarButton();
			tbFilterMB = new ToolBarButton();
			tbFilterIO.ImageIndex = 37;
			tbFilterFI.ImageIndex = 38;
			tbFilterMB.ImageIndex = 39;
			tbFilterMB.ToolTipText = "Фильтр: Память";
			tbFilterIO.ToolTipText = "Фильтр: Ввод-вывод";
			tbFilterFI.ToolTipText = "Фильтр: Фиктивные";
			tbFilterMB.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			tbAdd.ToolTipText = "Добавить переменные";
			tbAdd.ImageIndex = 40;
			// The bank items each toggle only their own check mark in MenuItem_Click;
			// SetDataFilter receives only the Pushed state of tbFilterMB.
			menuItem100 = new System.Windows.Forms.MenuItem("Банк 0", new EventHandler(this.MenuItem_Click));
			menuItem101 = new System.Windows.Forms.MenuItem("Банк 1", new EventHandler(this.MenuItem_Click));
			menuItem102 = new System.Windows.Forms.MenuItem("Банк 2", new EventHandler(this.MenuItem_Click));
			menuItem103 = new System.Windows.Forms.MenuItem("Банк 3", new EventHandler(this.MenuItem_Click));
			menuItem104 = new System.Windows.Forms.MenuItem("Банк 4", new EventHandler(this.MenuItem_Click));
			menuItem105 = new System.Windows.Forms.MenuItem("Банк 5", new EventHandler(this.MenuItem_Click));
			menuItem106 = new System.Windows.Forms.MenuItem("Банк 6", new EventHandler(this.MenuItem_Click));
			menuItem107 = new System.Windows.Forms.MenuItem("Банк 7", new EventHandler(this.MenuItem_Click));
			menuItem100.Checked = true;
			menuItem101.Checked = true;
			menuItem102.Checked = true;
			menuItem103.Checked = true;
			menuItem104.Checked = true;
			menuItem105.Checked = true;
			menuItem106.Checked = true;
			menuItem107.Checked = true;
			this.contextMenu1 = new System.Windows.Forms.ContextMenu(new System.Windows.Forms.MenuItem[] {
																											menuItem100, menuItem101, menuItem102, menuItem103, 
																											menuItem104, menuItem105, menuItem106, menuItem107
																										 });
			tbFilterMB.DropDownMenu = contextMenu1;
			tb.Height = 16;
			// tb_ButtonClick dispatches on the button's index, and its cases follow this order: 0
			// add, 1 xref, 2 delete, 3 unsort, 4 separator, 5 read, 6 save, 7 separator, 8 I/O
			// filter, 9 fictitious filter, 10 memory filter.
			tb.Buttons.Add(tbAdd);
			tb.Buttons.Add(tbXref);
			tb.Buttons.Add(tbDel);
			tb.Buttons.Add(tbNof);
			tbSep = new ToolBarButton();
			tbSep.Style = ToolBarButtonStyle.Separator;
			tb.Buttons.Add(tbSep);
			tb.Buttons.Add(tbRead);
			tb.Buttons.Add(tbSave);
			tbSep = new ToolBarButton();
			tbSep.Style = ToolBarButtonStyle.Separator;
			tb.Buttons.Add(tbSep);
			tb.Buttons.Add(tbFilterIO);
			tb.Buttons.Add(tbFilterFI);
			tb.Buttons.Add(tbFilterMB);
			// All three filters start pushed, so the first SetDataFilter call shows rows of Type
			// I, F and M.
			tbFilterIO.Pushed = true;
			tbFilterFI.Pushed = true;
			tbFilterMB.PartialPush = true;
			tbFilterMB.Pushed = true;
			// =============================
			// define types of objects
			//
			DataTable dtable = new DataTable("Vartypes");
			// CaseSensitive makes the Def choices compare exactly, so 'a' and 'A' are different
			// values.
			dtable.CaseSensitive = true;
			DataColumn column = new DataColumn("ID", typeof (System.Int32));
			column.AutoIncrement = true;
			dtable.Columns.Add(column);
			column = new DataColumn("Name", typeof (String));
			column.DefaultValue = "???";
			dtable.Columns.Add(column);

			DataRow row = dtable.NewRow();
			row["Name"] = "A";
			dtable.Rows.Add(row);
			row = dtable.NewRow();
			row["Name"] = "M";
			dtable.Rows.Add(row);
			vartypes = dtable;


			tb.Visible = true;
			tb.ButtonClick+=new System.Windows.Forms.ToolBarButtonClickEventHandler(tb_ButtonClick);
			ShowHint = DockState.DockRight;
			this.Layout+=new LayoutEventHandler(SymbolTable_Layout);
			SetDropEvents();
			// Both dialogs filter on *.dataset files, the files that Compress.Impex writes and
			// reads in SaveNamesToFile and ReadNamesFromFile.
			openFileDialog1 = new OpenFileDialog();
			openFileDialog1.Filter = "Datasets (*.dataset)|*.dataset";
			openFileDialog1.Title = "Загрузить имена";
			saveFileDialog1 = new SaveFileDialog();
			saveFileDialog1.Filter = "Datasets (*.dataset)|*.dataset";
			saveFileDialog1.Title = "Сохранить имена";

			// Registers this window in a static field so ladder code can resolve names through it.
			LadBase.symtable = this;

			dataGrid1.Visible = true;
			splitter1.Visible = true;
			dataGrid2.Visible = true;
			dataGrid1.BringToFront();
			splitter1.BringToFront();
			dataGrid2.BringToFront();
			// The symbol grid gets two thirds of the height left after 100 pixels, e.g. Height 400
			// gives (300/3)*2 = 200; Math.Max keeps the result at 0 or more for small windows.
			dataGrid1.Height = Math.Max((Height-100)/3*2, 0);
			Enter+=new EventHandler(SymbolTable_Enter);
			Leave+=new EventHandler(SymbolTable_Leave);
		}
		private void MenuItem_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.MenuItem item = (System.Windows.Forms.MenuItem)sender;
			// Flips the check mark of the clicked bank item only; no filter is recomputed.
			item.Checked = !item.Checked;
		}
		public bool IsAddressTwoIO(int addr)
		{
			// True only when AddAddressTwoIO has counted the address at least twice since the last
			// Reset2IO, e.g. two 'W' references to address 64 give count 2 and return true.
			if (twoiotab.ContainsKey(addr))
			{
				if ((int)twoiotab[addr]>1) return true;
			}
			return false;
		}
		public void AddAddressTwoIO(int addr)
		{
			// The first reference stores 1; each later one increments the stored count.
			if (twoiotab.ContainsKey(addr))
			{
				twoiotab[addr] = (int)twoiotab[addr] + 1;
			}
			else
			{
				twoiotab.Add(addr, 1);
			}
		}
		public void Reset2IO()
		{
			// Replaces the table rather than clearing it; SynchronizeAddress calls this so each
			// pass counts from zero.
			twoiotab = new Hashtable();
		}
		/// <summary>
		/// refresh grids
		/// </summary>
		public void RefreshTables()
		{
			dataGrid1.Refresh();
			dataGrid2.Refresh();
		}

		public void CreateTables(DataSet ds)
		{
			// character variables table
			// =========================
			dataset = ds;
			DataTable stable = new DataTable("SymbolTable");
			stable.CaseSensitive = true;
			DataColumn column = new DataColumn("ID", typeof (System.Int32));
			column.AutoIncrement = true;
			stable.Columns.Add(column);
			column = new DataColumn("Name", typeof (String));
			column.DefaultValue = "???";
			stable.Columns.Add(column);
			column = new DataColumn("Comment", typeof (String));
			column.DefaultValue = "";
			stable.Columns.Add(column);
			column = new DataColumn("Size", typeof (String));
			column.DefaultValue = "bit";
			stable.Columns.Add(column);
			column = new DataColumn("Type", typeof (String));
			column.DefaultValue = "I";
			stable.Columns.Add(column);
			column = new DataColumn("DataSize", typeof (int));
			column.DefaultValue = 1;
			stable.Columns.Add(column);

			column = new DataColumn("IO", typeof (System.Int32));
			column.DefaultValue = 0;
			stable.Columns.Add(column);
			column = new DataColumn("Scope", typeof (String));
			column.DefaultValue = "Global";
			stable.Columns.Add(column);
			// Address -1 marks a symbol with no fixed address; CreateVarHash skips such rows, and
			// FindVariableNameByAddress returns empty text for -1.
			column = new DataColumn("Address", typeof (System.Int32));
			column.DefaultValue = -1;
			stable.Columns.Add(column);
			column = new DataColumn("Def", typeof (String));
			column.DefaultValue = "A";
			stable.Columns.Add(column);
			column = new DataColumn("Hvar", typeof (String));
			column.DefaultValue = "";
			stable.Columns.Add(column);
			column = new DataColumn("Value", typeof (System.Int32));
			column.DefaultValue = 0;
			stable.Columns.Add(column);
			dataset.Tables.Add(stable);

			// cross-reference table
			// =========================
			DataTable xtable = new DataTable("XrefTable");

			// One row per reference: ID holds SymbolTable.ID, Type is the reference kind passed to
			// FindVariable (such as 'W'), and Block and Circuit locate it; dataGrid2_Click parses
			// the last two as decimal text.
			column = new DataColumn("ID", typeof (System.Int32));
			xtable.Columns.Add(column);
			column = new DataColumn("Type", typeof (String));
			column.DefaultValue = "";
			xtable.Columns.Add(column);
			column = new DataColumn("Block", typeof (String));
			column.DefaultValue = "";
			xtable.Columns.Add(column);
			column = new DataColumn("Circuit", typeof (String));
			xtable.Columns.Add(column);
			column = new DataColumn("Count", typeof (int));
			column.DefaultValue = 0;
			xtable.Columns.Add(column);
			dataset.Tables.Add(xtable);

			// memory types table
			// =========================
			DataTable mtable = new DataTable("Memtypes");

			column = new DataColumn("ID", typeof (System.Int32));
			mtable.Columns.Add(column);
			column = new DataColumn("Type", typeof (String));
			column.DefaultValue = "";
			mtable.Columns.Add(column);
			column = new DataColumn("AddrBottom", typeof (String));
			column.DefaultValue = "";
			mtable.Columns.Add(column);
			column = new DataColumn("AddrTop", typeof (String));
			mtable.Columns.Add(column);
			column = new DataColumn("DataSize", typeof (int));
			column.DefaultValue = 1;
			mtable.Columns.Add(column);
			column = new DataColumn("Description", typeof (String));
			column.DefaultValue = "";
			mtable.Columns.Add(column);
	
			DataRow row = mtable.NewRow();
			row["Type"] = "I";
			row["AddrBottom"] = "00000";
			row["AddrTop"] = "01777";
			row["DataSize"] = 1;
			row["Description"] = "Внешний ввод-вывод";
			mtable.Rows.Add(row);

			row = mtable.NewRow();
			row["Type"] = "F";
			row["AddrBottom"] = "02000";
			row["AddrTop"] = "03777";
			row["DataSize"] = 1;
			row["Description"] = "Фиктивный ввод-вывод";
			mtable.Rows.Add(row);

			row = mtable.NewRow();
			row["Type"] = "M";
			row["AddrBottom"] = "04000";
			row["AddrTop"] = "77777";
			row["DataSize"] = 8;
			row["Description"] = "Банки данных 0...7";
			mtable.Rows.Add(row);

			// One row per bank, each spanning i4000 to i7777 octal, e.g. i = 3 gives 34000–37777.
			for (int i=0;i<8;i++)
			{
				row = mtable.NewRow();
				row["Type"] = "M"+i;
				row["AddrBottom"] = i+"4000";
				row["AddrTop"] = i+"7777";
				row["DataSize"] = 8;
				row["Description"] = "Банк данных "+i;
				mtable.Rows.Add(row);
			}
			
			row = mtable.NewRow();
			row["Type"] = "P";
			row["AddrBottom"] = "00000";
			row["AddrTop"] = "17777";
			row["DataSize"] = 8;
			row["Description"] = "Память программы";
			mtable.Rows.Add(row);

			dataset.Tables.Add(mtable);

			// variable scopes table
			// ========================
			DataTable mtable2 = new DataTable("Varscopes");

			// Scope choices for the Scope column drop-down; new rows default to Global.
			column = new DataColumn("ID", typeof (System.Int32));
			column.AutoIncrement = true;
			mtable2.Columns.Add(column);
			column = new DataColumn("Type", typeof (String));
			column.DefaultValue = "";
			mtable2.Columns.Add(column);
			row = mtable2.NewRow();
			row["Type"] = "Global";
			mtable2.Rows.Add(row);
			row = mtable2.NewRow();
			row["Type"] = "Local";
			mtable2.Rows.Add(row);


			dataset.Tables.Add(mtable2);
		}

		public void AddSymbolTableStyle(DataGrid dataGrid)
		{
			// ============================ symbol table columns ===========
			DataGridTableStyle symTableStyle = new DataGridTableStyle();
			symTableStyle.MappingName = "SymbolTable";
			symTableStyle.AlternatingBackColor = Color.WhiteSmoke;
			symTableStyle.SelectionBackColor = Color.Red;
			DataGridColumnStyle GridColumnStyle;
			// create extra data column, if does not exist (old format)
			DataTable d = dataset.Tables["SymbolTable"];
			// Datasets loaded without a DataSize column get one here, default 1, before any style
			// maps to it.
			if (!d.Columns.Contains("DataSize"))
			{
				DataColumn column = new DataColumn("DataSize", typeof (int));
				column.DefaultValue = 1;
				d.Columns.Add(column);
			}

			// Address edits go through CheckAddressExist, which rejects an address already in
			// adrvtab.
			GridColumnStyle = new OctalNumBox(new ValidateNumberDelegate(CheckAddressExist));
			GridColumnStyle.MappingName = "Address";
			GridColumnStyle.HeaderText = "Адрес";
			GridColumnStyle.Width = 50;
			symTableStyle.GridColumnStyles.Add(GridColumnStyle);

			GridColumnStyle = new DGCListBox(vartypes.DefaultView,"Name");
			GridColumnStyle.MappingName = "Def";
			GridColumnStyle.HeaderText = "!";
			GridColumnStyle.Width = 30;
			symTableStyle.GridColumnStyles.Add(GridColumnStyle);

			// Name edits go through ValidateName, which also renames the name throughout the
			// ladder rows.
			GridColumnStyle = new ValidatedTextBoxColumn(new ValidateTextDelegate(ValidateName));
			GridColumnStyle.MappingName = "Name";
			GridColumnStyle.HeaderText = "Имя";
			GridColumnStyle.Width = 80;
			symTableStyle.GridColumnStyles.Add(GridColumnStyle);

			GridColumnStyle = new DGCListBox(dataset.Tables["Memtypes"].DefaultView,"Type");
			GridColumnStyle.MappingName = "Type";
			GridColumnStyle.HeaderText = "Тип";
			GridColumnStyle.Width = 40;
			symTableStyle.GridColumnStyles.Add(GridColumnStyle);

			GridColumnStyle = new DataGridTextBoxColumn();
			GridColumnStyle.MappingName = "IO";
			GridColumnStyle.HeaderText = "IO";
			// Width 0 keeps IO and Scope bound but hidden.
			GridColumnStyle.Width = 0;
			symTableStyle.GridColumnStyles.Add(GridColumnStyle);

			// Value edits go through CheckDataValid, which accepts every value.
			GridColumnStyle = new OctalNumBox(new ValidateNumberDelegate(CheckDataValid),10);
			GridColumnStyle.MappingName = "Value";
			GridColumnStyle.HeaderText = "=";
			GridColumnStyle.Width = 40;

			symTableStyle.GridColumnStyles.Add(GridColumnStyle);

			GridColumnStyle = new DGCListBox(dataset.Tables["Varscopes"].DefaultView,"Type");
			GridColumnStyle.MappingName = "Scope";
			GridColumnStyle.HeaderText = "Область";
			GridColumnStyle.Width = 0;
			symTableStyle.GridColumnStyles.Add(GridColumnStyle);

			GridColumnStyle = new DataGridTextBoxColumn();
			GridColumnStyle.MappingName = "DataSize";
			GridColumnStyle.HeaderText = "Размер";
			GridColumnStyle.Width = 40;
			symTableStyle.GridColumnStyles.Add(GridColumnStyle);

			// Hdwspec view
			hview = new DataView(dataset.Tables["Hdwspec"]);
			hview.Sort = "ID,Contact";

			GridColumnStyle = new DGCListBox(this.hview,"Name");
			GridColumnStyle.MappingName = "Hvar";
			GridColumnStyle.HeaderText = "Связь";
			GridColumnStyle.Width = 60;
			symTableStyle.GridColumnStyles.Add(GridColumnStyle);

			GridColumnStyle = new DataGridTextBoxColumn();
			GridColumnStyle.MappingName = "Comment";
			GridColumnStyle.HeaderText = "Комментарий";
			GridColumnStyle.Width = 150;
			symTableStyle.GridColumnStyles.Add(GridColumnStyle);

			dataset.Tables["SymbolTable"].CaseSensitive = true;
			dataGrid.TableStyles.Add(symTableStyle);
			symgrids.Add(dataGrid);
			// sview must exist before SetDataFilter, which writes its RowFilter.
			sview = new DataView(dataset.Tables["SymbolTable"]);
			sview.AllowNew = false;
			sview.AllowDelete = false;
			sview.Sort = "Address";
			SetDataFilter(tbFilterIO.Pushed,tbFilterFI.Pushed,tbFilterMB.Pushed);
			dataGrid.DataSource = sview;

		}

		/// <summary>
		/// Print cursor: prow is the next sview row to print and keeps its value between
		/// PrintSymbols calls, so a new page resumes where the last one stopped; PrintInit resets
		/// it.
		/// </summary>
		private int prow = 0;
		private int cheight = 0;
		private int dwidth = 0;
		private Rectangle crect = Rectangle.Empty;

		/// <summary>
		/// Column count for printing; it must match the lengths of cellrects, colWidth and every text
		/// array passed to MeasureRow.
		/// </summary>
		private int ncol = 10;
		/// <summary>
		/// One cell rectangle per printed column, refilled by MeasureRow for every row.
		/// </summary>
		private Rectangle[] cellrects = new Rectangle[10];
// column widths for symbol table print
		private int[] colWidth = new int[]{70,100,0,0,50,50,0,50,350,0};

		/// <summary>
		/// validate name when changed
		/// name is unique and cannot be empty
		/// </summary>
		public bool ValidateName(string name, string oldname)
		{
			string newname = name;
			// Returns false to reject the grid edit. Checks run in order: forbidden characters,
			// then an unchanged name is accepted, an empty one refused, then duplicates, then a
			// rename updates the ladder references, and both hashtables for a name with an address.
			dataGrid1.CaptionText = "";
			int ind = newname.IndexOfAny(new char[] {':',';','\\'});
			if (ind != -1)
			{
				dataGrid1.CaptionText = String.Format("Недопустимые символы ':',';','' в имени {0} ",name);
				return false;
			}
			// An unchanged name is accepted before the hashtables are ever built.
			if (name == oldname)
				return true;
			if (name == "")
			{
				dataGrid1.CaptionText = "Имя не задано";
				return false;
			}

			// An empty varatab is taken to mean not yet built.
			if (varatab.Count == 0)
			{
				CreateVarHash();
			}
			// check if varname exists, with an address or without one
			if (varatab.ContainsKey(name) || dvs.Find(name) > -1)
			{
				if (name != oldname)
				{
					dataGrid1.CaptionText = String.Format("Имя {0} уже существует!!!", name);
					return false;
				}
			}
			// check if oldname is changed then set status-line info
			if (varatab.ContainsKey(oldname))
			{
				if (name != oldname)
				{
				dataGrid1.CaptionText = String.Format("Замена имени {0} на {1}", oldname, name);
				int addr = (int)varatab[oldname];
				varatab.Remove(oldname);
				varatab.Add(name,addr);
				if (adrvtab.ContainsKey(addr))
				{
					adrvtab[addr] = name;
				}
				else
				{
				}
				ChangeName(oldname,name);
					return true;
				}
			}
			// A name that varatab doesn't know (a new row, or a row without an address) is
			// accepted without touching the hashtables; the ladder references follow a known name.
			dataGrid1.CaptionText = String.Format("Новое имя {0}", name);
			if (oldname != "")
				ChangeName(oldname,name);
			return true;
		}

		public void ChangeName(string oldname, string newname)
		{
			// Walks every ladder row with Number > -1 and rewrites cells i0..i64 wherever the old
			// name follows C:, S:, D: or R: and ends with a semicolon. The semicolon limits the
			// match to whole names, e.g. 'C:K1;' becomes 'C:K2;' while 'C:K10;' stays.
			DataView view = new DataView(dataset.Tables["Lad"]);
			view.Sort = "Block,Circuit,Number";
			view.RowFilter = "Number > -1";
			for (int n=0; n<view.Count; n++)
			{
				DataRowView row = view[n];
				row.BeginEdit();
				for (int i=0;i<65;i++)
				{
					// The cast requires each of the 65 cells to hold a string.
					string varPoints = (string)row["i"+i];

					varPoints = varPoints.Replace("C:"+oldname+";","C:"+newname+";");
					varPoints = varPoints.Replace("S:"+oldname+";","S:"+newname+";");
					varPoints = varPoints.Replace("D:"+oldname+";","D:"+newname+";");
					varPoints = varPoints.Replace("R:"+oldname+";","R:"+newname+";");

					row["i"+i] = varPoints;
				}
				row.EndEdit();
			}
		}
		public bool CheckAddressExist(int addr, int oldaddr)
		{
			// Rejects an address already in adrvtab and shows it in octal in the caption.
			// Otherwise both hashtables are emptied, and the lookups build them again from the rows,
			// the new address written, since oldaddr -1 names no row.
			if (adrvtab.Count == 0)
				CreateVarHash();
			if (adrvtab.ContainsKey(addr))
			{
				dataGrid1.CaptionText = String.Format("Адрес {0} уже используется", Convert.ToString(addr,8));
				return false;
			}
			else
			{
				varatab.Clear();
				adrvtab.Clear();
				return true;
			}
		}
		public bool CheckDataValid(int dt, int odt)
		{
			// Every value of the Value column is accepted; it has no range check.
			return true;
		}
		public string CreateName(string addrstr, string name, string sz, string memtype)
		{
			// Creates one symbol from typed text and returns a status or error message instead of
			// throwing. Checks run in order: empty name, duplicate name, forbidden characters,
			// then address parsing and range.
			int size = 1;

			if (varatab.Count == 0)
				CreateVarHash();
			string vname = name.Trim();
			if (vname == "")
			{
				return String.Format("Имя не задано",vname);
			}
			if (varatab.ContainsKey(vname))
			{
				return String.Format("Имя {0} уже существует!!!", vname);
			}

			int ind = vname.IndexOfAny(new char[] {':',';','\\'});
			if (ind != -1)
			{
				return String.Format("Недопустимые символы ':',';','\\' в имени {0} ",vname);
			}

			int address = -1;
			if (addrstr == "")
			{
				if (varatab.ContainsKey(vname))
				{
					return String.Format("Имя {0} уже используется", vname);
				}
			}
			else
			{
				try
				{
					// Address text is octal, e.g. '0100' gives 64; the digits 8 and 9 or letters
					// make Convert throw, which yields the error text.
					address = Convert.ToInt32(addrstr.Trim(),8);
				}
				catch
				{
					return String.Format("Недопустимые символы в адресе {0} ",addrstr);
				}

				// 32767 is 077777, the top of the M range in Memtypes.
				if ((address < 0) || (address > 32767))
				{
					return String.Format("Адрес {0} превышает размер памяти.",addrstr);

				}
				if (adrvtab.ContainsKey(address))
				{
					return String.Format("Адрес {0} уже используется", addrstr);
				}
			}
			// type assigned by address if not assigned explicitly
			string defined = memtype;
			if (memtype == "")
				defined = "I";

			string varname = vname;
			if (address > -1)
			{
				// The limits match Memtypes: 0–1023 gives I, 1024–2047 gives F, both size 1, and
				// above 2047 gives M with size 2; e.g. '02000' (1024) gives F.
				if (address > 2047) // more than input and fictitious range
				{
					defined = "M";
					size = 2;
				}
				else
				{
					if (address > 1023)
						defined = "F";
					else
						defined = "I";
					size = 1;
				}
			}
			// default size of variable 1 bit
			if (sz != "авто")
			{
				try
				{
					size = Convert.ToInt32(sz);
					varname = vname+"["+sz.ToString()+"]";
				}
				catch
				{
				}
			}
			// Without an address, varname gets the type prefix (! for I, ? for F, @ for M) before
			// the name and its size so FastVarCreate can read the type back through
			// GetVariableName; names that start with $ get no prefix.
			if ((vname.Substring(0,1) != "$") && (addrstr == ""))
			{
				switch(defined)
				{
					case "I":
					varname = "!" + varname;
					break;
					case "F":
						varname = "?" + varname;
						break;
					case "M":
						varname = "@" + varname;
						break;
				}
			}

			// With an address, the row is added directly with Def M and entered into both
			// hashtables. Otherwise FastVarCreate builds it from the prefixed name with opcode 0.
			if ((address > -1) && (address < 32768))
			{
				AddToSymbolTable(vname,defined,"M",address,size);
				varatab.Add(vname,address);
				adrvtab.Add(address,vname);
				return "Имя: "+vname+" создано.";
			}
			else
				return FastVarCreate(0 ,varname, 0, defined, "S", 0);


		}
		private int MeasureRow(string[] source, Graphics g)
		{
			// Measures each column's text wrapped to its width minus 10 pixels and stores a
			// rectangle of full column width and that height in cellrects. The return is the tallest
			// height, so a long comment makes the whole row taller; +4 adds padding.
			StringFormat drawformat = new StringFormat(StringFormat.GenericDefault); 
			SizeF sz;
			Font font = new Font("Lucida Console",9);
			int maxh = 0;
			for (int i=0;i<ncol;i++)
			{
				sz = g.MeasureString(source[i],font,colWidth[i]-10,drawformat);
				int h = Convert.ToInt32(sz.Height+4);
				maxh = Math.Max(maxh, h);
				this.cellrects[i] = new Rectangle(0,0,colWidth[i],h);
			}
			return maxh;
		}
		public void PrintInit()
		{
			// Call before the first page so printing starts again from the header row.
			prow = 0;
		}
		public bool PrintSymbols(Graphics g, Rectangle bounds, int printpos)
		{
			// Draws rows from prow onward until the page is full. It returns true when rows
			// remain, so the caller should ask for another page, and false when all are printed.
			// Each call starts with a bold header, and rowstep 0 keeps prow unchanged for it.
			topoffset = bounds.Top;
			leftoffset = bounds.Left;
			int nrows = sview.Count;
			// Rows follow Address order and the current RowFilter, so only the rows the grid shows
			// are printed.
			sview.Sort = "Address";
			int rowstep = 1;
			string[] text;
			bool firstrow = true;
			while (prow < nrows)
			{
				DataRowView row = sview[prow];
				StringFormat drawformat = new StringFormat(StringFormat.GenericDefault); 
				Font font = new Font("Lucida Console",9);
				if (firstrow)
				{
					 rowstep = 0;
					text = new string[]{"Адрес","Имя","","","","","","","Комментарий",""};
					font = new Font(font,FontStyle.Bold);
					firstrow = false;
				}
				else
				{
					// Addresses print as five octal digits, e.g. 64 gives '00100'.
					string addr = Convert.ToString((int)row["Address"],8).PadLeft(5,'0');
					text = new string[]{addr,(string)row["Name"],
										   Convert.ToString((int)row["IO"]),
										   (string)row["Size"],
										   (string)row["Def"],
										   (string)row["Type"],
										   row["Hvar"].ToString(),
										   Convert.ToString((int)row["Value"]),
										   (string)row["Comment"],""};

				}
				int newrowheight = MeasureRow(text, g);
				Rectangle rt;
				rt = new Rectangle(bounds.Left, bounds.Top, 2, newrowheight);

				cheight = newrowheight;
				// Rows are drawn while printpos plus the row height stays below bounds.Height,
				// e.g. height 1000, printpos 990 and a row of 20 stop the page. The row that
				// doesn't fit leaves prow unchanged, so it prints first on the next page.
				if ((printpos + cheight) < bounds.Height)
				{
					dwidth = leftoffset+16;
					for (int i=0;i<ncol;i++)
					{
						rt = this.cellrects[i];
						rt.Height = newrowheight;
						// Columns with width 0 in colWidth (IO, Size, Hvar and the last one) are
						// skipped, so only Address, Name, Def, Type, Value and Comment are
						// printed.
						if (rt.Width == 0)
							continue;
						rt.Offset(dwidth+10,printpos);
						g.DrawRectangle(Pens.Gray,rt);
						rt.Offset(4,4);
						g.DrawString(text[i],font,Brushes.Black,rt);
						dwidth += rt.Width;
					}
					printpos += cheight;
					prow += rowstep;
					rowstep = 1;
				}
				else
				{
					return true;
				}
			}
			return false;
		}
		// ============================================================ =============
		/// <summary>
		/// Set symbol table from external dataset
		/// </summary>
		public void SetData(DataSet ds)
		{
			// Binds ds to both grids: the symbol grid through AddSymbolTableStyle, and a read-only
			// reference grid whose filter starts at ID = 0. It then creates dvs sorted by Name for
			// the lookups.
			dataset = ds;

			AddSymbolTableStyle(dataGrid1);
			SetIconIndex(1);

			xview = new DataView(dataset.Tables["XrefTable"]);
			xview.Sort = "ID";
			xview.RowFilter = "ID = 0";
			dataGrid2.DataSource = xview;
			dataGrid2.CaptionText = "Ссылки";
			DataGridTableStyle xrefListStyle = new DataGridTableStyle();
			xrefListStyle.MappingName = "XrefTable";
			xrefListStyle.ReadOnly = true;
			xrefListStyle.RowHeadersVisible = true;
			xrefListStyle.RowHeaderWidth = 15;
			DataGridColumnStyle GridColumnStyle;

			GridColumnStyle = new UneditableBox();
			GridColumnStyle.MappingName = "Type";
			GridColumnStyle.HeaderText = "Тип";
			GridColumnStyle.Width = 50;
			xrefListStyle.GridColumnStyles.Add(GridColumnStyle);

			GridColumnStyle = new UneditableBox();
			GridColumnStyle.MappingName = "Block";
			GridColumnStyle.HeaderText = "Блок";
			GridColumnStyle.Width = 50;
			xrefListStyle.GridColumnStyles.Add(GridColumnStyle);

			GridColumnStyle = new UneditableBox();
			GridColumnStyle.MappingName = "Circuit";
			GridColumnStyle.HeaderText = "Цепь";
			GridColumnStyle.Width = 50;
			xrefListStyle.GridColumnStyles.Add(GridColumnStyle);

			GridColumnStyle = new UneditableBox();
			GridColumnStyle.MappingName = "Count";
			GridColumnStyle.HeaderText = "Count";
			GridColumnStyle.Width = 0;
			xrefListStyle.GridColumnStyles.Add(GridColumnStyle);

			dataGrid2.TableStyles.Add(xrefListStyle);

			dvs = new DataView(dataset.Tables["SymbolTable"]);
			dvs.Sort = "Name";
		}
		private void SetDataFilter(bool io, bool fi, bool mem)
		{
			// Joins the pushed types with OR, e.g. io and mem give "Type='I' OR Type='M'". With
			// all three off the filter is empty, which shows every row, not none.
			bool wasflr = false;
			string rowfilter = "";
			if (io)
			{
				rowfilter = "Type='I'";
				wasflr = true;
			}
			if (fi)
			{
				rowfilter += (wasflr) ? " OR Type='F'" : "Type='F'";
				wasflr = true;
			}
			if (mem)
			{
				rowfilter += (wasflr) ? " OR Type='M'" : "Type='M'";
			}
			sview.RowFilter = rowfilter;
			dataGrid1.DataSource = sview;
		}
		/// <summary>
		/// filter cross-references, corresponding to current selection region
		/// </summary>
		public void dataGrid1_Click(object sender, EventArgs e)
		{
			// Filters the reference grid to the clicked symbol's ID. If the row lookup fails, id
			// stays 0 and the filter becomes ID = 0.
			int index = dataGrid1.CurrentRowIndex;
			int id=0;
			try
			{
				id = (int)((DataView)dataGrid1.DataSource)[index]["ID"];
				dataGrid2.CaptionText = "Ссылки : "+(string)sview[index]["Name"];
			}
			catch
			{
			}
			xview.RowFilter = "ID = "+id.ToString();
		}

		private void SaveNamesToFile()
		{
			// Writes only the rows selected in dataGrid1 into a clone of SymbolTable (same schema,
			// no rows) and exports that one-table DataSet through Compress.Impex. Selection
			// indexes are sview indexes because the grid is bound to sview.
			if (saveFileDialog1.ShowDialog() != DialogResult.OK)
				return;
			string filename = saveFileDialog1.FileName;
			DataSet outds = new DataSet();
			DataTable outtable = dataset.Tables["SymbolTable"].Clone();
			int k=0;
			for (int j=0;j<sview.Count;j++)
			{
				if (dataGrid1.IsSelected(j))
				{
					outtable.ImportRow(sview[j].Row);
					k++;
				}
			}
			outds.Tables.Add(outtable);
			Compress.Impex impex = new Compress.Impex();
			impex.ExportData(outds, filename);
			impex = null;
			MessageBox.Show("Скопировано имен "+k.ToString(), "Завершено");
		}
		private void ReadNamesFromFile()
		{
			// Imports a dataset file and goes on only if it contains a table named SymbolTable.
			if (openFileDialog1.ShowDialog() != DialogResult.OK)
				return;
			string filename = openFileDialog1.FileName;
			Compress.Impex impex = new Compress.Impex();
			DataSet inds;
			inds = (DataSet)impex.ImportData(filename);
			if (!inds.Tables.Contains("SymbolTable"))
			{
				MessageBox.Show("Набор данных не содержит символьной информации","Ошибка импорта имен");
				return;
			}
			ImportNames(inds.Tables["SymbolTable"]);
			impex = null;
		}
		/// <summary>
		///  import names from table into sview
		/// </summary>
		public void ImportNames(DataTable imp)
		{
			// Adds each imported row through sview.AddNew with AllowNew on for the loop, so IDs
			// come from the autoincrement column, not from the file. If a cast fails, the error is
			// shown and the row keeps the fields set before it plus defaults. Afterwards the
			// hashtables are rebuilt and the new rows are selected.
			DataView impview = new DataView(imp);
			ArrayList selectrows = new ArrayList();
			sview.AllowNew = true;
			for (int j=0;j<impview.Count;j++)
			{
				DataRowView impRow = sview.AddNew();
				impRow.BeginEdit();
				try
				{
					impRow["Name"] = (string)impview[j]["Name"];
					impRow["IO"] = (int)impview[j]["IO"];
					impRow["Size"] = (string)impview[j]["Size"];
					impRow["Comment"] = (string)impview[j]["Comment"];
					impRow["Def"] = (string)impview[j]["Def"];
					impRow["Type"] = (string)impview[j]["Type"];
					impRow["Address"] = (int)impview[j]["Address"];
					impRow["Hvar"] = impview[j]["Hvar"].ToString();
					impRow["Value"] = (int)impview[j]["Value"];
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.ToString(),"Ошибка импорта имен");
				}
				impRow.EndEdit();
				// The row index recorded for selection is sview.Count-1 right after each add.
				selectrows.Add(sview.Count-1);
			}
			sview.AllowNew = false;
			CreateVarHash();
			for (int j=0;j<selectrows.Count;j++)
			{
				int irow = (int)selectrows[j];
				dataGrid1.Select(irow);
			}
		}
		/// <summary>
		/// symbol table visualization and control
		/// </summary>
		private void tb_ButtonClick(System.Object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Cases follow the button order set in the constructor; index 4 and 7 are separators,
			// and index 4 does nothing.
			switch (toolBar1.Buttons.IndexOf(e.Button))
			{
					// add names
				case 0:
					if (adsdlg == null)
					{
						adsdlg = new AddSymbols(this);
						adsdlg.Disposed+=new EventHandler(adsdlg_Disposed);
						adsdlg.Show();
					}
					break;
					// show xref
				case 1:
					// Hiding the reference grid lets the symbol grid fill the window; showing it
					// restores the top/fill layout.
					dataGrid2.Visible = !dataGrid2.Visible;
					if (dataGrid2.Visible)
					{
						dataGrid1.Dock = DockStyle.Top;
						dataGrid2.Dock = DockStyle.Fill;
					}
					else
					{
						dataGrid1.Dock = DockStyle.Fill;
					}
					break;
					// delete / show unused symbols
				case 2:
					DeleteUnusedNames();
					break;
					// remove sort filter
				case 3:
					// Sorting by ID shows rows in creation order; PrintSymbols sets Address order
					// again.
					sview.Sort = "ID";
					break;
				case 4:
					break;
					// read names
				case 5:
					ReadNamesFromFile();
					break;
					//save names
				case 6:
					SaveNamesToFile();
					break;
				// set data filter
				// ===============
				case 8:
					tbFilterIO.Pushed = !tbFilterIO.Pushed;
					SetDataFilter(tbFilterIO.Pushed,tbFilterFI.Pushed,tbFilterMB.Pushed);
					break;
				case 9:
					tbFilterFI.Pushed = !tbFilterFI.Pushed;
					SetDataFilter(tbFilterIO.Pushed,tbFilterFI.Pushed,tbFilterMB.Pushed);
					break;
					// toggle memory bank select
				case 10:
					tbFilterMB.Pushed = !tbFilterMB.Pushed;
					SetDataFilter(tbFilterIO.Pushed,tbFilterFI.Pushed,tbFilterMB.Pushed);
					break;
			}

		}
		/// <summary>
		/// remove names (or show unused) which are not in xref table
		/// </summary>
		public void DeleteUnusedNames()
		{
			DialogResult result;
			// With a selection, deletes the selected rows after confirmation. Without one, it
			// selects every symbol that has no reference row. Indexes are gathered from the bottom
			// up, so each delete leaves the lower indexes still to be deleted in place.
			int nsel = 0;
			ArrayList selected = new ArrayList();
			for (int j=sview.Count-1;j>=0;j--)
			{
				if (dataGrid1.IsSelected(j))
				{
					selected.Add(j);
					nsel++;
				}
			}
			if (nsel > 0)
			{
				result = MessageBox.Show("Подтвердите удаление "+nsel.ToString()+" имен", "Удаление выделенных имен",MessageBoxButtons.OKCancel);
				if (result == DialogResult.Cancel)
					return;
				// block tables view until work is done
				project.iFregat.WaitState(true);
				// While rows are deleted the grid shows an empty clone view with the same filter
				// and sort; it is bound back to sview afterwards.
				DataTable filteredtable = dataset.Tables["SymbolTable"].Clone();
				DataView filteredview = filteredtable.DefaultView;
				filteredview.RowFilter = sview.RowFilter;
				filteredview.Sort = sview.Sort;
				dataGrid1.DataSource = filteredview;
				sview.AllowDelete = true;

				int row = -1;
				for (int j=0; j < selected.Count;j++)
				{
					row = (int)selected[j];
					sview[row].Delete();
					// WaitState is sent again every 10 rows during the loop.
					if (j%10 == 0) project.iFregat.WaitState(true);
				}
				sview.AllowDelete = false;
				dataGrid1.DataSource = sview;
				
				CreateVarHash();
				project.iFregat.WaitState(false);
			}
			else // show unused
			{
				result = MessageBox.Show("Неиспользуемые имена будут отмечены.\n\rРекомендуется предварительно провести сборку проекта.","Неиспользуемые имена",MessageBoxButtons.OKCancel);
				if (result == DialogResult.Cancel)
					return;
				project.iFregat.WaitState(true);
				// Clearing the row filter makes the search cover every symbol; the filter stays
				// cleared afterwards even though the filter buttons remain pushed.
				sview.RowFilter = "";
				for (int j=sview.Count-1;j>=0;j--)
				{
					// A symbol counts as unused when xview shows no rows for its ID; those rows
					// come from FindVariable, so they reflect the last build.
					int id=(int)sview[j]["Id"];
					xview.RowFilter = "ID = "+id.ToString();
					if (xview.Count == 0)
					{
						try
						{
							dataGrid1.Select(j);
						}
						catch(Exception ex)
						{
							MessageBox.Show(ex.Message);
						}
					}
					if (j%10 == 0) project.iFregat.WaitState(true);
				}
				project.iFregat.WaitState(false);
				sview.AllowNew = false;
			}
		}
		/// <summary>
		/// returns a table of the names, which are used in this block circuits
		/// </summary>
		public DataTable UsedNames(int blk)
		{
			// Returns a new table with the SymbolTable schema that holds each symbol referenced in
			// block blk once. localview looks up the ID in the result before importing, so several
			// references to one ID give a single row.
			DataTable table = dataset.Tables["SymbolTable"].Clone();
			DataView localview = new DataView(table);
			// find names, which are used in xrefs
			DataView blockview = new DataView(dataset.Tables["XrefTable"]);
			blockview.RowFilter = "Block = "+blk.ToString();
			blockview.Sort = "Id";
			// fill selectable rows

			DataView filteredview = new DataView(dataset.Tables["SymbolTable"]);
			foreach (DataRowView r in blockview)
			{
				int id = (int)r["ID"];
				localview.RowFilter = "ID = "+id.ToString();
				if (localview.Count == 0)
				{
					filteredview.RowFilter = "ID = "+id.ToString();
					if (filteredview.Count > 0)	// a symbol deleted since the build leaves its references
						table.ImportRow(filteredview[0].Row);
				}
			}
			return table; // this view will be used in autonames for CXL
		}

		// returns variable type from prefix and strips it from varname
		public string GetVariableName(ref string varname)
		{
			// Reads a one-character type prefix: ! gives I, ? gives F, @ gives M and $ gives A
			// (direct address), and strips it when recognized. E.g. '?K5' becomes 'K5' and returns
			// F, while 'K5' returns empty and stays. Text shorter than 2 characters returns empty.
			if (varname.Length<2)
				return "";
			string vtype = "";
			switch(varname.Substring(0,1))
			{
				case "!":
					vtype = "I";
					break;
				case "?":
					vtype = "F";
					break;
				case "@":
					vtype = "M";
					break;
				case "$":
					vtype = "A";
					break;
			}
			if (vtype != "")
			{
				varname = varname.Substring(1);
			}
			return vtype;
		}
		// for arrays, index can be added to name by "[]" bracket
		public int GetVariableIndex(ref string basename)
		{
			// Splits 'NAME[n]' into 'NAME' and n, raising n below 1 to 1, e.g. 'X[4]' gives X and
			// 4, and 'X[0]' gives X and 1. Without '[' (or with '[' first) it returns 0 and leaves
			// the name. Non-numeric index text throws inside, is caught, and returns 0 with the
			// name unchanged.
			int index = 0;
			int mbracket = 0;
			try
			{
				mbracket = basename.IndexOf("[");
				if (mbracket > 0)
				{
					string ssize = basename.Substring(mbracket+1).TrimEnd(']');
					index = Math.Max(Convert.ToInt32(ssize,10),1);
					basename = basename.Substring(0,mbracket);
				}
			}
			catch{}
			return index;

		}
		/// <summary>
		/// looks in symbol table to find or create name
		/// basic opcode is used to detect output variable disignation
		/// var - basic variable, starting with prefixes? for fictitious, ! for io, @ for data memory or without prefix for autonumbering
		/// the prefix is always skipped
		/// symbol table view is passed without rowfiltering 
		/// and we sort it if necessary
		/// user-entered names are stored without square brackets
		/// automatic names names include default sizr of array
		/// direct addresses can be sotored either as function output varname or without prefix as direct address
		/// </summary>
		public string FastVarCreate(int opcode ,string var, int par, string type, string parname, int nfun)
		{
			//------------ determine variable type, name and array size

			if (var.Length<2)
				return var;
			// Returns the name ladder code should use. Text shorter than 2 characters, or without
			// a known prefix, comes back without a row being added.
			string basename = var;
			string vtype = GetVariableName(ref basename); // determine type by variable prefix - mem,io,fm, do not filter colors
			if (vtype == "") // skip numbers
				return basename;
			string varname = basename;
			// vbs is 0 when there is no [n] index and n (at least 1) otherwise; it decides between
			// the single-bit path and the array path below.
			int vbs = GetVariableIndex(ref varname); // determine array size
			int vnbits = 1;
			// search symbol table with filter off  ==================
			DataView evs = new DataView(dataset.Tables["SymbolTable"]);
			evs.Sort = "Name";
			evs.RowFilter = "";
			int rowfound = -1;
			int varadd = -1;
			bool directaddress = false;
			// var name is now converted to basename without standard prefixes
			// if opcode is OUT, varname is interpreted as a direct address, else as a standard name
			if (vtype == "A")
			{
				// convert string to address
				try
				{
					// For $ names the rest is an octal address, e.g. '$00100' gives 64; bad digits
					// return '???'.
					varadd = Convert.ToInt32(varname,8);
				}
				catch
				{
					return "???";
				}
				// varname for addresses was converted to basename (name without prefix) a few steps before
				// find name corresponding to given address in VarList
				string oldvar = FindVariableNameByAddress(varadd);
				// An address that already has a name reuses it, so Find below usually locates the
				// existing row.
				if (oldvar != "???")
				{
					varname = oldvar;
				}
				else // create variable from address
				{
					if (varadd < 1024)
					{
						vtype = "I";
						if (vbs == 0) vbs = 1;
					}
					else if (varadd < 2048)
						{
							vtype = "F";
							if (vbs == 0) vbs = 1;
						}
						else
						{
							vtype = "M";
							if (vbs == 0) vbs = 2;
						}
					// The stored name is $ plus the octal digits padded to five, e.g. '$100'
					// becomes '$00100'; both hashtables get the entry before the row is added.
					varname = "$"+varname.PadLeft(5,'0');
					if (!varatab.ContainsKey(varname))
					{
						varatab.Add(varname,varadd);
					}
					adrvtab[varadd] = varname;
					directaddress = true;
				}
			}
			// evs is sorted by Name, so Find matches the whole name text.
			rowfound = evs.Find(varname);
			if (rowfound == -1)
			{
				// segnals for out block are allways defsigned before segnals for input block
				// output for 'set' opcode is marked with IO type 2
				if (opcode == 30) vnbits = 2;
				int ado = 0;
				// create name for digital out
				if ((opcode > 30) && (parname == "C"))
				{
					vtype = "F";
					if (opcode == 31) ado=1;
					if (opcode == 32) ado=2;
					if (opcode == 33) {
						if (nfun == -1)
						{
							ado = 3;
						}
						else
						{
							// functionview is static, so this Sort stays set for later calls.
							functionview.Sort = "Fn";
							int row = functionview.Find(nfun);
							if (row > -1)
							{
								ado = ((string)functionview[row]["Outbits"]).Length;
							}
						}
					}
				}
				if (vbs == 0)
				{
					if (directaddress)
					{
						AddToSymbolTable(varname,vtype,"M",varadd,1);
					}
					else
					{
						AddToSymbolTable(varname,vtype,vnbits,1);
					}
					// The extra names follow the base one. A direct address gets the next
					// addresses, e.g. varadd 64 with ado 2 adds $00101 and $00102; a named symbol
					// gets NAME[1], NAME[2].
					for (int j=0;j<ado;j++)
					{
						if (directaddress)
						{
							AddToSymbolTable("$"+Convert.ToString(varadd+j+1,8).PadLeft(5,'0'),vtype,"M",varadd+j+1,1);
						}
						else
						{
							AddToSymbolTable(varname+"["+(j+1).ToString()+"]",vtype,vnbits,1);
						}
					}
				}
				else // create new array variable
				{
					// Array path: a single row with DataSize vbs and no extra names; returns at
					// once.
					if (directaddress)
					{
						AddToSymbolTable(varname,vtype,"M",varadd,vbs);
					}
					else
					{
						AddToSymbolTable(varname,vtype,vnbits,vbs);
					}
					return varname;
				}
			}
			else
			{
				// check, if first used as output
				if ((opcode > 29)&&(vtype == "I"))
				{
					evs[rowfound]["IO"]=2;
				}
			}

			return varname;
		}
		// supports resizing regular variables and must be called from OutVar 
		public void ChangeVarAddress(string basename, int address)
		{
			DataView evs = new DataView(dataset.Tables["SymbolTable"]);
			evs.Sort = "Name";
			evs.RowFilter = "";
			int rowfound = -1;
			string vtype = "I";
			if (address > 2047)
			{
				vtype = "M";
			}
			else if (address > 1023)
				vtype = "F";
			rowfound = evs.Find(basename);
			if (rowfound == -1)
				return;
			DataRowView row = evs[rowfound];
			string dtype = (string)row["Def"];
			if (dtype != "M")
				return;
			row.BeginEdit();
			row["Address"] = address;					
			row["Type"] = vtype;					
			row.EndEdit();
			if (varatab.ContainsKey(basename))
			{
				varatab[basename] = address;
			}
		}

		// Mono: сетка символов (окна или панели редактора), показанная без строк, зависает, когда под ней появляется
		// первая строка; на это время отвязываем каждую сетку, чей вид пуст
		private Hashtable UnbindEmptyGrids()
		{
			Hashtable shown=new Hashtable();
			foreach (DataGrid g in symgrids)
				if (g.DataSource is DataView && ((DataView)g.DataSource).Count==0)
				{
					shown[g]=g.DataSource;
					g.DataSource=null;
				}
			return shown;
		}

		/// <summary>
		/// adds one entry in io symbol table with one bit long size
		/// </summary>
		public void AddToSymbolTable(string varnew, string vtype, int IOtype, int size)
		{
			// Adds a row without an address (Address stays -1, Def stays A) and selects grid row
			// 0.
			DataTable symtable = dataset.Tables["SymbolTable"];
			DataRow NewRow=symtable.NewRow();
			NewRow["Name"]=varnew; // raw name without '$' included
			if (vtype == "")
				vtype = "I";
			NewRow["Type"]=vtype; // io or mem type: I,F,M
			NewRow["IO"]=IOtype; // used as output -> 1
			NewRow["DataSize"]=size; // data bit size (1 for relay logic)
			Hashtable shown=UnbindEmptyGrids();
			symtable.Rows.Add(NewRow);
			// AcceptChanges commits the whole table, including any other pending edits, so the new
			// row is not a pending change.
			symtable.AcceptChanges();
			foreach (DictionaryEntry e in shown) ((DataGrid)e.Key).DataSource=e.Value;
			if (dataGrid1.IsHandleCreated) dataGrid1.Select(0);	// Mono: the grid of a window never shown has no rows to select
			dataGrid1.Refresh();
		}
		/// <summary>
		/// adds one entry to symbol table  - used for direct address creation
		/// </summary>
		public void AddToSymbolTable(string varnew, string vtype, string deftype, int addr, int size)
		{
			// Adds a row with an explicit address and Def, commits the table, then selects the row
			// if sview.Find locates addr under its current sort key, which is Address unless
			// toolbar button 3 changed it.
			DataTable symtable = dataset.Tables["SymbolTable"];
			DataRow NewRow=symtable.NewRow();
			NewRow["Name"]=varnew; // raw name without '$' included
			if (vtype == "")
				vtype = "I";
			NewRow["Type"]=vtype;
			NewRow["IO"]=0;
			NewRow["Def"]=deftype;
			NewRow["Address"]=addr;
			NewRow["DataSize"]=size; // data bit size (1 for relay logic)
			Hashtable shown=UnbindEmptyGrids();	// Mono: как выше
			symtable.Rows.Add(NewRow);
			symtable.AcceptChanges();
			foreach (DictionaryEntry e in shown) ((DataGrid)e.Key).DataSource=e.Value;
			int nrow = sview.Find(addr);
			if (nrow > -1 && dataGrid1.IsHandleCreated)	// Mono: the grid of a window never shown has no rows to select
			{
				dataGrid1.Select(nrow);
				dataGrid1.Refresh();
			}
		}

		// ==========================================================================
		// search functions
		// ================
		// search and replace
		private int srccol = 0;
		/// <summary>
		/// Search cursor: srcrow indexes sview, srccol indexes srccolumns, and srcpos is the
		/// character offset. srcscope is the last column index searched, e.g. 0 searches only Name
		/// and 2 searches Name, Comment and Hvar.
		/// </summary>
		private int srcpos = 0;
		private int srcscope = 0;
		private int srcrow = 0;
		private bool entire=false;
		private bool srccase = false;
		private string what="";
		private string origto="";
		private string[] srccolumns = new string[]{"Name","Comment","Hvar"};
		/// <summary>
		/// Grid column positions of Name, Comment and Hvar in the symbol table style, used by
		/// ShowCell to set the current cell.
		/// </summary>
		private int[] srccoln = new int[]{2,9,8};
		//==================================
		public bool FindFirst(string _what, string _to, int _srcscope , bool _case, bool _entire)
		{
			// Puts the cursor before the first cell and stores the options. When case-insensitive,
			// the pattern is lowered once here and each cell is lowered in GetCurrentString, so
			// both sides match. An empty pattern returns false at once.
			srccol = -1;
			srcpos = -1;
			srcrow = 0;
			srcscope = _srcscope;
			entire=_entire;
			srccase = _case;
			origto = _to;

			if (_what == "") return false; // no nothing to search

			what = (_case) ? _what : _what.ToLower();
			return Find();

		}
		private string GetCurrentString()
		{
			// Returns the cursor cell's text, lowered when case-insensitive; any failure, such as
			// srccol at -1 or a non-string cell, gives empty text.
			string s1 = "";
			string res;
			try
			{
				s1 = (string)sview[srcrow][srccolumns[srccol]];
				res = (srccase) ? s1 : s1.ToLower();
			}
			catch
			{
				res = "";
			}
			return res;
		}
		public void Replace()
		{
			// Replaces the match at srcpos in the cursor cell with the replacement text, e.g.
			// 'PUMP1' with 'UMP' found at 1 and replacement 'AN' gives 'PAN1'.
			string s1="";
			string s2="";
			try
			{
				s1 = (string)sview[srcrow][srccolumns[srccol]];
			}
			catch
			{
			}
			if (srcpos > 0)
				s2 = s1.Substring(0,srcpos);
			s2 += origto;
			if (srcpos < (s1.Length-1))
				s2 += s1.Substring(srcpos+what.Length);
			if (srccolumns[srccol] != "Name" || ValidateName(s2, s1))	// a name is checked and renamed as in the grid
			{
				sview[srcrow][srccolumns[srccol]] = s2;
				// the cell's box, opened by ShowCell, would write the old text back when the grid leaves it
				DataGridTextBoxColumn box = dataGrid1.TableStyles["SymbolTable"].GridColumnStyles[srccolumns[srccol]] as DataGridTextBoxColumn;
				if (box != null)
					box.TextBox.Text = s2;
			}
		}
		public bool Find()
		{
			// Continues from the cursor. In substring mode it steps srcpos and scans with IndexOf,
			// and moves to the next column when the pattern no longer fits. In whole-cell mode it
			// steps columns and compares the text. Past srcscope it moves to the next row, and it
			// returns false after the last sview row. The starting column -1 yields empty text,
			// which moves the cursor to column 0.
			bool fnd = false;
			string s1 = "";
			while (!fnd)
			{
				if (entire)
					srccol++;
				else
					srcpos++;
				if (srccol > srcscope)
				{
					srcrow++;
					if (srcrow >= sview.Count)
						return false;
					srccol = 0;
					srcpos = 0;
				}
				s1 = GetCurrentString();
				if (!entire)
					if ((srcpos+what.Length) > s1.Length)
				{
					srcpos = -1;
					srccol++;
					continue;
				}
				if (s1.Length == 0)
				{
					srccol++;
					continue;
				}
				if (entire)
				{
					if (s1 == what)
					{
						srcpos = 0;	// the hit is the whole cell, for Replace
						ShowCell();
						return true;
					}
				}
				else
				{
					srcpos = s1.IndexOf(what,srcpos);
					if (srcpos >= 0)
					{
						ShowCell();
						return true;
					}
					else
						srccol++;

				}
			}
			return false;
		}
		private void ShowCell()
		{
			// Sets the grid's current cell to the match and selects the matched characters in the
			// column's edit box; Hvar's list column has no such box, so its hit is only made current.
			// srcrow lines up with grid rows because the grid shows sview.
			DataGridColumnStyle cs = dataGrid1.TableStyles["SymbolTable"].GridColumnStyles[srccolumns[srccol]];
			DataGridTextBoxColumn csb = cs as DataGridTextBoxColumn;
			dataGrid1.CurrentCell = new DataGridCell(srcrow,srccoln[srccol]);
			if (csb == null)
				return;
			int spos = 0;
			if (!entire)
			{
				spos = srcpos;
			}
			csb.TextBox.SelectionStart = spos;
			csb.TextBox.SelectionLength = what.Length;
			csb.TextBox.Select();
		
		}


		/// <summary>
		/// for fast name|addr retrieval creates 2 hashtables, one for names, another for addresses
		/// </summary>
		public void CreateVarHash()
		{
			// Rebuilt from dvs, which has no filter; rows with Address -1 are left out. A row
			// whose name is already present is skipped, and one whose address is taken keeps its
			// name entry but adds no address entry.
			varatab = new Hashtable();
			adrvtab = new Hashtable();
			foreach (DataRowView r in dvs)
			{
				string vname = "";
				int vaddr = -1;
				try
				{
					vname = (string)r["Name"];
					vaddr = (int)r["Address"];
					if (vaddr > -1)
					{
						varatab.Add(vname,vaddr);
						adrvtab.Add(vaddr, vname);
					}
				}
				catch
				{
				}
			}
		}
		/// <summary>
		/// variable name with index may be in fullname - strip index [] and find address
		/// if variable not found, -1 is returned
		/// </summary>
		public int FindVariableAddressByName(string fullname)
		{
			// Tries the full text first, then the base name plus the index, e.g. with X at 64,
			// 'X[3]' returns 67. Names without an address are not in varatab, so they return -1.
			if (fullname == "")
				return -1;
			if (varatab.Count == 0) // nothing found or table not created yet
				CreateVarHash();
			string varname = fullname;
			if (varatab.ContainsKey(fullname))
			{
				return (int)varatab[fullname];
			}
			int index = GetVariableIndex(ref varname); // by conventions GetVariableIndex strips 
													// array and gets index from name with []
			// variable not found or has index
			if (!varatab.ContainsKey(varname)) // variable not found
			{
				return -1;
			}
			else
			{
				return (int)varatab[varname] + index;
			}
		}
		// looks in hash table for variable name by address 
		// returns "???" if unknown address
		public string FindVariableNameByAddress(int addr)
		{
			// -1 returns empty text, and unknown addresses return '???', the value FastVarCreate
			// tests for.
			if (addr == -1)
				return "";
			if (adrvtab.Count == 0) // nothing found or table not created yet
				CreateVarHash();

			if (adrvtab.ContainsKey(addr))
			{
				return (string)adrvtab[addr];
			}
			else return "???";

		}
		/// <summary>
		/// searches for variable in symbol table - returns address if found
		/// or: -1 undefined variable gven
		///     -2 index out of range
		/// </summary>
		public int FindVariable(string fullname)
		{
			// Looks up the exact text in dvs first, so a row stored as 'X[4]' matches with index
			// 0; otherwise it uses the base name and its index. If the index is beyond DataSize-1
			// it returns -2, e.g. X at 64 with DataSize 4: 'X[3]' gives 67 and 'X[4]' gives -2.
			// Find requires dvs to be sorted by Name.
			if (fullname == "")
				return -1;
			string varname = fullname;
			int index = GetVariableIndex(ref varname);
			int varaddress = 0;
			int rescode = dvs.Find(fullname);
			if (rescode != -1)
			{
				index = 0;
			}
			else
			{
				rescode = dvs.Find(varname);
			}
			if (rescode == -1)
			{
				return -1;
			}

			int id = (int)dvs[rescode]["ID"];
			int size = (int)dvs[rescode]["DataSize"];
			if (index > (size-1))
				return -2;
			if (dvs[rescode]["Def"].ToString() == "M")
			{
				varaddress = (int)dvs[rescode]["Address"]+index;
			}
			else
			{
				varaddress = (int)dvs[rescode]["Address"]+index;
			}

			return varaddress;
		}
		// fetch comment, associated with variable
		public int FindVariable(string fullname, ref string comment)
		{
			// Same lookup, and also passes back the row's Comment; it sorts dvs by Name for the
			// lookup, keeping the previous sort in sortkey.
			if (fullname == "")
				return -1;
			string varname = fullname;
			int index = GetVariableIndex(ref varname);
			int varaddress = 0;
			string sortkey = dvs.Sort;
			dvs.Sort = "Name";
			int rescode = dvs.Find(fullname);
			if (rescode != -1)
			{
				index = 0;
			}
			else
			{
				rescode = dvs.Find(varname);
			}
			if (rescode == -1)
			{
				dvs.Sort = sortkey;
				return -1;
			}

			int id = (int)dvs[rescode]["ID"];
			int size = (int)dvs[rescode]["DataSize"];
			if (index > (size-1))
				return -2;
			if (dvs[rescode]["Def"].ToString() == "M")
			{
				varaddress = (int)dvs[rescode]["Address"]+index;
			}
			else
			{
				varaddress = (int)dvs[rescode]["Address"]+index;
			}
			comment = (string)dvs[rescode]["Comment"];
			dvs.Sort = sortkey;
			return varaddress;
		}
		/// <summary>
		/// returns specified variable address and adds string to refer table
		/// searches full name and optionally shortname (indexless)
		/// </summary>
		public int FindVariable(string fullname, string reftype, int blk, int circ, ref string errtxt)
		{
			// Same lookup as the first overload. On success it records a reference row (ID, type,
			// block, circuit, Count 1), and reftype 'W' also counts a write for the address so
			// IsAddressTwoIO can spot two writers. An unknown name adds a line to errtxt and
			// returns -1.
			if (fullname == "")
				return -1;
			string varname = fullname;
			int index = GetVariableIndex(ref varname);
			int varaddress = 0;
			int rescode = dvs.Find(fullname);
			if (rescode != -1)
			{
				index = 0;
			}
			else
			{
				rescode = dvs.Find(varname);
			}
			if (rescode == -1)
			{
				errtxt = errtxt+"Не найдена переменная с именами "+fullname+" или "+varname+"\n\r";
				return -1;
			}

			int id = (int)dvs[rescode]["ID"];
			int size = (int)dvs[rescode]["DataSize"];
			if (index > (size-1))
				return -2;
			if (dvs[rescode]["Def"].ToString() == "M")
			{
				varaddress = (int)dvs[rescode]["Address"]+index;
			}
			else
			{
				varaddress = (int)dvs[rescode]["Address"]+index;
			}
			if (reftype == "W") AddAddressTwoIO(varaddress);
			// Rows go straight into the table, so xview shows them whenever its filter matches the
			// ID.
			DataRow row = xview.Table.NewRow();
			row["ID"] = id;
			row["Type"] = reftype;
			row["Block"] = blk;
			row["Circuit"] = circ;
			row["Count"] = 1;
			xview.Table.Rows.Add(row);

			return varaddress;
		}

		/// <summary>
		/// used to check changes in memory format, call AcceptChanges to restore editing
		/// </summary>
		public bool SynchronizeAddress(ref string errtxt)
		{
			// discard all editing changes
			DataTable symtable = dataset.Tables["SymbolTable"];
			// Commits every pending edit in SymbolTable, recreates dvs sorted by Name, and clears
			// the write counts before a new pass; it always returns true.
			symtable.AcceptChanges();
			dvs = new DataView(dataset.Tables["SymbolTable"]);
			dvs.Sort = "Name";
			Reset2IO(); // reset io variables for order phase
			return true;
		}
		public void SynchronizeFormatAddress()
		{
			// Rebuilds the name and address hashtables from dvs.
			CreateVarHash();
		}
		private void dataGrid2_Click(object sender, EventArgs e)
		{
			// Opens the ladder editor at the clicked reference's block and circuit, parsed as
			// decimal; a bad index or bad text is ignored.
			int index = dataGrid2.CurrentRowIndex;
			int blk=0;
			int circ=0;
			try
			{
				blk=Convert.ToInt32((string)xview[index]["Block"],10);
				circ=Convert.ToInt32((string)xview[index]["Circuit"],10);
				project.program.ShowEditor(blk,circ);
			}
			catch
			{
			}
		}


		private void SymbolTable_Layout(System.Object sender, System.Windows.Forms.LayoutEventArgs e)
		{
			// Each Layout event enlarges the window by one pixel in each direction and repaints.
			Size = new Size(Size.Width+1,Size.Height+1);
			Refresh();
		}

		private void SetDropEvents()
		{
			this.dataGrid1.DragOver+=new DragEventHandler(dataGrid1_DragOver);
			this.dataGrid1.DragDrop+=new DragEventHandler(dataGrid1_DragDrop);
			this.dataGrid1.DragEnter+=new DragEventHandler(dataGrid1_DragEnter);
			this.dataGrid1.DragLeave+=new EventHandler(dataGrid1_DragLeave);
		}
		private void dataGrid1_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Only string data is accepted, as a copy; other data shows a message box on every
			// DragOver event.
			if (!e.Data.GetDataPresent(typeof(string)))
			{
				e.Effect = DragDropEffects.None;
				MessageBox.Show("None - no string data.");
			}
			else
				e.Effect = DragDropEffects.Copy;
		}

		private void dataGrid1_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(string)))
			{
				DataGrid.HitTestInfo hit;
				Point p;
				p=dataGrid1.PointToClient(new Point(e.X, e.Y));
				hit=dataGrid1.HitTest(p.X, p.Y);
				// Drops outside a cell are ignored.
				if(hit.Type!=DataGrid.HitTestType.Cell) 
					return;
				int hitindex = dataGrid1.HitTest(p.X, p.Y).Row;
				int hitcolumn = dataGrid1.HitTest(p.X, p.Y).Column;
				DataView ss = (DataView)dataGrid1.DataSource;
				string columnid = dataGrid1.TableStyles[ss.Table.TableName].GridColumnStyles[hitcolumn].MappingName;
				string tname = (string)e.Data.GetData(typeof(string));
				Fregat ixrovel = project.GetParent();
				int itype=0;
				string atype = "F";
				string mtype = "M";
				// This local dvs hides the field of the same name.
				DataView dvs = ixrovel.hwconfig.ReadModulespec(tname, ref itype);
				if (dvs == null)
				{
					return;
				}
				if (itype == 2)
				{
					atype = "I";
					mtype = "A";
				}
				
				DialogResult result = MessageBox.Show(this, "Требуется подтверждение действия:\r\n"+
					"Создать символические имена для модуля\r\n"+
					"'"+tname+"'\r\n"+
					"Количество имен: "+dvs.Count.ToString(),"Автоматическое создание имен",MessageBoxButtons.YesNo);
				if (result == DialogResult.No)
					return;
				// Name and Comment come from the module row, IO takes its Type number, and Address
				// takes its Contact value.
				sview.AllowNew = true;	// как в ImportNames: вид таблицы запрещает AddNew
				for (int iii=0; iii<dvs.Count; iii++)
				{
					DataRowView newRow = sview.AddNew();
					newRow.BeginEdit();
					newRow["Name"] = (string)dvs[iii]["Name"];
					newRow["IO"] = (int)dvs[iii]["Type"];
					newRow["Size"] = "1";
					newRow["Comment"] = (string)dvs[iii]["Comment"];
					newRow["Def"] = mtype;
					newRow["Type"] = atype;
					newRow["Address"] = (int)dvs[iii]["Contact"];
					newRow.EndEdit();
				}
				sview.AllowNew = false;
				dvs = null;
				dataGrid1.Refresh();
			}
		}
		private void dataGrid1_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
		}
		private void dataGrid1_DragLeave(object sender, EventArgs e)
		{
		}

		private void SymbolTable_Enter(object sender, EventArgs e)
		{
		}

		private void SymbolTable_Leave(object sender, EventArgs e)
		{

		}

		private void adsdlg_Disposed(object sender, System.EventArgs e)
		{
			// Clearing the field lets the toolbar or a double-click open a fresh dialog.
			adsdlg = null;
		}

		private void dataGrid1_DoubleClick(object sender, EventArgs e)
		{
			// Same as toolbar button 0: opens the add-symbols dialog unless one is already open.
			if (adsdlg == null)
			{
				adsdlg = new AddSymbols(this);
				adsdlg.Disposed+=new EventHandler(adsdlg_Disposed);
				adsdlg.Show();
			}
			else
			{
			}
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymbolTable));
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid2)).BeginInit();
			this.SuspendLayout();
			// 
			// dataGrid1
			// 
			this.dataGrid1.Size = new System.Drawing.Size(738, 410);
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
			this.dataGrid2.Size = new System.Drawing.Size(738, 410);
			// 
			// SymbolTable
			// 
			this.ClientSize = new System.Drawing.Size(738, 446);
			this.Name = "SymbolTable";
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid2)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Static view over the Functions table, created when the class is first used;
		/// FastVarCreate sorts it by Fn to read a function's Outbits.
		/// </summary>
		private static System.Data.DataView functionview = Fregat.dFunctions.Tables["Functions"].DefaultView;
		protected System.Windows.Forms.ComboBox comboBox1 = new System.Windows.Forms.ComboBox();
		protected System.Windows.Forms.Label Label1 = new System.Windows.Forms.Label();
	}
}
