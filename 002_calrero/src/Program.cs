/*
 * A dockable grid window that lists the project's program blocks from the "Program" table in Order
 * sequence. Toolbar buttons and two drop-down menus let the user create, open, convert between Stl
 * and Lad, reorder, delete, import, export and print blocks. The class also tracks the open Editor
 * windows and keeps an undo list of table snapshots. Find and replace either walks the Lad cells
 * of chosen blocks or hands off to the symbol table, keeping cursor fields between FindFirst and
 * FindNext. BuildCode assigns symbol addresses, turns Lad blocks into Stl and compiles the enabled
 * blocks into a 16384-byte image in PROGRAM.BIN, with initial M values written to DATA.BIN.
 * SetParent and SetData must run before most members, because they supply panel, instance, dataset
 * and dataview.
 */
using System;
using System.Collections;
using System.Data;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Reflection;
using System.IO;

namespace calrero
{
	public class Program : calrero.ServiceGrid
	{
		/// <summary>
		/// Set by LinkProgram from the hardware table. When true, inputs are placed by HLinkRegion
		/// instead of LinkRegion.
		/// </summary>
		private bool useconf=false;
		/// <summary>
		/// Program rows sorted by Block. FindFirst rebuilds this view so FindInBlock can look up a
		/// block's label, type and element count.
		/// </summary>
		private System.Data.DataView findprog;
		/// <summary>
		/// Block numbers to search, in search order. blockpos indexes into this list.
		/// </summary>
		private System.Collections.ArrayList findblocks;
		/// <summary>
		/// Rows of the current search block's type table. columnpos is the index of the row being
		/// scanned, despite its name.
		/// </summary>
		private System.Data.DataView findview;
		/// <summary>
		/// Five parameter slots parsed from one Lad cell, in the order C, N, S, D, R. Replacements
		/// are applied here.
		/// </summary>
		private string[] lads;
		/// <summary>
		/// Copy of lads used for matching. It is lowercased when the search ignores case, so
		/// offsets found here are applied to lads.
		/// </summary>
		private string[] ladso;
		/// <summary>
		/// Index of the next slot in lads to test. A value at or above maxparams makes FindAtRow
		/// read the next cell.
		/// </summary>
		private int ladparam;
		/// <summary>
		/// Each undolist entry is an object[] of {document name, DataTable snapshot, ArrayList of
		/// changed circuits}. undocount is the cursor: entries at or beyond it have been undone.
		/// </summary>
		public System.Data.DataSet undoset;
		public System.Collections.ArrayList undolist=new ArrayList();
		public int undocount=0;
		public System.Data.DataTable circtable=new DataTable();
		public string circtablename="";
		public bool canpaste=false;
		private OutputWindow ow;
		/// <summary>
		/// Build image. BuildThread creates 16384 bytes preset to 0xFF, and CompileStlCircuit
		/// writes instructions at orgaddr. After PROGRAM.BIN is written, the array is replaced for
		/// DATA.BIN.
		/// </summary>
		public byte[] bblock;
		private System.Data.DataTable xreftable;
		/// <summary>
		/// errbuild and errtxt collect build errors across the linking and compiling steps.
		/// BuildCode resets both at the start of each build.
		/// </summary>
		public  bool errbuild=false;
		public string errtxt="";
		/// <summary>
		/// Maps a contact name to an image offset (instruction start + 3) for 4-byte instructions.
		/// Only the first instruction per name is recorded. The map is saved to and loaded from the
		/// "Timers" table.
		/// </summary>
		public Hashtable timers=new Hashtable();

		/// <summary>
		/// Local copy of project.cBlocks, used as the number of a newly created block. The
		/// increments after creation change only this field.
		/// </summary>
		private int Blocks;
		private Findrep findrep;
		private System.Windows.Forms.StatusBarPanel panel;
		public int pboxval;
		private SymbolTable symtable;
		private static System.Data.DataView dw;
		/// <summary>
		/// Overlay text box used to edit the Label and Comment cells, because the grid itself is
		/// set read-only in SetData.
		/// </summary>
		public System.Windows.Forms.TextBox tbox=new System.Windows.Forms.TextBox();
		public System.Windows.Forms.Label pbox=new System.Windows.Forms.Label();
		public string CurrentDoc="";
		/// <summary>
		/// Text gathered by WriteLog(string) and shown by ShowLog. It is cleared only here and in
		/// the constructor.
		/// </summary>
		public string logstr="";

		public calrero.ProjectExplorer project;

		public Program(ProjectExplorer pr)
		{
			// Fills chblocks with 256 empty lists before anything else can ask BlockChanges for a
			// block.
			CreateChBlocks();
            project = pr;
            symtable=project.symtable;
			this.Text="Программа";

			contextMenu2 = new System.Windows.Forms.ContextMenu();
			menuItem3 = new System.Windows.Forms.MenuItem();
			menuItem6 = new System.Windows.Forms.MenuItem();
			menuItem7 = new System.Windows.Forms.MenuItem();

			contextMenu2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {menuItem3,menuItem6,menuItem7});

			menuItem3.Index = 0;
			menuItem3.Text = "STL";
			menuItem3.Click+=new EventHandler(menuItem3_Click);

			menuItem6.Index = 1;
			menuItem6.Text = "LAD";
			menuItem6.Click+=new EventHandler(menuItem6_Click);

			menuItem7.Enabled=false;
			menuItem7.Index = 2;
			menuItem7.Text = "FBD";

			contextMenu3 = new System.Windows.Forms.ContextMenu();
			menuItem13 = new System.Windows.Forms.MenuItem();
			menuItem16 = new System.Windows.Forms.MenuItem();
			menuItem17 = new System.Windows.Forms.MenuItem();

			contextMenu3.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {menuItem13,menuItem16,menuItem17});

			menuItem13.Index = 0;
			menuItem13.Text = "STL";
			menuItem13.Click+=new EventHandler(menuItem13_Click);

			menuItem16.Index = 1;
			menuItem16.Text = "LAD";
			menuItem16.Click+=new EventHandler(menuItem16_Click);

			menuItem17.Enabled=false;
			menuItem17.Index = 2;
			menuItem17.Text = "FBD";	

			// tb_ButtonClick dispatches on each button's position in toolBar1.Buttons, so the case
			// labels 0 to 15 follow this sequence of Add calls, separators included. Inserting or
			// moving a button shifts them.
			ToolBar tb=this.toolBar1;

			tbOpen.ToolTipText="Новый функциональный блок";
			tbOpen.ImageIndex=3;
			tbOpen.Style=ToolBarButtonStyle.DropDownButton;
			tbOpen.DropDownMenu=this.contextMenu2;
			tb.Buttons.Add(tbOpen);

			// One separator instance is added several times. Every Add still counts as one
			// position for the index-based dispatch.
			ToolBarButton tbbsep=new ToolBarButton();
			tbbsep.Style=ToolBarButtonStyle.Separator;
			tb.Buttons.Add(tbbsep);

			tbStl.ToolTipText="Открыть как";
			tbStl.ImageIndex=12;
			tbStl.Style=ToolBarButtonStyle.DropDownButton;
			tbStl.DropDownMenu=this.contextMenu3;
			tb.Buttons.Add(tbStl);

			tb.Buttons.Add(tbbsep);
			tbUp.ToolTipText="Переместить вверх";
			tbUp.ImageIndex=9;
			tb.Buttons.Add(tbUp);

			tbDn.ToolTipText="Переместить вниз";
			tbDn.ImageIndex=10;
			tb.Buttons.Add(tbDn);

			tb.Buttons.Add(tbbsep);
			tbDel.ToolTipText="Удалить блок";
			tbDel.ImageIndex=13;
			tb.Buttons.Add(tbDel);

			tb.Buttons.Add(tbbsep);

			tbBld.ToolTipText="Сборка проекта";
			tbBld.Enabled=true;
			tbBld.ImageIndex=11;
			tb.Buttons.Add(tbBld);

			tbRun.Enabled=true;
			tbRun.ImageIndex=20;
			tbRun.ToolTipText="Сборка и загрузка проекта в ПЛК";
			this.toolBar1.Buttons.Add(tbRun);

			tb.Buttons.Add(tbbsep);

			tbImp.ToolTipText="Импорт блока";
			tbImp.Enabled=true;
			tbImp.ImageIndex=30;
			this.toolBar1.Buttons.Add(tbImp);

			tbExp.ToolTipText="Экспорт блока";
			tbExp.Enabled=true;
			tbExp.ImageIndex=31;
			this.toolBar1.Buttons.Add(tbExp);

			tb.Buttons.Add(tbbsep);

			tbPrn.ToolTipText="Печать программы";
			tbPrn.Enabled=true;
			tbPrn.ImageIndex=22;
			this.toolBar1.Buttons.Add(tbPrn);

			tb.ButtonClick+=new ToolBarButtonClickEventHandler(tb_ButtonClick);
			tb.Visible=true;
			this.Layout+=new LayoutEventHandler(Program_Layout);

			tbox.Visible=false;
			tbox.KeyUp+=new KeyEventHandler(tbox_KeyUp); // Mono: нажатие Enter забирает сетка (DataGrid.ProcessKeyPreview)
			tbox.Leave+=new EventHandler(tbox_Leave);
			tbox.BorderStyle=BorderStyle.None;
			tbox.Multiline=true;

			// The box is a child of the grid, so the bounds taken from GetCellBounds in
			// dataGrid1_MouseDown place it directly over the cell.
			this.dataGrid1.Controls.Add(tbox);

			openFileDialog1=new OpenFileDialog();
			openFileDialog1.Filter="Datasets (*.dataset)|*.dataset";

			findrep=new Findrep(this);

			dataGrid1.AllowSorting=false;
			logstr="";
		}
		public ArrayList chblocks=new ArrayList();

		/// <summary>
		/// Creates one change list per block number from 0 to 255. BlockChanges and Undo index
		/// chblocks directly by block number, so a higher number is out of range.
		/// </summary>
		public void CreateChBlocks()
		{
			for (int i=0;i<256;i++)
			{
				chblocks.Add(new ArrayList());
			}
		}

		/// <summary>
		/// Returns the stored list itself, so callers that add to it change the shared state. Undo
		/// swaps the whole entry for the snapshot's list.
		/// </summary>
		public ArrayList BlockChanges(int nbl)
		{
			return ((ArrayList)chblocks[nbl]);
		}

		/// <summary>
		/// Tells every open editor that the project was saved, so each can clear its own modified
		/// state.
		/// </summary>
		public void ChangesSaved()
		{
			for (int i=0;i<editors.Count;i++)
			{
				Editor ed=(Editor)editors[i];
				ed.EditorSaved();
			}
		}

		private ArrayList editors=new ArrayList();

		public void CloseEditors()
		{
			for (int i=editors.Count-1;i>=0;i--)	// закрытый редактор сам уходит из списка
			{
				Editor ed=(Editor)editors[i];
				ed.Close();
			}
			editors.Clear();
		}

		public void ShowLog()
		{
			MessageBox.Show(logstr);
		}

		public void WriteLog(string what)
		{
			logstr+=what;
			logstr+="\n\r";
		}

		public int CountEditors()
		{
			return editors.Count;
		}

		/// <summary>
		/// Matches a key such as "Lad:Block3" against each editor's caption after trailing '*'
		/// marks are stripped. For example, the caption "Lad:Block3*" matches. ed is reset to null
		/// after each miss, so the result is the first match or null.
		/// </summary>
		public Editor FindDocument(string doc)
		{
			Editor ed=null;
			for (int i=0;i<editors.Count;i++)
			{
				ed=(Editor)editors[i];
				string s=ed.Text;
				s=s.TrimEnd(new char[] {'*'});
				if (s==doc)
				{
					break;
				}
				ed=null;
			}
			return ed;
		}

		// Вызывают LadEditor.Close и StlEditor.Close, которые сами закрывают окно, и закрытие редактора вкладкой
		public void CloseEditor(object ed)
		{
			editors.Remove(ed);
		}

		/// <summary>
		/// Registers an editor. The null check rebuilds the undo list only if undolist was set to
		/// null somewhere else, since the field starts as an empty list.
		/// </summary>
		public void AddEditor(object ed)
		{
			editors.Add(ed);
			if (undolist==null) CreateUndo();
		}

		/// <summary>
		/// Must run before CreateUndo, CreateUndo(...), Undo and BuildThread, which all write to
		/// panel, the second status-bar panel of the parent.
		/// </summary>
		public void SetParent(Telsadex inst)
		{
			instance=inst;
			panel=instance.GetSBar().Panels[1];
			dockpanel=instance.dockPanel;
		}

		/// <summary>
		/// Closes all editors before the window itself, so none is left pointing at a closed
		/// program list.
		/// </summary>
		public void Close()
		{
			this.CloseEditors();
			base.Close();
		}


		private System.Data.DataSet dataset;
		public System.Data.DataView dataview;
		private System.Data.DataView dwlangs;


		public calrero.Telsadex instance;

		/// <summary>
		/// Builds the schema for a new project: the "Program" table of blocks and the "Langs" table
		/// with the three rows Stl, Lad and Fbd. Each Langs row gets an auto-incremented ID.
		/// </summary>
		public void CreateTables(System.Data.DataSet dataset)
		{
			System.Data.DataTable dt=new DataTable("Program");
			System.Data.DataColumn dc=new DataColumn("Block",System.Type.GetType("System.Int32"));
			dt.Columns.Add(dc);
			dc=new DataColumn("Order",typeof(int));
			dt.Columns.Add(dc);
			dc=new DataColumn("Compile",typeof(bool));
			dc.DefaultValue=true;
			dt.Columns.Add(dc);
			dc=new DataColumn("Label",typeof(string));
			dc.DefaultValue="";
			dt.Columns.Add(dc);
			dc=new DataColumn("Type",typeof(string));
			dc.DefaultValue="Stl";
			dt.Columns.Add(dc);
			// The default is given as the string "0", and the DataColumn converts it to its Int32
			// type. The same applies to Elements.
			dc=new DataColumn("Circuits",typeof(int));
			dc.DefaultValue="0";
			dt.Columns.Add(dc);
			dc=new DataColumn("Elements",typeof(int));
			dc.DefaultValue="0";
			dt.Columns.Add(dc);
			dc=new DataColumn("Comment",typeof(string));
			dc.DefaultValue="";
			dt.Columns.Add(dc);

			dataset.Tables.Add(dt);
			// This view is replaced by SetData, which binds the grid to a fresh view over the same
			// table.
			dataview=new DataView(dt);
			dataview.Sort="Order";

			dt=new DataTable("Langs");
			dc=new DataColumn("ID",typeof(System.Int32));
			dc.AutoIncrement=true;
			dt.Columns.Add(dc);
			dc=new DataColumn("Name",typeof(string));
			dc.DefaultValue="";
			dt.Columns.Add(dc);

			System.Data.DataRow dr;
			dr=dt.NewRow();
			dr["Name"]="Stl";

			dt.Rows.Add(dr);
			dr=dt.NewRow();
			dr["Name"]="Lad";

			dt.Rows.Add(dr);
			dr=dt.NewRow();
			dr["Name"]="Fbd";

			dt.Rows.Add(dr);
			dataset.Tables.Add(dt);
			dwlangs=dt.DefaultView;
		}

		/// <summary>
		/// Looks a block up by number in a Block-sorted view of the grid's table. Returns "" when
		/// the number is not present.
		/// </summary>
		public string BlockType(int block)
		{
			System.Data.DataView dv=new DataView(((System.Data.DataView)dataGrid1.DataSource).Table);
			dv.Sort="Block";
			int pos=dv.Find(block);
			if (pos<0) return "";
			string btype=(string)dv[pos]["Type"];
			dv.Dispose();
			return btype;
		}

		/// <summary>
		/// Binds a loaded dataset. The dataset must contain the Langs, FindHistory, ReplaceHistory
		/// and Program tables. Column order matters: dataGrid1_MouseDown uses indices 2 (Compile),
		/// 3 (Label) and 7 (Comment), and AutoSizeGrid measures column 7.
		/// </summary>
		public void SetData(System.Data.DataSet ds)
		{
			dataset=ds;
			dwlangs=dataset.Tables["Langs"].DefaultView;
			
			findrep.SetHistory(dataset.Tables["FindHistory"].DefaultView,dataset.Tables["ReplaceHistory"].DefaultView);

			System.Windows.Forms.DataGridTableStyle DataTableProg = new System.Windows.Forms.DataGridTableStyle();

			DataTableProg.MappingName = "Program";
			DataTableProg.AllowSorting=false;
			DataTableProg.AlternatingBackColor=System.Drawing.Color.WhiteSmoke;
			DataTableProg.RowHeadersVisible=true;
			DataTableProg.RowHeaderWidth=25;

			// Width 0 hides the Block, Order, Circuits and Elements columns, while they still
			// count in the column indices.
			System.Windows.Forms.DataGridColumnStyle BlockColumn = new UneditableBox();
			BlockColumn.MappingName = "Block";
			BlockColumn.HeaderText = "Блок";
			BlockColumn.ReadOnly=true;
			BlockColumn.Width=0;
			DataTableProg.GridColumnStyles.Add(BlockColumn);

			System.Windows.Forms.DataGridColumnStyle OrderColumn = new System.Windows.Forms.DataGridTextBoxColumn();
			OrderColumn.MappingName = "Order";
			OrderColumn.HeaderText = "Order";
			OrderColumn.Width=0;
			DataTableProg.GridColumnStyles.Add(OrderColumn);

			System.Windows.Forms.DataGridColumnStyle CompileColumn = new System.Windows.Forms.DataGridBoolColumn();
			CompileColumn.MappingName = "Compile";
			CompileColumn.HeaderText = "Включен";
			CompileColumn.Width=30;
			DataTableProg.GridColumnStyles.Add(CompileColumn);

			System.Windows.Forms.DataGridColumnStyle LabelColumn = new UneditableBox();
			LabelColumn.MappingName = "Label";
			LabelColumn.HeaderText = "Наименование";
			LabelColumn.Width=200;
			DataTableProg.GridColumnStyles.Add(LabelColumn);

			System.Windows.Forms.DataGridColumnStyle TypeColumn = new UneditableBox();
			TypeColumn.MappingName = "Type";
			TypeColumn.HeaderText = "Вид";
			TypeColumn.ReadOnly=true;
			TypeColumn.Width=50;
			DataTableProg.GridColumnStyles.Add(TypeColumn);

			System.Windows.Forms.DataGridColumnStyle CircuitsColumn = new System.Windows.Forms.DataGridTextBoxColumn();
			CircuitsColumn.MappingName = "Circuits";
			CircuitsColumn.HeaderText = "";
			CircuitsColumn.Width=0;
			DataTableProg.GridColumnStyles.Add(CircuitsColumn);

			System.Windows.Forms.DataGridColumnStyle ElementsColumn = new System.Windows.Forms.DataGridTextBoxColumn();
			ElementsColumn.MappingName = "Elements";
			ElementsColumn.HeaderText = "";
			ElementsColumn.Width=0;
			DataTableProg.GridColumnStyles.Add(ElementsColumn);
			
			System.Windows.Forms.DataGridColumnStyle CommentColumn = new UneditableBox();
			CommentColumn.MappingName = "Comment";
			CommentColumn.HeaderText = "Комментарий";
			CommentColumn.Width=250;
			width=250;
			DataTableProg.GridColumnStyles.Add(CommentColumn);

			// With the grid read-only, edits happen only through dataGrid1_MouseDown: Compile is
			// toggled there and Label or Comment go through tbox.
			dataGrid1.ReadOnly=true;

			dataGrid1.MouseDown+=new MouseEventHandler(dataGrid1_MouseDown);

			// The table style must be added before AutoSizeGrid runs, because AutoSizeGrid reads
			// TableStyles[0].
			this.AddDataTableStyle(DataTableProg,true);

			dataview=new System.Data.DataView(dataset.Tables["Program"]);
			dataview.Sort="Order";
			// Mono: пустая сетка без строки добавления не открывает редактор ячейки при фокусе,
			// а первую добавленную строку показывает только после повторной привязки
			dataview.AllowNew=false;
			dataview.ListChanged+=delegate(object s, ListChangedEventArgs e) { if (e.ListChangedType==ListChangedType.ItemAdded && dataview.Count==1) { dataGrid1.DataSource=null; dataGrid1.DataSource=dataview; } };
			dataGrid1.DataSource=dataview;
			// ReorderBlocks reads dataGrid1.DataSource, so it has to run after the view is bound
			// to the grid.
			ReorderBlocks();
			this.SetIconIndex(2);
			this.DockableAreas=WeifenLuo.WinFormsUI.DockAreas.Float | WeifenLuo.WinFormsUI.DockAreas.Document; 

			Blocks=project.cBlocks;
			dataGrid1.DoubleClick+=new EventHandler(dataGrid1_DoubleClick);
			dataGrid1.CurrentCellChanged+=new EventHandler(dataGrid1_CurrentCellChanged);
			RestoreTimers();
			AutoSizeGrid();
			ChangeBlockType();
		}
		/// <summary>
		/// Starts an empty undo history and shows the count, 0, in the status panel.
		/// </summary>
		public void CreateUndo()
		{
			undolist=new ArrayList();
			undocount=0;
			panel.Text="Undo - " + undocount.ToString();
		}

		public int UndoCount()
		{
			return undocount;
		}

		/// <summary>
		/// Drops every entry at or beyond undocount before appending. Example: with 5 entries and 2
		/// undone (undocount 3), entries 4 and 5 are removed and the new snapshot becomes entry 4,
		/// so undocount is 4.
		/// </summary>
		public void CreateUndo(string docname,DataTable datatable,ArrayList chcircs)
		{
			if (datatable==null) return;	// новый блок: копии до правки нет
			while (undolist.Count>undocount)
			{
				undolist.RemoveAt(undolist.Count-1);
			}
			undolist.Add(new object[] {docname, datatable,chcircs});

			undocount=undolist.Count;
			panel.Text="Undo - " + undocount.ToString();		
		}

		/// <summary>
		/// Undoes only the newest active entry, and only when it belongs to docname. Otherwise
		/// nothing changes.
		/// </summary>
		public void Undo(string docname)
		{
			if (undocount==0) return;
			object[] undoitem=(object[])undolist[undocount-1];
			if ((string)undoitem[0]!=docname) return;
			undocount--;
			// The table named by docname's first three characters, such as "Lad" or "Stl", is
			// replaced wholesale by a copy. The stored snapshot stays intact for later use.
			DataTable dt=((System.Data.DataTable)undoitem[1]).Copy();
			dataset.Tables.Remove(docname.Substring(0,3));
			dataset.Tables.Add(dt);
			Editor ed=null;
			for (int i=0;i<editors.Count;i++)
			{
				ed=(Editor)editors[i];
				int blk=ed.CurrBlock;
				// An editor's document name is its docname plus the block number padded to three
				// digits. For example, "Lad" with block 7 gives "Lad007".
				string dname=ed.docname + blk.ToString().PadLeft(3,'0');
				if (dname==docname)
				{
					if (docname.Substring(0,3)=="Lad")
					{
						LadEditor led=(LadEditor)ed;
						led.DeactivateMe();
					}
					// Restores the block's changed-circuit list to the one saved with the
					// snapshot, clears the editor's own list and rebinds the editor to the new
					// table.
					chblocks[blk]=(ArrayList)undoitem[2];
					ed.chcircs=null;
					ed.SetData(dataset,docname.Substring(0,3));
				}
				ed=null;
			}
			panel.Text="Undo - " + undocount.ToString();
		}

		public void ConvertProject(string oldformat)
		{
		}

		int currblock;
		private WeifenLuo.WinFormsUI.DockPanel dockpanel;

		public void SetCurrentBlock(int blk)
		{
			currblock=blk;
		}

		/// <summary>
		/// Returns false when the block number is not in the Program table. Otherwise it opens or
		/// reuses the block's editor, scrolled to circuit circ.
		/// </summary>
		public bool ShowEditor(int blk,int circ)
		{
			string doctype="";
			string docname="";
			int els=0;
			System.Data.DataView dview=new DataView(dataset.Tables["Program"]);
			dview.Sort="Block";
			int r=dview.Find(blk);
			if (r==-1) return false;
			doctype=(string)dview[r]["Type"];
			docname=(string)dview[r]["Label"];
			els=(int)dview[r]["Elements"];
			ShowEditorByParams(blk,circ,doctype,docname,els);
			return true;
		}

		public string CurrentDocName()
		{
			System.Data.DataView dview=new DataView(dataset.Tables["Program"]);
			dview.Sort="Block";
			int r=dview.Find(currblock);
			if (r!=-1) return (string)dview[r]["Label"];
			else return "";
		}

		/// <summary>
		/// An open editor is found by its "Type:Label" caption and brought forward. Otherwise a new
		/// Stl or Lad editor is created. Any other type, such as Fbd, opens nothing.
		/// </summary>
		private void ShowEditorByParams(int blk,int circ,string type,string label,int els)
		{
			Editor ed=FindDocument(type + ":" + label);
			if (ed!=null)
			{
				ed.Show(instance.dockPanel);			
				ed.ScrollToCircuit(circ);
				return;
			}
			switch (type)
			{
				case "Stl":
					StlEditor sled=new StlEditor(this,dataset,"Stl",blk,label,project);
					sled.Show(instance.dockPanel);
					sled.ScrollToCircuit(circ);
					break;

				case "Lad":
					LadEditor led=new LadEditor(this,dataset,"Lad",blk,label,project,els);
					led.Show(instance.dockPanel);
					led.ScrollToCircuit(circ);
					break;
			}
		}

		// Строка текущего блока, -1 если ее нет: у пустой таблицы Mono дает CurrentRowIndex = 0
		private int CurrentBlockRow
		{
			get { return dataGrid1.CurrentRowIndex<dataview.Count ? dataGrid1.CurrentRowIndex : -1; }
		}

		/// <summary>
		/// Opens the block in the current grid row in its stored language. Nothing happens when the
		/// grid has no current row.
		/// </summary>
		private void ShowEditorByType()
		{
			System.Data.DataRowView drv;
			string blklabel="";
			string blktype="";
			int blknum=0;
			int pos=CurrentBlockRow;
			if (pos<0) return;
			drv=dataview[pos];

			blktype=(string)drv["Type"];
			blklabel=(string)drv["Label"];
			blknum=(int)drv["Block"];
			// Refreshes currblock and the menu check marks before the editor opens.
			ChangeBlockType();

			Editor ed=FindDocument(blktype + ":" + blklabel);
			if (ed!=null)
			{
				ed.Show(instance.dockPanel);
				return;
			}
			switch (blktype)
			{
				case "Stl":
					StlEditor sled=new StlEditor(this,dataset,"Stl",blknum,blklabel,project);
					sled.Show(instance.dockPanel);
					break;

				case "Lad":
					LadEditor led=new LadEditor(this,dataset,"Lad",blknum,blklabel,project,(int)drv["Elements"]);
					led.Show(instance.dockPanel);
					led.Refresh();
					break;
			}
		}

		/// <summary>
		/// After confirmation, closes any open editor of the block, deletes its Program row and
		/// deletes every Lad and Stl row with that block number.
		/// </summary>
		private void DeleteBlock()
		{
			System.Data.DataRowView drv;
			int pos=CurrentBlockRow;
			if (pos==-1) return;
			drv=dataview[pos];

			string btype=(string)drv["Type"];
			string bname=(string)drv["Label"];
			int bnum=(int)drv["Block"];

			DialogResult dr=MessageBox.Show("Удалить блок " + bnum.ToString() + " " + bname + "?","Удаление",MessageBoxButtons.OKCancel);
			if (dr==DialogResult.OK)
			{
				Editor led=FindDocument(btype + ":" + bname);
				if (led is LadEditor) ((LadEditor)led).Close();
				if (led is StlEditor) ((StlEditor)led).Close();

				// Uses the grid's current row index. CurrentBlockRow has already confirmed that
				// this index is within the view.
				dataview.Delete(dataGrid1.CurrentRowIndex);
				dataGrid1.Refresh();

				System.Data.DataView dvtemp=new DataView(dataset.Tables["Lad"]);
				dvtemp.RowFilter="Block = " + bnum.ToString();
				int cnt=dvtemp.Count;
				// Rows are deleted from the last index down, because each delete drops the row
				// from the filtered view and shifts the rows after it.
				for (int i=0;i<cnt;i++)
				{
					dvtemp.Delete(cnt-i-1);
				}
				dvtemp=new DataView(dataset.Tables["Stl"]);
				dvtemp.RowFilter="Block = " + bnum.ToString();
				cnt=dvtemp.Count;
				for (int i=0;i<cnt;i++)
				{
					dvtemp.Delete(cnt-i-1);
				}
				dvtemp=null;
				project.IsModified=true;
			}
			// Runs whether or not the user confirmed, so the tree, row heights and modified flag
			// are refreshed either way.
			dataview.RowFilter="";
			project.RefreshProgramNodes();
			AutoSizeGrid();
			project.IsModified=true;
		}

		/// <summary>
		/// Renumbers Order so the sorted rows get consecutive values ending at bo. bo is the
		/// largest existing Order, raised to at least cnt-1. Example: three rows with orders 0, 1,
		/// 1 give bo = max(1, 2) = 2, and the rows become 0, 1, 2.
		/// </summary>
		private void ReorderBlocks()
		{
			System.Data.DataView dv=(System.Data.DataView)dataGrid1.DataSource;
			int cnt=dv.Count;
			if (cnt==0) return;
			// An empty view returns before this line, so the index cnt-1 is valid here.
			int bo=(int)dv[cnt-1]["Order"];
			if (bo<cnt-1) bo=cnt-1;
			for (int i=0;i<cnt;i++)
			{
				System.Data.DataRowView drv=dv[cnt-i-1];
				drv.BeginEdit();
				drv["Order"]=bo-i;
				drv.EndEdit();
			}
		}

		/// <summary>
		/// Reads an exported block file. The file is decoded from LZSS into memory and then
		/// deserialized as a DataSet through ProjectExplorer.DataSetBinder. The block is added
		/// under the number project.cBlocks.
		/// </summary>
		private void ImportProgram()
		{	
			string FileName="";
			try
			{
				if (openFileDialog1.ShowDialog()!=DialogResult.OK) return;
				FileName=openFileDialog1.FileName;
				DataSet dss;
				using(MemoryStream ms=new MemoryStream()) 
				{
					Compress.Lzss.lzss coder=new Compress.Lzss.lzss();
					// The file is decoded entirely into ms, and the position is rewound before
					// deserializing.
					coder.Decode(FileName,ms);
					ms.Position=0;
					BinaryFormatter bf=new BinaryFormatter();
					// The binder decides how serialized type names are resolved while the DataSet
					// is read back.
					bf.Binder=new ProjectExplorer.DataSetBinder();
					try 
					{
						dss=(DataSet)bf.Deserialize(ms);
					}
					catch(SerializationException e) 
					{
						MessageBox.Show("Не удается прочитать. Причина: " + e.Message, "Ошибка чтения");
						// Rethrows after its own message, so the outer catch shows a second
						// message with the file name.
						throw;
					} 
					finally 
					{
						ms.Close();
					}
				}

				Blocks=project.cBlocks;
				System.Data.DataTable pt=dss.Tables["Program"];
				DataView pview=pt.DefaultView;

				// Only the first Program row of the file is imported. Its Block number is changed
				// in the source dataset before ImportRow copies it.
				pview[0].BeginEdit();
				pview[0]["Block"]=Blocks;
				pview[0].EndEdit();

				System.Data.DataTable dttarget=dataset.Tables["Program"];
				dttarget.ImportRow(pview[0].Row);
				string blktype=(string)pview[0]["Type"];

				// The block's rows come from the table named by its Type. If the project has no
				// such table yet, the file's table schema is cloned into the project.
				System.Data.DataTable srct=dss.Tables[blktype];
				System.Data.DataTable dstt=dataset.Tables[blktype];
				if (dstt==null) dataset.Tables.Add(dstt=srct.Clone()); // в проекте еще нет блоков этого вида
				System.Data.DataView	sdv=srct.DefaultView;

				foreach (System.Data.DataRowView drv in sdv)
				{
					drv.BeginEdit();
					drv["Block"]=Blocks;
					drv.EndEdit();
					dstt.ImportRow(drv.Row);
				}

				// Merges the symbol definitions carried in the file into the project's symbol
				// table.
				symtable.ImportNames(dss.Tables["SymbolTable"]);

				project.RefreshProgramNodes();
				// Only the local counter moves forward here. Later creations start again from
				// project.cBlocks.
				Blocks++;
				project.IsModified=true;
				ReorderBlocks();
				AutoSizeGrid();
			}
			catch (Exception ex)
			{
				MessageBox.Show("Не удается прочитать функциональный блок\n\r из файла " + FileName + "\n\r\n\r Причина:\n\r" + ex.ToString(),"Ошибка чтения");
				return;
			}
		}

		/// <summary>
		/// Writes the current block to "Type.Block.dataset" in the project folder, for example
		/// "Lad.7.dataset". The file format mirrors what ImportProgram reads.
		/// </summary>
		private void ExportProgram()
		{	
			System.Data.DataRowView drv;
			int pos=CurrentBlockRow;
			if (pos==-1) return;
			drv=dataview[pos];

			string btype=(string)drv["Type"];
			string bname=(string)drv["Label"];
			int bnum=(int)drv["Block"];
			int elements=(int)drv["Elements"];

			DialogResult dr=MessageBox.Show(this,"Экспорт блока " + bnum.ToString() + " " + bname + "?" + btype,"Экспорт",MessageBoxButtons.YesNo);
			if (dr==DialogResult.No) return;

			System.Data.DataSet dss=new DataSet();
			// The exported dataset holds three tables: a Program table with one row, the block's
			// rows of its type table, and the symbols the block uses.
			System.Data.DataTable dtt=dataset.Tables["Program"].Clone();
			dtt.ImportRow(drv.Row);

			System.Data.DataTable tt=dataset.Tables[btype].Clone();
			System.Data.DataView dv=new DataView(dataset.Tables[btype]);
			dv.RowFilter="Block = " + bnum.ToString();

			foreach (System.Data.DataRowView drv2 in dv)
			{
				tt.ImportRow(drv2.Row);
			}

			dss.Tables.Add(dtt);
			dss.Tables.Add(tt);
			// UsedNames(bnum) supplies the symbol table that ImportProgram later passes to
			// ImportNames.
			dss.Tables.Add(symtable.UsedNames(bnum));

			// The file is serialized with BinaryFormatter into memory, then LZSS-encoded to the
			// file.
			string fname=Path.Combine(project.prjprop.ProjectPath,btype + "." + bnum.ToString() + ".dataset");
			BinaryFormatter bf=new BinaryFormatter();
			MemoryStream ms=new MemoryStream();
			Compress.Lzss.lzss coder=new Compress.Lzss.lzss();
			bf.Serialize(ms,dss);
			ms.Position=0;
			coder.Encode(ms,fname);
			ms.Close();
		}

		/// <summary>
		/// Button positions: 0 new Lad block, 2 open as current type, 4 and 5 move up and down, 7
		/// delete, 9 build, 10 build and load, 12 import, 13 export, 15 print.
		/// </summary>
		private void tb_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			switch (toolBar1.Buttons.IndexOf(e.Button))
			{
				// The new editor is given 12 elements. The same count is written to Elements of
				// the last row in the Order-sorted view.
				case 0:
					Blocks=project.cBlocks;
					LadEditor led=new LadEditor(this,dataset,"Lad",Blocks,"Block" + Blocks.ToString(),project,12);
					Blocks++;
					System.Data.DataRowView drv=dataview[dataview.Count-1];
					drv["Elements"]=12;
					led.Show(instance.dockPanel);
					project.IsModified=true;
					break;
				case 2:
					ShowEditorByType();
					break;
				case 4:
					ChangeOrder(-1);
					break;
				case 5:
					ChangeOrder(1);
					break;
				case 7:
					DeleteBlock();
					break;
				case 9:
					BuildCode(false);
					break;
				case 10:
					BuildCode(true);
					break;
				case 12:
					ImportProgram();
					break;
				case 13:
					ExportProgram();
					break;
				case 15:
					PrintProgram();
					break;
			}
		}

		/// <summary>
		/// Search cursor kept between FindFirst, FindNext and Replace. blockpos indexes findblocks,
		/// columnpos indexes rows of findview, and rowpos is the "iN" cell number, with -1 meaning
		/// before the first cell.
		/// </summary>
		int blockpos=0;
		int columnpos=0;
		int rowpos=0;
		/// <summary>
		/// True while the last search step found a match. ReplaceAll loops on it, and Replace acts
		/// only when it is set.
		/// </summary>
		bool srcresult=false;
		/// <summary>
		/// Character offset for the next substring search within the current parameter slot.
		/// </summary>
		int stringpos=0;
		/// <summary>
		/// Number of parameter slots in the current Lad cell: 5 for cell types above 30, otherwise
		/// 1.
		/// </summary>
		int maxparams=1;
		/// <summary>
		/// Text of the Lad cell currently being searched. Replace takes the two type characters at
		/// positions 1 and 2 from it.
		/// </summary>
		string ladfar="";

		/// <summary>
		/// Starts a search. The search scope is set by SrcScope: 0 is the current block, 1 is the
		/// blocks of all open editors, 2 is every block in block-number order, and 3 is the symbol
		/// table. Returns whether something was found and enables or disables the Next button to
		/// match.
		/// </summary>
		public bool FindFirst()
		{
			findprog=new System.Data.DataView(dataset.Tables["Program"]);
			findprog.Sort="Block";
			findblocks=new ArrayList();
			// Scope 3 leaves findblocks empty, because the search is handed to symtable below.
			switch(findrep.SrcScope())
			{
				case 0:
					findblocks.Add(currblock);
					break;
				
				case 1:
					for (int i=0;i<editors.Count;i++)
					{
						Editor ed=(Editor)editors[i];
						findblocks.Add(ed.CurrBlock);
					}
					break;

				case 2:
					for (int i=0;i<findprog.Count;i++)
					{
						findblocks.Add((int)findprog[i]["Block"]);
					}
					break;

				case 3:
					break;
			}
			string s="";
			if (findrep.SrcScope()==3)
			{
				project.ShowSymbols(); // Mono: текущую ячейку задать можно только у показанной таблицы
				srcresult=symtable.FindFirst(findrep.SrcWhat(),findrep.ReplTo(),findrep.SrcObj(),findrep.SrcCase(),findrep.SrcWord());
			}
			else
			{

				for (int i=0;i<findblocks.Count;i++)
				{
					s+=((int)findblocks[i]).ToString();
					s+="\n\r";
				}

				// Resets the cursor and tries each block in turn. columnpos = -1 makes FindInBlock
				// build a fresh view for every block it starts.
				blockpos=0;
				rowpos=-1;
				stringpos=0;
				for (;blockpos<findblocks.Count;blockpos++)
				{
					columnpos=-1;
					if (FindInBlock((int)findblocks[blockpos])) break;
				}
			}

			if (srcresult)
			{
				findrep.EnableNext();
				return true;
			}
			else 
			{
				findrep.DisableNext();
				MessageBox.Show("Поиск завершен","Поиск");
				return false;
			}
		}

		/// <summary>
		/// Resumes from the saved cursor without resetting columnpos, so the search continues
		/// inside the block where it last stopped.
		/// </summary>
		public bool FindNext()
		{
			if (findrep.SrcScope()==3)
			{
				if (symtable.Find())
				{
					srcresult=true;
					return true;
				}
			}
			else
			{
				// blockpos is not advanced after a hit, so the next call resumes in the same
				// block.
				for (;blockpos<findblocks.Count;blockpos++)
				{
					if (FindInBlock((int)findblocks[blockpos])) 
					{
						srcresult=true;
						return true;
					}
				}
			}
			MessageBox.Show("Поиск завершен","Поиск");
			srcresult=false;
			return false;
		}

		/// <summary>
		/// FindAtRow has already put the replacement into lads. This writes the rebuilt cell back
		/// to the table, with the match marker reset to a space, and then moves to the next match.
		/// </summary>
		public void Replace()
		{
			if (srcresult)
			{
				if (findrep.SrcScope()==3)
				{
					symtable.Replace();
				}
				else
				{
					// Characters 1 and 2 of ladfar hold the two-digit cell type that
					// WriteLadParams places after the leading '%'.
					WriteLadParams(ladfar.Substring(1,2)," ");
				}
				FindNext();
			}
		}

		/// <summary>
		/// Repeats until a search step finds nothing. FindNext sets srcresult to false when the
		/// search is exhausted.
		/// </summary>
		public void ReplaceAll()
		{
			while (srcresult)
				Replace();
		}

		public void SearchCenter()
		{
			findrep.SetCaption("Поиск");
			findrep.Show();
		}

        public void ReplaceCenter()
        {
            findrep.SetCaption("Поиск и замена");
            findrep.Show();
        }

    
      
		/// <summary>
		/// Plain sum of bytes 0 to addr-1, and BuildThread stores only its low 16 bits. Example:
		/// bytes 0x0F and 0xF8 sum to 0x107, which is stored as 0x07 then 0x01.
		/// </summary>
		private int CalculateCRC(int addr)
		{
			int crc=0;
			for (int i=0;i<addr;i++)
			{
				crc+=bblock[i];
			}
			return crc;
		}

		/// <summary>
		/// Next free offset in bblock, advanced by each compiled instruction. LinkRegion has a
		/// parameter of the same name that hides this field.
		/// </summary>
		int orgaddr=0;

		/// <summary>
		/// Places every automatic (Def 'A') symbol of type regcode in the range [orgaddr,
		/// orgaddr+regsize). Each symbol goes to the first address from orgaddr whose next DataSize
		/// addresses contain no start of a manual or already placed symbol. An overflow sets
		/// errbuild and stops.
		/// </summary>
		private void LinkRegion(string regcode,int orgaddr,int regsize)
		{
			System.Data.DataView dSymtable,dSymtableAddr;
			int addr=orgaddr;
			int freestart=orgaddr;
			int freeend=orgaddr+regsize;

			dSymtable=new DataView(dataset.Tables["SymbolTable"]);
			// Clears earlier automatic addresses first, so each build places the symbols from
			// scratch.
			dSymtable.RowFilter="Def = 'A' AND Type = '" + regcode + "'";
			for (int i=0;i<dSymtable.Count;i++)
			{
				dSymtable[i]["Address"]=-1;
			}

			dSymtableAddr=new DataView(dataset.Tables["SymbolTable"]);
			// Occupied addresses are the manual symbols plus any symbol already given an address.
			// The view is sorted by Address so Find(z) can test one address.
			dSymtableAddr.RowFilter="((Def = 'M') OR ( Def= 'A' AND Address > -1) ) AND Type = '" + regcode + "'";
			dSymtableAddr.Sort="Address";

			for (int i=0;i<dSymtable.Count;i++)
			{
				// The filter is set again on every pass so the view picks up the address assigned
				// on the previous pass.
				dSymtableAddr.RowFilter="((Def = 'M') OR ( Address > -1) ) AND Type = '" + regcode + "'";
				int regstep=1;

				// A symbol with DataSize 0 still takes one address.
				int size=Math.Max((int)dSymtable[i]["DataSize"],1);
				addr=orgaddr;
				for (int z=addr;z<addr+size;z++)
				{
					if (z>=freeend)
					{
						errbuild=true;
						errtxt+=String.Format("Переполнение области памяти\n\rТип [{0}]\n\r",regcode);
						return;
					}

					// Example: orgaddr 1024, a manual 2-byte symbol at 1024, and an automatic
					// symbol of size 1. z = 1024 is occupied, so addr becomes 1026. z = 1026 is
					// free, and the loop ends at 1027, giving Address 1026.
					int valueaddrpos=dSymtableAddr.Find(z);
					if (valueaddrpos==-1)
						continue;

					regstep=Math.Max((int)dSymtableAddr[valueaddrpos]["DataSize"],1);

					// Jumps past the occupying symbol and restarts the check there. After z-- and
					// the loop's z++, z equals the new addr, and the loop bound addr+size moves
					// with it.
					z=z+regstep;
					addr=z;
					z--;
				}
				dSymtable[i]["Address"]=addr;
				// For M, a symbol that would cross a 4096-byte boundary is handled again (i--).
				// Example: addr 4094 with size 4 gives (4094 & 4095) + 4 = 4098, which is more
				// than 4096.
				if (regcode=="M")
				{
					if ((addr & 4095)+size>4096)
					{
						// 4095*4096 is evaluated before &, giving the mask 0xFFF000. That rounds
						// addr down to its 4096-byte boundary before 4096 is added.
						int addrv=(addr & 4095*4096);
						addrv+=4096;
						if (addrv>=freeend)
						{
							errbuild=true;
							errtxt+=String.Format("Переполнение области памяти\n\rТип [{0}]\n\r",regcode);
							return;
						}
						addr=addrv+2048;
						i--;
					}
				}
			}
		}

		/// <summary>
		/// Public check and annotation of the hardware setup. It rejects a configuration with no
		/// slots or with any slot lacking a base address, showing a message and setting errbuild.
		/// It then copies each hardware contact's name into Hvar of the input symbol at the same
		/// address.
		/// </summary>
		public void HardwareLink()
		{
			HardwareTable hdwtable=project.hdwtable;

			int mnumt=hdwtable.SlotsNumber();
			if (mnumt==0)
			{
				errbuild=true;
				errtxt+="Ошибка распределения памяти: Аппаратная конфигурация не содержит модулей ввода-вывода\n\r";
				MessageBox.Show("Ошибка распределения памяти: Аппаратная конфигурация не содержит модулей ввода-вывода");
				return;
			}
			for (int i=0;i<mnumt;i++)
			{
				int bsaddr = hdwtable.SlotBaseAddress(i);
				if (bsaddr==-1)
				{
					errbuild=true;
					errtxt+="Ошибка распределения памяти: Не задан адрес модуля\n\r";
					MessageBox.Show("Ошибка распределения памяти: Не задан адрес модуля");
					return;
				}
			}

			// SlotsLink runs only after every slot has a base address, since the loop above
			// returns on the first missing one.
			hdwtable.SlotsLink();

			System.Data.DataView dvHdwt=new DataView(dataset.Tables["Hdwspec"]);
			System.Data.DataView dvSymtabinp=new DataView(dataset.Tables["SymbolTable"]);

			dvSymtabinp.RowFilter="Type = 'I'";
			dvSymtabinp.Sort="Address";

			// Contacts with no input symbol at their address are skipped.
			for (int i=0;i<dvHdwt.Count;i++)
			{
				int aaddr=(int)dvHdwt[i]["Address"];

				int inppos=dvSymtabinp.Find(aaddr);
				if (inppos>-1)
				{
					// A failing assignment, for example a Name value that does not cast to string,
					// is ignored and the loop goes on.
					try
					{
						dvSymtabinp[inppos]["Hvar"]=(string)dvHdwt[i]["Name"];
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Input placement when a hardware configuration is used. First, each automatic input with
		/// an Hvar gets the named contact's address, and that contact is marked Link. Then the
		/// remaining automatic inputs with IO 1 and IO 2 take free contacts of Type 1 and Type 2 in
		/// order.
		/// </summary>
		private void HLinkRegion()
		{
			HardwareTable hdwtable=project.hdwtable;
			System.Data.DataView dvSymtableHvar,dvSymtableAddr,dvHdwt;
			int addr=0;

			int mnumt=hdwtable.SlotsNumber();
			if (mnumt==0)
			{
				errbuild=true;
				errtxt+="Ошибка распределения памяти: Аппаратная конфигурация не содержит модулей ввода-вывода\n\r";
				return;
			}
			for (int i=0;i<mnumt;i++)
			{
				int bsaddr = hdwtable.SlotBaseAddress(i);
				if (bsaddr==-1)
				{
					errbuild=true;
					errtxt+="Ошибка распределения памяти: Не задан адрес модуля\n\r";
					return;
				}
			}

			hdwtable.SlotsLink();

			dvHdwt=new DataView(dataset.Tables["Hdwspec"]);
			dvSymtableHvar=new DataView(dataset.Tables["SymbolTable"]);

			// Only automatic input symbols that name a contact in Hvar are bound in this first
			// phase.
			dvSymtableHvar.RowFilter="Def = 'A' AND Type = 'I' AND Hvar <> ''";
			for (int i=0;i<dvSymtableHvar.Count;i++)
			{
				string inp=(string)dvSymtableHvar[i]["Hvar"];
				// Single quotes are doubled so a contact name can sit inside the quoted literal of
				// the filter expression.
				dvHdwt.RowFilter=String.Format("Name = '{0}'",inp.Replace("'","''"));
				if (dvHdwt.Count==0)
				{
					errbuild=true;
					errtxt+=String.Format("Ошибка привязки адресов: Отсутствует контакт '{0}', связанный с '{1}'\r",inp,(string)dvSymtableHvar[i]["Name"]);
				}
				else
				{
					dvSymtableHvar[i]["Address"]=(int)dvHdwt[0]["Address"];
					dvHdwt[0]["Link"]=true;
				}
			}

			// Addresses that count as taken: manual inputs and inputs bound through Hvar.
			dvSymtableAddr=new DataView(dataset.Tables["SymbolTable"]);
			dvSymtableAddr.RowFilter="(Def = 'M' OR Hvar <> '') AND Type = 'I'";
			dvSymtableAddr.Sort="Address";

			// Contacts claimed in the first phase are excluded. Sorting by ID and then Contact
			// fixes the order in which free contacts are handed out.
			dvHdwt.RowFilter="Type = 1 AND Link = FALSE";
			dvHdwt.Sort="ID,Contact";
			dvSymtableHvar=new DataView(dataset.Tables["SymbolTable"]);
			dvSymtableHvar.RowFilter="Def = 'A' AND Type = 'I' AND IO = 1";

			// cinp only moves forward, so two automatic inputs never receive the same contact.
			// Running past the last contact sets errbuild and stops placement.
			int cinp=0;
			for (int i=0;i<dvSymtableHvar.Count;i++)
			{
				object curr=dvSymtableHvar[i]["Hvar"];
				if (curr.ToString()==string.Empty)
				{
					do
					{
						if (cinp>=dvHdwt.Count)
						{
							errbuild=true;
							errtxt+="Ошибка распределения памяти: Переполнение адресов ввода-вывода.\n\r";
							return;
						}
						addr=(int)dvHdwt[cinp++]["Address"];
					}
					while(dvSymtableAddr.Find(addr)!=-1);
					// найден свободный адрес 
					dvSymtableHvar[i]["Address"]=addr;
				}
			}
			int icinp=cinp;
			dvHdwt=new DataView(dataset.Tables["Hdwspec"]);
			dvHdwt.RowFilter="Type = 2 AND Link = FALSE";
			dvHdwt.Sort="ID,Contact";
			dvSymtableHvar=new DataView(dataset.Tables["SymbolTable"]);
			dvSymtableHvar.RowFilter="Def = 'A' AND Type = 'I' AND IO = 2";

			cinp=0;
			for (int i=0;i<dvSymtableHvar.Count;i++)
			{
				object curr=dvSymtableHvar[i]["Hvar"];
				if (curr.ToString()==string.Empty)
				{
					do
					{
						if (cinp>=dvHdwt.Count)
						{
							errbuild=true;
							errtxt+="Ошибка распределения памяти: Переполнение адресов ввода-вывода.\n\r";
							return;
						}
						addr=(int)dvHdwt[cinp++]["Address"];
					}
					while(dvSymtableAddr.Find(addr)!=-1);
					// найден свободный адрес 
					dvSymtableHvar[i]["Address"]=addr;
				}
			}
		}

		private void LinkProgram()
		{
			useconf=project.hdwtable.UseHardwareConfig();
			if (!useconf)
			{
				// вход/выход
				LinkRegion("I",0,1024);
			}
			else
			{
				// аппаратная конфигурация
				HLinkRegion();
			}
			// флаги
			LinkRegion("F",1024,1024);
			// данные
			LinkRegion("M",2048,32768);
		}

		/// <summary>
		/// Full build. It runs address synchronization, then BuildThread, shows any errors, and
		/// saves the timer offsets. With run set and no errors, it either loads the image into the
		/// controller or offers to open the connection window.
		/// </summary>
		public void BuildCode(bool run)
		{
			ow=instance.outputwin;
			ow.Clear();
			ow.WriteLine(" Старт сборки проекта: " + project.prjprop.НаименованиеПроекта);

			errbuild=false;
			errtxt="";

			// If synchronization fails, only the error flag and text are set and no build is
			// attempted.
			if (!project.symtable.SynchronizeAddress(ref errtxt))
			{
				errbuild=true;
				errtxt+="Ошибка синхронизации форматных и программных адресов\n\r";
			}
			else
			{
				// WaitState is switched on around the build and off after the timers are stored,
				// whether or not errors occurred.
				project.iFregat.WaitState(true);
				BuildThread();
				if (errbuild)
					MessageBox.Show(errtxt,"Ошибки сборки");
				// Called after the build so that addresses changed by linking flow back through
				// the symbol table.
				project.symtable.SynchronizeFormatAddress();
				StoreTimers();
				project.iFregat.WaitState(false);
				// When there is no connection, the user can open the monitor window and must press
				// the load button again. Otherwise PLCLoad is called directly.
				if (run && !errbuild)
				{
					HardwareMonitor hm=instance.hmonitor;
					if (!hm.connected)
					{
						DialogResult dr=MessageBox.Show(this,
							"Для загрузки программы в контроллер\n\r" + 
							"необходимо установить соединение\n\r\n" + 
							"\rПосле установки соединения повторно нажмите кнопку загрузки\n\r\n" +
							"\rОткрыть окно модуля связи?", 
							"Установка соединения",MessageBoxButtons.YesNo);
						if (dr==DialogResult.No) return;
						instance.hmonitor.Show(this.DockPanel);
					}
					else
					{
						hm.PLCLoad(false,false);
						ow.DisplayText();
					}
				}
			}
		}

		/// <summary>
		/// Replaces the rows of the "Timers" table with the current timers map. Unlike
		/// RestoreTimers, it expects that table to exist.
		/// </summary>
		private void StoreTimers()
		{
			DataTable dt=dataset.Tables["Timers"];
			dt.Clear();
			System.Data.DataRow dr;
			IDictionaryEnumerator en=timers.GetEnumerator();
			while (en.MoveNext())
			{
				string skey=(string)en.Key;
				int aval=(int)en.Value;
				dr=dt.NewRow();
				dr.BeginEdit();
				dr["Var"]=skey;
				dr["Offset"]=aval;
				dr.EndEdit();
				dt.Rows.Add(dr);
			}
		}

		/// <summary>
		/// Rebuilds the timers map from the "Timers" table and does nothing when the table is
		/// absent.
		/// </summary>
		private void RestoreTimers()
		{
			if (!dataset.Tables.Contains("Timers")) return;
			DataTable dt=dataset.Tables["Timers"];
			timers.Clear();
			System.Data.DataRow dr;
			for (int i=0;i<dt.Rows.Count;i++)
			{
				dr=dt.Rows[i];
				string skey=(string)dr["Var"];
				int aval=(int)dr["Offset"];
				// Hashtable.Add throws on a repeated key. The exception is swallowed, so the first
				// row for a name wins.
				try
				{
					timers.Add(skey,aval);
				}
				catch (Exception e)
				{
					string s=e.Message;
				}
			}
		}

		/// <summary>
		/// Runs synchronously on the caller's thread. Steps: reset state and clear XrefTable, link
		/// addresses, then compile each enabled block in Order sequence. After that it appends a
		/// trailer and checksum, adds a text header, and writes PROGRAM.BIN and DATA.BIN.
		/// </summary>
		private void BuildThread()
		{
			orgaddr=0;
			timers.Clear();
			// 16384 is both the image size and the exact length written to PROGRAM.BIN.
			bblock=new byte[16384];
			this.panel.Text="Настройка адресов...";

			this.xreftable=dataset.Tables["XrefTable"];
			// AcceptChanges after Clear leaves the table empty with no pending deletions.
			xreftable.Clear();
			xreftable.AcceptChanges();

			LinkProgram();

			// Unused bytes stay 0xFF in the written file.
			for (int i=0;i<16384;i++) bblock[i]=0xFF;

			int block=0;
			while (block<dataview.Count)
			{
				ow.Write("Блок " + ((int)dataview[block]["Block"]).ToString().PadLeft(4,' ') + "; ");
				// A disabled block is reported by number only and then skipped.
				if (!((bool)dataview[block]["Compile"]))
				{
					block++;
					continue;
				}
				string t=(string)dataview[block]["Label"];
				string bt=(string)dataview[block]["Type"];
				int bn=(int)dataview[block]["Block"];
				ow.WriteLine("Тип: " + bt + " Имя: " + t);
				if (bt=="Lad")
				{
					int start=System.Environment.TickCount;
					int elem=(int)dataview[block]["Elements"];
					ow.DbgWriteLine("Преобразование Lad -> Stl");
					// ConvertTo works on the current grid row, so the row is selected first.
					// Moving the row also fires CurrentCellChanged, which refreshes currblock, and
					// ConvertTo passes currblock to LadToStl.
					dataGrid1.CurrentRowIndex=block;
					ConvertTo("Stl");
					// ConvertTo sets Type to "Stl" and Elements to 0. Both are put back so the
					// block stays a Lad block with its element count.
					dataview[block]["Type"]="Lad";
					dataview[block]["Elements"]=elem;
					int end=System.Environment.TickCount;
					ow.DbgWriteLine(string.Format("Преобразование Lad в Stl: {0} ms.",(end-start)));
				}
				int res=CompileStlBlock(bn);
				// A -1 result (unknown mnemonic) ends the build here, with no trailer and no files
				// written.
				if (res==-1)
				{
					return;
				}
				block++;
			}
			// Six fixed bytes follow the last instruction, and then the 16-bit checksum of
			// everything before it, low byte first.
			bblock[orgaddr++]=0x0F;
			bblock[orgaddr++]=0xF8;
			bblock[orgaddr++]=0x57;
			bblock[orgaddr++]=0xF8;
			bblock[orgaddr++]=0xC0;
			bblock[orgaddr++]=0x00;
			this.panel.Text="Calculate CRC...";
			// The checksum covers the instructions and the six trailer bytes, but not the header
			// text added below.
			int crc=CalculateCRC(orgaddr);
			bblock[orgaddr++]=(byte)(crc & 0xFF);
			bblock[orgaddr++]=(byte)(crc >> 8);

			System.Text.Encoding unicode=System.Text.Encoding.Unicode;
			// The 384 header bytes are added only when they fit: with orgaddr below 16000, orgaddr
			// + 384 stays within the 16384 bytes.
			if (orgaddr<16000)
			{
				calrero.ProjectSettings pset;
				pset=project.prjprop;
				DateTime dt=Convert.ToDateTime(pset.ДатаКорректировки);
				string progh=pset.НаименованиеПроекта + 
					string.Format("{0}\n\r(c){1}\n\r{2}\n\r{3:d}\n\r",
					pset.ВерсияПроекта,
					pset.Автор,
					pset.ФайлПроекта,
					dt) +
					string.Format(" [{0:d} {0:t}]\n\r",DateTime.Now).PadRight(384,' ');
				// Encoding.Unicode uses two bytes per character. The padded text gives 768 bytes,
				// of which the first 384 (192 characters) are copied.
				byte[] ph=unicode.GetBytes(progh);

				// The header goes after orgaddr without advancing it, so the reported program
				// length leaves it out.
				for (int i=0;i<384;i++)
				{
					bblock[orgaddr+i]=ph[i];
				}
			}
			// In debug mode, dumps the image as lines of 16 bytes written as eight 4-digit hex
			// words, each line prefixed with a 5-digit hex offset.
			if (ow.dbg)
			{
				for (int i=0;i<orgaddr;i+=16)
				{
					ow.DbgWrite(Convert.ToString(i,16).PadLeft(5,'0')+":  ");
					for (int t=0;t<16;t+=2)
					{
						ow.DbgWrite(Convert.ToString(bblock[i+t],16).PadLeft(2,'0'));
						ow.DbgWrite(Convert.ToString(bblock[i+t+1],16).PadLeft(2,'0')+" ");
					}
					ow.DbgWriteLine("");
				}
			}			
			ow.WriteLine("Длина программы: 0x"+Convert.ToString(orgaddr,16) + " байт.");
            if (errbuild)
			{
				this.panel.Text="Ошибки при сборке.";
				return;
			}
			this.panel.Text="Запись PROGRAM.BIN...";
			string fn=Path.Combine(project.prjprop.ProjectPath,"PROGRAM.BIN");

			if (!Directory.Exists(project.prjprop.ProjectPath))
			{
				try
				{
					Directory.CreateDirectory(project.prjprop.ProjectPath);
				}
				catch (Exception ex)
				{
					MessageBox.Show("Не удается создать папку: " + project.prjprop.ProjectPath + "\n\r" + ex.Message,"Сохранение PROGRAM.BIN");
					this.panel.Text="Сборка завершена с ошибкой.";
					return;
				}
			}
			// The file is written even when errbuild is false but some warnings were logged. Build
			// errors return before this point.
			FileStream fs=new FileStream(fn,FileMode.Create);
			BinaryWriter bw=new BinaryWriter(fs);
			for (int i=0;i<16384;i++)
			{
				bw.Write(bblock[i]);
			}
			bw.Close();
			fs.Close();

			// The M symbol with the highest address decides the DATA.BIN length as Address +
			// DataSize. The file is written only when that end lies between 2048 and 32768,
			// exclusive.
			DataView datav=new DataView(dataset.Tables["SymbolTable"]);
			datav.RowFilter="Type='M'";
			datav.Sort="Address";

			// A failure reading DataSize or Address leaves maxaddr at 0, which skips DATA.BIN.
			int nlast=datav.Count-1;
			int maxaddr=0;
			if (nlast>=0)
			{
				try
				{
					maxaddr=(int)datav[nlast]["DataSize"]+(int)datav[nlast]["Address"];
				}
				catch (Exception ex)
				{
					string message=ex.Message;
				}
				// bblock is reused as the data image. Values are stored low byte first at banked
				// addresses.
				if (maxaddr>2048 && maxaddr < 32768)
				{
					bblock= new byte[maxaddr];

					for (int i=0;i<datav.Count;i++)
					{
						// Size 1 writes one byte and size 2 writes two bytes, low byte first.
						int addr=AddrBanked((int)datav[i]["Address"]);
						int size=(int)datav[i]["DataSize"];
						int val=(int)datav[i]["Value"];

						bblock[addr]=(byte)(val & 0xFF);
						if (size== 2)
						{
							bblock[addr+1]=(byte)((val & 0xFF00) >> 8);
						}
						if (size==4)
						{
							bblock[addr+2]=(byte)((val & 0x00FF0000) >> 16);
							bblock[addr+3]=(byte)((val & 0xFF000000) >> 24);
						}
					}

					fn=Path.Combine(project.prjprop.ProjectPath,"DATA.BIN");
					fs=new FileStream(fn,FileMode.Create);
					bw=new BinaryWriter(fs);
					for (int i=0;i<maxaddr;i++)
					{
						bw.Write(bblock[i]);
					}
					bw.Close();
					fs.Close();
				}
			}
			this.panel.Text="Сборка завершена.";
		}
			
		/// <summary>
		/// Keeps the low 11 bits and adds bits 12 to 16 of the address shifted down by one.
		/// Example: 0x2100 gives (0x1080 &amp; 0xF800) + 0x100 = 0x1000 + 0x100 = 0x1100.
		/// </summary>
		private static int AddrBanked(int memaddr)
		{
			int banked=(memaddr >> 1) & (31*2048);
			int phys=memaddr & 2047;
			return banked+phys;
		}


		/// <summary>
		/// Compiles every circuit of one Stl block into the image. Returns 0 when the block has no
		/// Stl rows, -1 when a circuit hits an unknown mnemonic, and otherwise the total number of
		/// lines.
		/// </summary>
		private int CompileStlBlock(int block)
		{
			ow.WriteLine("Сборка блока Stl " + block);
				
			DataView dv=new System.Data.DataView(dataset.Tables["Stl"]);
			int cols=0;
			int circuits=0;
			int lines=0;

			dv.RowFilter="Block = " + block;
			dv.Sort="Circuit";
			// An empty block adds nothing to the image and lets the build continue.
			if (dv.Count==0) return 0;
			
			// The circuit count is the highest Circuit number plus one, read from the last row of
			// the Circuit-sorted view.
			circuits=((int)dv[dv.Count-1]["Circuit"])+1;
			int sticks=System.Environment.TickCount;
			// The three-column sort is what lets CompileStlCircuit call Find with {block, circuit,
			// 0}. Rows with negative Number are filtered out.
			dv.Sort="Block,Circuit,Number";
			dv.RowFilter="Block = " + block + " AND Number > -1";

			for (int c=0;c<circuits;c++)
			{
				panel.Text=String.Format("Сборка блок:{0} цепь:{1}",block,c);
				lines=CompileStlCircuit(dv,block,c);
				if (lines==-1) return -1;
				cols+=lines;
			}
			ow.WriteLine("Всего строк " + cols);
			int end=System.Environment.TickCount;
			ow.WriteLine(string.Format("Время сборки: {0} ms.",(end-sticks)));
			return cols;
		}

		/// <summary>
		/// Returns the text between "C:" and the next ';', or "Unknown" when either marker is
		/// missing. Example: "C:X1;N:5;" gives "X1".
		/// </summary>
		private string GetContactName(string symb)
		{
			string opname;
			int spos=symb.IndexOf("C:");
			int epos=0;
			if (spos>=0)
			{
				epos=symb.IndexOf(";",spos);
				if (epos>0)
				{
					opname=symb.Substring(spos+2,epos-spos-2);
				}
				else
				{
					opname="Unknown";
				}
			}
			else
			{
				opname="Unknown";
			}
			return opname;
		}

		/// <summary>
		/// Jump fix-up table for one circuit. lnames holds label names, refs holds up to 99 jump
		/// addresses per label, and a zero entry ends each list. rcount bounds the name search.
		/// </summary>
		string[] lnames;
		int[][] refs;
		int rcount;


		/// <summary>
		/// Records that the instruction at addr jumps to label. A known label gets the address in
		/// its first zero slot. A new label is stored at index rcount.
		/// </summary>
		private void AddReference(string label,int addr,int block,int circuit,int line)
		{
			int cl=0;
			int cr=0;
			WriteLog("Добавлена метка: " + label + ", адрес: 0x" + Convert.ToString(addr,16),block,circuit,line,2);
			for (;cl<rcount;cl++)
			{
				if (lnames[cl]==label) break;
			}
			// rcount grows on every call, so it counts references rather than distinct names, and
			// a new name goes to the current rcount index.
			if (cl==rcount)
			{
				lnames[cl]=label;
				refs[cl]=new int[99];
			}
			else
			{
				for (;cr<99;cr++)
				{
					if (refs[cl][cr]==0) break;
				}
			}
			refs[cl][cr]=addr;
			rcount++;
		}

		private void WriteLog(string msg,int block,int circuit, int line,int type)
		{
			ow.WriteLineExtSrc(msg,string.Format("Блок:{0}, цепь: {1}, строка: {2}",block,circuit,line),type,block,circuit);
		}

		/// <summary>
		/// Called when a line carrying label is compiled, with addr set to that line's image
		/// offset. Every jump recorded earlier in the same circuit for this label gets the target
		/// patched in. A label with no earlier jumps is reported as unused.
		/// </summary>
		private void ReleaseReference(string label,int addr,int block, int circuit,int line)
		{
			WriteLog("Метка: " + label + ", адрес: 0x" + Convert.ToString(addr,16),block,circuit,line,2);
			int cl=0;
			int cr=0;
			int raddr;
			byte b;
			for (;cl<rcount;cl++)
			{
				if (lnames[cl]==label)
				{
					break;
				}
			}
			// Jumps compiled after the labelled line are not in the table yet, so they are not
			// patched here.
			if (cl==rcount) 
			{
				WriteLog("Неиспользованная метка: " + label + ", адрес: 0x" + Convert.ToString(addr,16),block,circuit,line,1);
				return;
			}
			for (;cr<99;cr++)
			{
				raddr=refs[cl][cr];
				if (raddr==0) return;
				WriteLog("Переход на метку: " + label + ", с адреса: 0x" + Convert.ToString(raddr,16),block,circuit,line,2);
				// The target is the label's absolute image offset halved and split into two bytes.
				// Example: offset 0x0120 gives the word 0x0090.
				int dist=addr;
				b=(byte)((dist/2) >> 8);
				// The high byte is ORed in so that the opcode bits already written to that byte
				// are kept. The low byte replaces the whole second byte.
				bblock[raddr]|=b;
				b=(byte)((dist/2) & 0xFF);
				bblock[raddr+1]=b;
				ow.DbgWriteLine(Convert.ToString(raddr,16)+" "+Convert.ToString(bblock[raddr],16)+" "+Convert.ToString(bblock[raddr+1],16));
			}

		}

		/// <summary>
		/// Compiles one circuit line by line at orgaddr. It resolves labels and operands, encodes
		/// each instruction, and records jumps and timers. Returns the line count, 0 when the last
		/// line has no mnemonic, or -1 for an unknown mnemonic.
		/// </summary>
		private int CompileStlCircuit(System.Data.DataView dv,int block,int circuit)
		{
			// The label table is reset for each circuit, so labels and jumps pair up only within
			// one circuit.
			this.lnames=new string[99];
			this.refs=new int[99][];
			this.rcount=0;
			Opcodes opc=new Opcodes();
			int lines=0;
			// The circuit starts at its Number 0 row. It ends at the next circuit's Number 0 row,
			// or at the end of the view for the last circuit.
			int start=dv.Find(new object[] {block,circuit,0});
			int end=dv.Find(new object[] {block,circuit+1,0});
			if (end==-1) end=dv.Count;
			lines=end-start;

			for (int currline=0;currline<lines;currline++)
			{
				int line=currline+start;

				string op=(dv[line]["Mnemonic"]).ToString();
				// Empty lines are skipped, but an empty last line is treated as a missing output
				// coil and ends this circuit with 0. The build then moves on to the next circuit.
				if (op=="") 
				{

					if (currline==lines-1) 
					{
						errbuild=true;
						errtxt+="Отсутствует выходная катушка"+string.Format("Блок:{0}, цепь: {1}, строка: {2}\n\r",block,circuit,line);
						ow.WriteLineExtSrc("Отсутствует выходная катушка",string.Format("Блок:{0}, цепь: {1}, строка: {2}",block,circuit,line),0,block,circuit);
						return 0;
					}
					continue;
				}
				string lab=dv[line]["Label"].ToString();
				// The label is resolved at the current orgaddr, before this line's own bytes are
				// written.
				if (lab!="") 
					ReleaseReference(lab,orgaddr,block,circuit,line);

				// The opcode index also drives the operand lookup below and forms the top five
				// bits of the instruction word.
				int opindex=opc.OpIndex( op);
				if (opindex==-1) 
				{
					errbuild=true;
					errtxt+="Неверная команда"+string.Format("Блок:{0}, цепь: {1}, строка: {2}, '{3}'\n\r",block,circuit,line,op);
					ow.WriteLineExtSrc("Неверная команда",string.Format("Блок:{0}, цепь: {1}, строка: {2}, '{3}'",block,circuit,line,op),0,block,circuit);
					return -1;
				}

				int oplength=opc.OpLength[opindex];
				string opparams=opc.OpParameters[opindex];

				int valuedata=0;
				string contname="";
				int pfun=0;
				string pS="";
				string pD="";
				string pR="";

				int valpS=0,valpD=0,valpR=0;
				if (opparams.Length>0)
				{
					string symdat=dv[line]["Contact"].ToString();
					// Parses "type:data;" pairs. C is the contact name, N the function number (F
					// is also accepted with a warning), and S, D and R are FON parameters.
					Regex regex=new Regex(@"(?<type>\w+):(?<data>[^;]+);");
					MatchCollection matches=regex.Matches(symdat);
					for (int i=0;i<matches.Count;i++)
					{
						if (matches[i].Groups["type"].Value=="C") contname=matches[i].Groups["data"].Value;
						if (matches[i].Groups["type"].Value=="N") 
						{
							try
							{
								pfun=System.Convert.ToInt32(matches[i].Groups["data"].Value);
							}
							catch
							{
								System.Windows.Forms.MessageBox.Show("Неверный номер функции. Блок:" + block.ToString() + " Цепь:" + circuit.ToString(),"Ошибка");
								ow.DbgWriteLine("Неверный номер функции. Блок:" + block.ToString() + " Цепь:" + circuit.ToString()+"Параметр N:" + matches[i].Groups["data"].Value);
							}
							ow.DbgWriteLine("Параметр N:"+pfun.ToString());
						}
						if (matches[i].Groups["type"].Value=="F") 
						{
							ow.WriteLine("!!! Недопустимый параметр F:");
							pfun=System.Convert.ToInt32(matches[i].Groups["data"].Value);
						}
						if (matches[i].Groups["type"].Value=="S") pS=matches[i].Groups["data"].Value;
						if (matches[i].Groups["type"].Value=="D") pD=matches[i].Groups["data"].Value;
						if (matches[i].Groups["type"].Value=="R") pR=matches[i].Groups["data"].Value;
					}	
					// A parameter description starting with 'L' marks a jump, so this
					// instruction's address is recorded for its label.
					if (opparams.Substring(0,1)=="L")
					{
						AddReference(contname,orgaddr,block,circuit,line);
					}

					// Opcodes 8 and 9 look the contact up with "R", opcodes 10 to 13, 29 and 30
					// with "W", and opcodes 16, 20 and 24 use operand 0. All others use "R".
					switch(opindex)
					{
						case 8:
						case 9:
							valuedata=symtable.FindVariable(contname,"R",block,circuit,ref errtxt);
							break;
						case 10:
						case 11:
						case 12:
						case 13:
						case 29:
						case 30:
							valuedata=symtable.FindVariable(contname,"W",block,circuit,ref errtxt);
							break;
						case 16:
						case 20:
						case 24:
							valuedata=0;
							break;
						default:
							valuedata=symtable.FindVariable(contname,"R",block,circuit,ref errtxt);
							break;
					}

					if (valuedata<0)
					{
						ow.WriteLineExtSrc("Переменная  не определена ",string.Format("Блок:{0}, цепь: {1}, строка: {2}, '{3}'",block,circuit,line,contname),0,block,circuit);
						errbuild=true;
						errtxt+="Переменная  не определена "+string.Format("Блок:{0}, цепь: {1}, строка: {2}, '{3}'\n\r",block,circuit,line,contname);
					}
					// The operand shares a 16-bit word with the opcode shifted left 11 bits, so it
					// must fit in 11 bits (0 to 2047).
					if (valuedata>2047)
					{
						errtxt+="Адрес переменной \"" + contname + "\" за пределами области ввода-вывода Блок " + block + " Цепь " + circuit + "\n\r";
						ow.WriteLineExtSrc("Адрес переменной вне области ввода-вывода",string.Format("Блок:{0}, цепь: {1}, строка: {2}, '{3}'",block,circuit,line,valuedata),0,block,circuit); 
						errbuild=true;
					}
					// FON takes three extra 16-bit parameters. Their meaning depends on the
					// function number pfun (see GetParamValue).
					if (op=="FON")
					{
						valpS=GetParamValue(pfun,"S",pS,block,circuit,line);
						valpD=GetParamValue(pfun,"D",pD,block,circuit,line);
						valpR=GetParamValue(pfun,"R",pR,block,circuit,line);
						if (valpS==-1) 
						{
							ow.WriteLineExtSrc("Ошибка в параметре S, переменная не определена ",string.Format("Блок:{0}, цепь: {1}, строка: {2}, '{3}'",block,circuit,line,pS),0,block,circuit);
							errbuild=true;
							errtxt+="Ошибка в параметре S, переменная не определена";
						}
						if (valpD==-1) 
						{
							ow.WriteLineExtSrc("Ошибка в параметре D, переменная не определена ",string.Format("Блок:{0}, цепь: {1}, строка: {2}, '{3}'",block,circuit,line,pD),0,block,circuit);
							errbuild=true;
							errtxt+="Ошибка в параметре D, переменная не определена";
						}
						if (valpR==-1) 
						{
							ow.WriteLineExtSrc("Ошибка в параметре R, переменная не определена ",string.Format("Блок:{0}, цепь: {1}, строка: {2}, '{3}'",block,circuit,line,pR),0,block,circuit);
							errbuild=true;
							errtxt+="Ошибка в параметре R, переменная не определена";
						}
					}
				}			
				// Example: opindex 3 with operand 0x105 gives (3 << 11) + 0x105 = 0x1905, stored
				// as 0x19 then 0x05.
				int sym=(opindex << 11) + valuedata;

				// Read from project.bblock, not from this image. It is shown in the debug line in
				// place of the operand for opcodes above 15.
				int oldval=project.bblock[orgaddr]*256+project.bblock[orgaddr+1];
				bblock[orgaddr]=(byte)(sym >>8);
				bblock[orgaddr+1]=(byte)(sym & 255);
				// A 4-byte instruction carries pfun (1 to 255) in byte 2 and a zero in byte 3. The
				// offset of byte 3 is stored in timers under the contact name.
				if (oplength==4)
				{
					if ((pfun<1) || (pfun>255))
					{
						errtxt+="Параметр таймера, счетчика вне диапазона [1..255]" + pfun + "Блок " + block + " Цепь " + circuit + "\n\r";
						ow.WriteLineExtSrc("Параметр таймера, счетчика вне диапазона [1..255]",string.Format("Блок:{0}, цепь: {1}, строка: {2}, '{3}'",block,circuit,line,valuedata),0,block,circuit); 
						errbuild=true;
					}
					bblock[orgaddr+2]=(byte)pfun;
					bblock[orgaddr+3]=0;
					// Only the first instruction with a given name is recorded, because a repeated
					// key is skipped.
					if (!timers.Contains(contname)) timers.Add(contname,orgaddr+3);
				}
				// FON
				if (oplength==10)
				{
					bblock[orgaddr+2]=0;
					bblock[orgaddr+3]=(byte)pfun;
					bblock[orgaddr+4]=(byte)(valpS >> 8);
					bblock[orgaddr+5]=(byte)(valpS & 255);
					bblock[orgaddr+6]=(byte)(valpD >> 8);
					bblock[orgaddr+7]=(byte)(valpD & 255);
					bblock[orgaddr+8]=(byte)(valpR >> 8);
					bblock[orgaddr+9]=(byte)(valpR & 255);
				}

				// From here valuedata serves only the debug output.
				if (opindex>15)
				{
					valuedata=oldval;
				}

				ow.DbgWriteLine(Convert.ToString(orgaddr,16).PadLeft(5,'0') + ": " + lab.PadLeft(10,' ') + "  " + Convert.ToString(sym,16).PadLeft(4,'0') + " " + op + " " + Convert.ToString(valuedata,16));
				// orgaddr advances by the opcode's length, which can be 2, 4 or 10 bytes.
				orgaddr+=oplength;
			}
			return lines;
		}

		/// <summary>
		/// Converts one FON parameter according to the kind that ParamDescription gives for it. M
		/// is a symbol lookup, B is 4-digit BCD, S, G and D are decimal, and O is octal. Returns -1
		/// on a conversion error, and 0 for an unknown or empty kind.
		/// </summary>
		public int GetParamValue(int nfun,string par,string _val,int block,int circuit, int line)
		{
			int valuedata=0;
			string val=_val;
			switch (ParamDescription(par,nfun))
			{
				case "M":
					return symtable.FindVariable(val,"R",block,circuit,ref errtxt);
				case "B":
					// BCD packs one digit per nibble. Example: "125" is padded to "0125" and
					// becomes 0x0125.
					val=val.PadLeft(4,'0');
					try
					{
						valuedata=Convert.ToInt32(val.Substring(0,1)) << 12;
						valuedata+=Convert.ToInt32(val.Substring(1,1)) << 8;
						valuedata+=Convert.ToInt32(val.Substring(2,1)) << 4;
						valuedata+=Convert.ToInt32(val.Substring(3,1));
					}
					catch
					{
						ow.WriteLineExtSrc("Ошибка преобразования BCD параметра",string.Format("Блок:{0}, цепь: {1}, строка: {2}, '{3}'",block,circuit,line,_val),0,block,circuit);
						valuedata=-1;
					}
					break;
				case "S":
				case "G":
				case "D":
					try
					{
						// ToUInt16 rejects values outside 0 to 65535, which then returns -1.
						valuedata=System.Convert.ToUInt16(val,10);
					}
					catch
					{
						ow.WriteLineExtSrc("Ошибка преобразования параметра в десятеричной системе счисления",string.Format("Блок:{0}, цепь: {1}, строка: {2}, '{3}'",block,circuit,line,_val),0,block,circuit);
						valuedata=-1;
					}
					return valuedata;
				case "O":
					try
					{
						// Octal parse. Example: "17" gives 15.
						valuedata=System.Convert.ToUInt16(val,8);
					}
					catch
					{
						ow.WriteLineExtSrc("Ошибка преобразования в восьмеричной системе счисления",string.Format("Блок:{0}, цепь: {1}, строка: {2}, '{3}'",block,circuit,line,_val),0,block,circuit);
						valuedata=-1;
					}
					return valuedata;
			}

			return valuedata;
		}

		/// <summary>
		/// Looks function nfun up in the shared Functions table. It checks Inparams0, Inparams1 and
		/// Outparams0 in that order for a description whose first letter is par, and returns the
		/// rest. Example: "SB" with par "S" gives "B".
		/// </summary>
		public string ParamDescription(string par,int nfun)
		{
			try
			{
				System.Data.DataView dv=new DataView(calrero.Telsadex.dFunctions.Tables["Functions"]);
				dv.Sort="Fn";
				// An unknown function makes Find return -1, indexing the view with it throws, and
				// the catch returns "".
				int pos=dv.Find(nfun);
				
				string descr=(string)dv[pos]["Inparams0"];
				if (descr.Length>1 && descr.Substring(0,1)==par)
				{
					return descr.Substring(1);
				}

				descr=(string)dv[pos]["Inparams1"];
				if (descr.Length>1 && descr.Substring(0,1)==par)
				{
					return descr.Substring(1);
				}

				descr=(string)dv[pos]["Outparams0"];
				if (descr.Length>1 && descr.Substring(0,1)==par)
				{
					return descr.Substring(1);
				}
			}
			catch
			{

			}
			return "";
		}

		/// <summary>
		/// Swaps the Order values of the current row and its neighbour. direction is -1 for up and
		/// 1 for down. Nothing happens at either end of the list.
		/// </summary>
		private void ChangeOrder(int direction)
		{
			System.Data.DataRowView d1,d2;
			int o1=0;
			int o2=0;
			int pos=dataGrid1.CurrentRowIndex;
			int npos=pos+direction;
			if (npos<0 || npos>=dataview.Count) return;
			d1=dataview[pos];
			d2=dataview[npos];
			o1=(int)d1["Order"];
			o2=(int)d2["Order"];
			try
			{
				d1.BeginEdit();
				d2.BeginEdit();
				d1["Order"]=o2;
				d2["Order"]=o1;
				d1.EndEdit();
				d2.EndEdit();
			}
			catch
			{
			}
			// The view is sorted by Order, so after the swap the moved block sits at npos, and the
			// cursor follows it there.
			dataGrid1.CurrentRowIndex=npos;
			// Sends Shift+Space through SendKeys to whichever control has focus.
			SendKeys.Send("+ ");
			AutoSizeGrid();
			project.IsModified=true;
		}

		private void dataGrid1_DoubleClick(object sender, System.EventArgs e)
		{
			ShowEditorByType();		
		}

		private void dataGrid1_CurrentCellChanged(object sender, System.EventArgs e)
		{
			ChangeBlockType();
		}

		/// <summary>
		/// Sets currblock from the current row and checks the menu item matching its type. With no
		/// current row, currblock and the check marks are left as they were.
		/// </summary>
		private void ChangeBlockType()
		{
			System.Data.DataRowView drv;
			string btype="";
			int pos=CurrentBlockRow;
			if (pos>=0)
			{
				drv=dataview[pos];
				btype=(string)drv["Type"];
				this.currblock=(int)drv["Block"];
			}
			dataGrid1.Refresh();
			switch (btype)
			{
				case "Stl":
					this.menuItem13.Checked=true;
					this.menuItem16.Checked=false;
					this.menuItem17.Checked=false;
					break;
				case "Lad":
					this.menuItem13.Checked=false;
					this.menuItem16.Checked=true;
					this.menuItem17.Checked=false;
					break;
				case "Fbd":
					this.menuItem13.Checked=false;
					this.menuItem16.Checked=false;
					this.menuItem17.Checked=true;
					break;
			}
			toolBar1.Refresh();
		}

		/// <summary>
		/// Converts the current block between Stl and Lad through LadToStl or StlToLad. Afterwards
		/// it sets the row's Type, and its Elements to the count StlToLad returns or 0 for Stl.
		/// </summary>
		private void ConvertTo(string dsttype)
		{
			System.Data.DataRowView drv;
			string bname;
			int pos=CurrentBlockRow;
			if (pos<0) return;
			drv=dataview[pos];
			bname=(string)drv["Label"];
			int block=(int)drv["Block"];
			// When the Lad or Stl table is missing, an editor of that kind with no owner and label
			// "~" is created and closed at once.
			if (!dataset.Tables.Contains("lad"))
			{
				LadEditor  led=new LadEditor(null,dataset,"Lad",block,"~",project,10);
				led.Close();
			}
			if (!dataset.Tables.Contains("Stl"))
			{
				StlEditor sled=new StlEditor(null,dataset,"Stl",block,"~",project);
				sled.Close();
			}
			int elements=0;
			// Mono: сетка открытого редактора блока зависает, когда под ней удаляют и добавляют все строки блока; на время преобразования отвязываем
			Editor ed=FindDocument(dsttype + ":" + bname);
			object src=(ed==null) ? null : ed.dataGrid1.DataSource;
			if (ed!=null) ed.dataGrid1.DataSource=null;
			// For Lad, StlToLad works on the local block number and returns the element count
			// stored below.
			if (dsttype=="Lad")
			{
				StlToLad s2l=new StlToLad(dataset.Tables["Lad"],dataset.Tables["Stl"],block,instance.outputwin);
				instance.WaitState(true);
				elements=s2l.Conversion(instance.statusBar1.Panels[1]);
				instance.WaitState(false);
			}
			if (dsttype=="Stl")
			{
				// This path passes currblock rather than the local block, so currblock must match
				// the current row. ChangeBlockType keeps the two in step.
				LadToStl l2s=new LadToStl(dataset.Tables["Lad"],dataset.Tables["Stl"],currblock,instance.outputwin);
				instance.WaitState(true);
				l2s.Conversion(instance.statusBar1.Panels[1]);
				instance.WaitState(false);
			}
			if (ed!=null)
			{
				ed.dataGrid1.DataSource=src;
				ed.AutoSizeGrid();
			}
			// Any target other than Stl or Lad only changes Type, with Elements reset to 0.
			drv["Type"]=dsttype;
			drv["Elements"]=elements;
			dataGrid1.Refresh();
		}

		/// <summary>
		/// Creates a new Stl block numbered project.cBlocks and shows its editor.
		/// </summary>
		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			Blocks=project.cBlocks;
			StlEditor sled=new StlEditor(this,dataset,"Stl",Blocks,"Block" + Blocks.ToString(),project);
			Blocks++;
			sled.Show(dockpanel);
		}

		/// <summary>
		/// Same as toolbar button 0, except that it does not set project.IsModified.
		/// </summary>
		private void menuItem6_Click(object sender, System.EventArgs e)
		{
			Blocks=project.cBlocks;
			LadEditor led=new LadEditor(this,dataset,"Lad",Blocks,"Block" + Blocks.ToString(),project,12);
			Blocks++;
			System.Data.DataRowView drv=dataview[dataview.Count-1];
			drv["Elements"]=12;
		
			led.Show(dockpanel);
		}

		/// <summary>
		/// Converts the current block when its type differs, stores the type, and opens the block.
		/// </summary>
		private void OpenAs(string doctype)
		{
			System.Data.DataRowView drv;
			int pos=CurrentBlockRow;
			if (pos<0) return;
			drv=dataview[pos];

			string curtype=(string)drv["Type"];
			string bname=(string)drv["Label"];
			int bnum=(int)drv["Block"];

			if (doctype!=curtype)
			{
				ConvertTo(doctype);
				project.IsModified=true;
			}
			drv["Type"]=doctype;
			// AcceptChanges commits every pending change in the Program table, not just this row.
			drv.DataView.Table.AcceptChanges();
			ShowEditorByType();
		}

		private void menuItem13_Click(object sender, System.EventArgs e)
		{
			OpenAs("Stl");
		}

		private void menuItem16_Click(object sender, System.EventArgs e)
		{
			OpenAs("Lad");
		}

		private void Program_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
		{
			this.Size=new Size(this.Size.Width,this.Size.Height+1);
		}

		/// <summary>
		/// Row and column of the cell being edited in tbox. editing is true while the overlay is
		/// shown.
		/// </summary>
		private int erow=-1;
		private int ecol=-1;
		private bool editing=false;


		/// <summary>
		/// With the grid read-only, clicks do the editing. Column 2 (Compile) flips at once, and
		/// columns 3 (Label) and 7 (Comment) open tbox over the cell.
		/// </summary>
		private void dataGrid1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			DataGrid.HitTestInfo hti=dataGrid1.HitTest(e.X,e.Y);
			if (hti.Type==DataGrid.HitTestType.Cell)
			{
				int row=dataGrid1.HitTest(e.X,e.Y).Row;
				int col=dataGrid1.HitTest(e.X,e.Y).Column;
				System.Data.DataView src=(System.Data.DataView)dataGrid1.DataSource;
				// Column indices follow the style order in SetData, where hidden columns of width
				// 0 still count.
				if (col==2)
				{
				
					bool value=(bool)src[row][col];
					src[row][col]=!value;
					dataGrid1.Refresh();
				}
				// Any edit already open is discarded before the new cell is taken.
				if (col==3 || col==7)
				{
					if (editing) StopEditing(false);
					erow=row;
					ecol=col;
					tbox.Text=(string)src[row][col];
					tbox.Bounds=dataGrid1.GetCellBounds(row,col);
					tbox.Visible=true;
					tbox.BringToFront();
					tbox.Focus();
					tbox.SelectAll();
					editing=true;
				}
			}
		}

		/// <summary>
		/// Hides the overlay and writes its text back when save is true. Row heights are
		/// recalculated because comment text decides them.
		/// </summary>
		private void StopEditing(bool save)
		{
			tbox.Visible=false;
			if (save)
			{
				System.Data.DataView src=(System.Data.DataView)dataGrid1.DataSource;
				// Writes through the view, so the row and column saved are the ones captured when
				// editing started.
				src[erow][ecol]=tbox.Text;
				project.IsModified=true;
			}
			editing=false;
			AutoSizeGrid();
		}

		/// <summary>
		/// Escape discards the edit and Enter saves it. Leaving the box also discards.
		/// </summary>
		private void tbox_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode==Keys.Escape)
			{
				StopEditing(false);
			}
			if (e.KeyCode==Keys.Return)
			{
				StopEditing(true);
			}
		}

		private void tbox_Leave(object sender, System.EventArgs e)
		{
			StopEditing(false);
		}

		/// <summary>
		/// Wrap width used to measure row heights. AutoSizeGrid overwrites it with the Comment
		/// column width, so an AutoSizeWidth value lasts only until the next resize.
		/// </summary>
		int width=400;

		public void AutoSizeWidth(int newwidth)
		{
			width=newwidth;
		}

		/// <summary>
		/// Grid column index of Comment, the text measured for each row's height.
		/// </summary>
		int formatcolumn=7;

		/// <summary>
		/// Sets each row's height to the wrapped height of its Comment text plus 4. It reaches the
		/// grid's non-public row list through reflection, because DataGrid has no public row-height
		/// setter.
		/// </summary>
		public void AutoSizeGrid()
		{
			System.Windows.Forms.DataGridColumnStyle columnc=this.dataGrid1.TableStyles[0].GridColumnStyles["Comment"];

			// Wrapping follows the column's current width, so widening the Comment column gives
			// shorter rows.
			width=columnc.Width;
			
			System.Data.DataView src=(System.Data.DataView)dataGrid1.DataSource;
			int rowscount=src.Count;

			System.Drawing.Graphics dg= Graphics.FromHwnd(dataGrid1.Handle);
			System.Drawing.StringFormat dg_format = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericDefault);
			System.Drawing.SizeF dg_layout;

			// Calls the getter of the non-public DataGridRows property, found by name across
			// public, non-public, instance and static members.
			MethodInfo dg_mi=dataGrid1.GetType().GetMethod("get_DataGridRows",BindingFlags.NonPublic | BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Static);
			System.Array dg_rows=(Array)dg_mi.Invoke(dataGrid1,null);
			ArrayList dg_rowsr=new ArrayList();

			foreach (object o in dg_rows) 
			{
				// Only row objects whose type name ends in "DataGridRelationshipRow" are kept.
				// Index i of this list is paired with row i of the view.
				if (o.ToString().EndsWith("DataGridRelationshipRow")) 
					dg_rowsr.Add(o);
			}

			System.Drawing.Font dg_currentfont=dataGrid1.Font;

			for (int i=0;i<rowscount;i++)
			{
				// dataGrid1[i, formatcolumn] reads the Comment cell of row i.
				dg_layout=dg.MeasureString(dataGrid1[i,formatcolumn].ToString(),dg_currentfont,width,dg_format);
				int nh=(Convert.ToInt32(dg_layout.Height));
				nh+=(4);

				PropertyInfo dg_PI=dg_rowsr[i].GetType().GetProperty("Height");
				dg_PI.SetValue(dg_rowsr[i],nh,null);
			}		
			dg.Dispose();
		}

		private System.Drawing.Pen penbold=new Pen(Brushes.Black,3);
		private System.Drawing.Pen pennorm=Pens.Black;
		private System.Drawing.Font font=new Font("Lucida Console",10.0f,FontStyle.Italic);
		private System.Drawing.Font fontm=new Font("Lucida Console",13.0f,FontStyle.Bold | FontStyle.Italic);
		/// <summary>
		/// Index into dataview of the block being printed. -1 means none has started.
		/// </summary>
		private int pblk=0;
		/// <summary>
		/// Editor used to lay out the current block across pages. null means the next selected
		/// block must be started.
		/// </summary>
		private LadEditor plad=null;
		/// <summary>
		/// Print stage: 0 is the project header, 1 is the symbol table, 2 is the blocks.
		/// </summary>
		private int printchapter=0;
		private int pagenumber=0;
		/// <summary>
		/// Vertical position after the last printed item. It is handed from one painter to the next
		/// and reset at the top of each page by PrintStamp.
		/// </summary>
		public int printpos=0;

		/// <summary>
		/// One flag per Program row saying whether that block is printed. PrintProjectDlg works on
		/// these flags.
		/// </summary>
		public bool[] printblocks;
		public float leftMargin;
		public float topMargin;
		public float yPos=0;
		public float pgHeight;
		public float pgWidth;

		public bool printhead=false;
		public bool printstamp=false;
		public bool printsymb=true;
		private PageSetupDialog psd;
		private OpenFileDialog openFileDialog1;
		/// <summary>
		/// Set by PrintProjectDlg when the user chooses to go on. PrintProgram stops when it stays
		/// false.
		/// </summary>
		public bool printcontinue=false;


		private System.Windows.Forms.ContextMenu contextMenu2;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.ContextMenu contextMenu3;
		private System.Windows.Forms.MenuItem menuItem13;
		private System.Windows.Forms.MenuItem menuItem16;
		private System.Windows.Forms.MenuItem menuItem17;

		protected System.Windows.Forms.ToolBarButton tbPrn=new ToolBarButton();
		private System.Windows.Forms.ToolBarButton tbOpen=new System.Windows.Forms.ToolBarButton();
		private System.Windows.Forms.ToolBarButton tbUp=new System.Windows.Forms.ToolBarButton();
		private System.Windows.Forms.ToolBarButton tbDn=new System.Windows.Forms.ToolBarButton();
		private System.Windows.Forms.ToolBarButton tbStl=new System.Windows.Forms.ToolBarButton();
		private System.Windows.Forms.ToolBarButton tbDel=new System.Windows.Forms.ToolBarButton();
		private System.Windows.Forms.ToolBarButton tbBld=new System.Windows.Forms.ToolBarButton();
		private System.Windows.Forms.ToolBarButton tbRun=new System.Windows.Forms.ToolBarButton();
		protected System.Windows.Forms.ToolBarButton tbImp=new System.Windows.Forms.ToolBarButton();
		protected System.Windows.Forms.ToolBarButton tbExp=new System.Windows.Forms.ToolBarButton();

		/// <summary>
		/// Prints the project in three stages driven by pd_PrintPage. Holding Shift sends the pages
		/// straight to the printer, and otherwise a preview is shown.
		/// </summary>
		public void PrintProgram()
		{
			// The Shift state is read at the moment of the click, before any dialog opens.
			bool toprinter=(Control.ModifierKeys & Keys.Shift)==Keys.Shift;
			// Selections survive between runs unless the number of blocks has changed, in which
			// case every block is selected again.
			if (this.printblocks==null || this.printblocks.Length!=dataview.Count)
			{
				this.printblocks=new bool[dataview.Count];
				for (int i=0;i<this.printblocks.Length;i++)
				{
					this.printblocks[i]=true;
				}
			}
			printchapter=0;
			pagenumber=0;
			pblk=-1;
			plad=null;
			printcontinue=false;

			PrintProjectDlg ppd=new PrintProjectDlg(this);
			ppd.ShowDialog();
			if (!printcontinue) return;
			
			psd=new PageSetupDialog();
			PrintDocument pd=new PrintDocument();
			PrintPreviewDialog dlgPrintPreview=new PrintPreviewDialog();
			psd.Document=pd;	
			DialogResult dr;
			try
			{
				dr=psd.ShowDialog();
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message,"Ошибка печати");
				return;
			}
			if (dr!=DialogResult.OK) return;
		
			pd.PrintPage+=new PrintPageEventHandler(this.pd_PrintPage);
			if (toprinter)
			{
				printchapter=0;
				pagenumber=0;
				symtable.PrintInit();
				pd.Print();
			}
			else
			{
				printchapter=0;
				pagenumber=0;
				symtable.PrintInit();
				dlgPrintPreview.Document=pd;
				dlgPrintPreview.ShowDialog();
			}
			// The handler is removed after printing or preview, so repeated calls do not attach it
			// twice.
			pd.PrintPage-=new PrintPageEventHandler(this.pd_PrintPage);
		}

		/// <summary>
		/// Draws the project details in 12-point Lucida Console, 70 units right of the left edge,
		/// beside two gray 8-unit bars at 40 and 52. printpos then moves down past the text.
		/// </summary>
		public void PrintHeader(System.Drawing.Graphics g,System.Drawing.Rectangle bounds)
		{
			calrero.ProjectSettings pset=project.prjprop;

			string prstr=	"Проект\t\t\t: {0}\n\r" +
				"Версия\t\t\t: {1}\n\r" +
				"Автор\t\t\t: {2}\n\r" +
				"Дата создания\t: {3}\n\r" +
				"Дата корр.\t\t: {4}\n\r" +
				"Тип ПЛК\t\t: {5}\n\r" +
				"Файл проекта\t\t: {6}\n\r\n\r";

			string prtr=string.Format(prstr,
				pset.НаименованиеПроекта,
				pset.ВерсияПроекта,
				pset.Автор,
				pset.ДатаСоздания,
				pset.ДатаКорректировки,
				pset.ТипПЛК,
				pset.ФайлПроекта);

			System.Drawing.StringFormat dg_format = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericDefault);
			System.Drawing.SizeF dg_layout;
			Font f=new Font("Lucida Console",12.0f);
			int w=bounds.Width-70;

			dg_layout=g.MeasureString(prtr,f,bounds.Width-70,dg_format);
			int hp=System.Convert.ToInt32(dg_layout.Height+10);
			Rectangle rc=new Rectangle(bounds.Left+70,bounds.Top+40,w,hp);
			Rectangle line=new Rectangle(bounds.Left+40,bounds.Top+40,8,hp);
			g.FillRectangle(Brushes.Gray,line);
			line.Offset(12,0);
			g.FillRectangle(Brushes.Gray,line);
			g.DrawString(prtr,f,Brushes.Black,rc);

			// Advances by the measured text height plus 10, and a further 20 units of spacing.
			printpos=printpos+hp+20;
		}

		/// <summary>
		/// Resets printpos to 10 below the top of the page. When printstamp is set, it also draws a
		/// title block along the bottom edge with the page number and the name of the current
		/// stage.
		/// </summary>
		private void PrintStamp(System.Drawing.Graphics g,System.Drawing.Rectangle r,int chaptern)
		{
			string[] names={"Информация о проекте","Таблица символов" , "Программа","",""};
			float dx=4,dy=4;
			// dx and dy are 4, so column lines sit 40, 80, 180, 240 and 280 units from the left
			// and one sits 40 from the right. Row lines sit 60, 40 and 20 units above the bottom.
			float[] mr={r.X+10*dx,r.X+20*dx,r.X+45*dx,r.X+60*dx,r.X+70*dx,r.X+r.Width-10*dx};
			float[] mrt={r.Top+r.Height-15*dy,r.Top+r.Height-10*dy,r.Top+r.Height-5*dy};
			printpos=r.Top+10;
			if (printstamp)
			{
				g.DrawRectangle(penbold,r);
				g.DrawLine(penbold,new PointF(r.X,mrt[0]),new PointF(r.X+r.Width,mrt[0]));
				g.DrawLine(pennorm,new PointF(r.X,mrt[1]),new PointF(mr[4],mrt[1]));
				g.DrawLine(pennorm,new PointF(mr[5],mrt[1]),new PointF(r.X+r.Width,mrt[1]));
				g.DrawLine(penbold,new PointF(r.X,mrt[2]),new PointF(mr[4],mrt[2]));
				for(int i=0;i<6;i++)
				{
					g.DrawLine(penbold,new PointF(mr[i],mrt[0]),new PointF(mr[i],r.Top+r.Height));
				}
				g.DrawString("Изм.",this.font,Brushes.Black,new PointF(r.X,mrt[2]));
				g.DrawString("Лист",this.font,Brushes.Black,new PointF(mr[0],mrt[2]));
				g.DrawString("N докум.",this.font,Brushes.Black,new PointF(mr[1],mrt[2]));
				g.DrawString("Подп.",this.font,Brushes.Black,new PointF(mr[2],mrt[2]));
				g.DrawString("Дата",this.font,Brushes.Black,new PointF(mr[3],mrt[2]));
				
				g.DrawString("Лист",this.font,Brushes.Black,new PointF(mr[5],mrt[0]));
				g.DrawString(pagenumber.ToString(),this.font,Brushes.Black,new PointF(mr[5],mrt[2]));
				g.DrawString(names[chaptern],this.fontm,Brushes.Black,new Rectangle((int)mr[4],(int)mrt[0],(int)(mr[5]-mr[4]),(int)(15*dy)));
				// Shrinks the usable height by 20 units. pd_PrintPage restores pgHeight at the
				// start of every page.
				this.pgHeight-=5*dy;
			}
		}

		/// <summary>
		/// Prints one page and sets HasMorePages. Stage 0 prints the header alone on its page if
		/// printhead is set, and otherwise falls through. Stage 1 prints symbols until PrintSymbols
		/// returns false. Stage 2 prints the selected blocks one after another.
		/// </summary>
		private void pd_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
		{
			
			pagenumber++;
			yPos=0;
			leftMargin=e.MarginBounds.Left;
			topMargin=e.MarginBounds.Top;
			pgHeight=e.MarginBounds.Height;
			pgWidth=e.MarginBounds.Width;
			PrintStamp(e.Graphics,e.MarginBounds,printchapter);

			PaintEventArgs pc= new PaintEventArgs(e.Graphics,new Rectangle(new Point(0,0),new Size(psd.PageSettings.PaperSize.Width,psd.PageSettings.PaperSize.Height)));
			// When printhead is false, the header stage is skipped and the symbol stage starts on
			// this same page.
			if (printchapter==0)
			{
				if (printhead)
				{
					PrintHeader(e.Graphics,new Rectangle(new Point((int) leftMargin,(int) topMargin),new Size((int) pgWidth,(int) pgHeight-10)));
					printchapter++;
					e.HasMorePages=true;
					if (printsymb)
						symtable.PrintInit();
					return;
				}
				else
				{
					printchapter++;	
				}
			}
			// Распечатка таблицы символов
			if (printchapter==1)
			{
				if (printsymb)
				{
					// PrintSymbols returns true while more symbol pages remain. When it returns
					// false, the block stage starts on a new page.
					if (!symtable.PrintSymbols(e.Graphics,new Rectangle(new Point((int) leftMargin,(int) topMargin),new Size((int) pgWidth,(int) pgHeight-10)),printpos))
					{
						printchapter++;
						e.HasMorePages=true;
						return;
					}
					else
					{
						e.HasMorePages=true;
						return;
					}
				}
				else
				{
					printchapter++;
				}
			}
			// Several short blocks can share one page: when a block ends, the loop moves on to the
			// next selected block at printpos.
			if (printchapter==2)
			{
				while(true)
				{
					if (plad==null)
					{
						pblk++;
						// Skips rows whose printblocks flag is false.
						for (;pblk<dataview.Count;pblk++)
						{
							if (printblocks[pblk]) break;
						}
						// Past the last row, all print state is reset, so a preview followed by a
						// real print starts again from the header.
						if (pblk>dataview.Count-1)
						{
							printchapter++;
							e.HasMorePages=false;
							symtable.PrintInit();
							pblk=-1;
							plad=null;
							pagenumber=0;
							this.printchapter=0;
							return;
						}
						int blknum=(int)dataview[pblk]["Block"];
						// Every block is laid out by a LadEditor with label "~", whatever its
						// stored type.
						plad=new LadEditor(this,this.dataset,"Lad",blknum,"~",project,10);
						plad.PrintInit();
					}
					// PrintPage returns true when the block needs another page. printpos then
					// picks up from the editor's drawn height.
					if (plad.PrintPage(e.Graphics,new Rectangle(new Point((int) leftMargin,(int) topMargin),new Size((int) pgWidth,(int) pgHeight-10)),pblk,printpos))
					{
						printpos=plad.dheight;
						e.HasMorePages=true;
						return;					
					}
					else
					{
						printpos=plad.dheight;
						plad=null;
					}
				}
			}
			e.HasMorePages= false;
		}


		/// <summary>
		/// Splits a Lad cell into its five slots. The cell starts with '%', two type digits and a
		/// marker character, followed by "type:data;" pairs. A type 0 cell puts the whole text in
		/// slot 0.
		/// </summary>
		private void ReadLadParams(string source,int ltype)
		{
			lads=new string[] {"","","","","",};
			ladso=new string[] {"","","","","",};
			ladparam=0;
			// Only pairs C, N, S, D and R are kept. Any other type letter is ignored.
			if (ltype==0)
			{
				ladso[0]=lads[0]=source;
				return;
			}
			Regex regex=new Regex(@"(?<type>\w+):(?<data>[^;]+);");
			// The pattern needs word characters before the colon, so the marker at position 3 is
			// passed over.
			MatchCollection matches=regex.Matches(source.Substring(3));
			for (int i=0;i<matches.Count;i++)
			{
				switch(matches[i].Groups["type"].Value)
				{
					case "C":
						ladso[0]=lads[0]=matches[i].Groups["data"].Value;
						break;
					case "N":
						ladso[1]=lads[1]=matches[i].Groups["data"].Value;
						break;
					case "S":
						ladso[2]=lads[2]=matches[i].Groups["data"].Value;
						break;
					case "D":
						ladso[3]=lads[3]=matches[i].Groups["data"].Value;
						break;
					case "R":
						ladso[4]=lads[4]=matches[i].Groups["data"].Value;
						break;
				}
			}

			// Lowercase copies are used for matching when case is ignored. Offsets found in them
			// are applied to lads.
			if (!findrep.SrcCase()) 
			{
				for (int i=0;i<5;i++) ladso[i]=lads[i].ToLower();
			}
		}
			
		/// <summary>
		/// Rebuilds a cell as "%" + type + marker + pairs in C, N, S, D, R order, dropping empty
		/// slots. Example: slots {"X1", "5", "", "", ""} with type "31" and marker " " give "%31
		/// C:X1;N:5;".
		/// </summary>
		private void WriteLadParams(string nlad,string sel)
		{
			string ret="%" + nlad + sel;
			if (lads[0]!="") ret+="C:"+lads[0]+";";
			if (lads[1]!="") ret+="N:"+lads[1]+";";
			if (lads[2]!="") ret+="S:"+lads[2]+";";
			if (lads[3]!="") ret+="D:"+lads[3]+";";
			if (lads[4]!="") ret+="R:"+lads[4]+";";
			findview[columnpos].BeginEdit();
			findview[columnpos]["i" + rowpos.ToString()]=ret;
			findview[columnpos].EndEdit();
		}

		/// <summary>
		/// Reads characters 1 and 2 as a number, for example "%31 C:X1;" gives 31. Anything that
		/// does not parse gives 0.
		/// </summary>
		private int GetLadType(string lad)
		{
			int ltype=0;
			try
			{
				ltype=System.Convert.ToInt32(lad.Substring(1,2));
			}
			catch
			{
			}
			return ltype;
		}

		/// <summary>
		/// Searches the cells "i0" to "i64" of one row, resuming from rowpos and ladparam. Only the
		/// Lad type is searched, and other types return false. A hit puts the replacement into
		/// lads, marks the cell with '*' at position 3, and returns true with the cursor left in
		/// place.
		/// </summary>
		private bool FindAtRow(System.Data.DataRowView drv,string what,string type)
		{
			switch(type)
			{
				case "Lad":
					// Loops until a hit, or until every cell of the row has been passed.
					while(rowpos<65)
					{
						// The current cell is exhausted, so the next one is read.
						if (ladparam>=maxparams)
						{
							if (rowpos!=-1)
							{
								// Clears the '*' match marker left on the cell just finished. Rows
								// with negative Number are never marked.
								if ((int)drv["Number"]>-1)
								{
									ladfar=(string)drv["i"+rowpos.ToString()];
									if (ladfar.Substring(3,1)=="*")
									{
										drv.BeginEdit();
										drv["i"+rowpos.ToString()]=ladfar.Substring(0,3)+" "+ladfar.Substring(4);
										drv.EndEdit();
									}
								}
							}

							rowpos++;
							if (rowpos > 64) 
							{
								rowpos=-1;
								ladparam=this.maxparams;
								stringpos=0;
								return false;
							}
							// Trailing spaces are trimmed before the length check, so blank cells
							// are skipped.
							ladfar=((string)drv["i"+rowpos.ToString()]).TrimEnd(new char[] {' '});

							// Cells shorter than 5 characters cannot hold a type and a pair, so
							// they are skipped.
							if (ladfar.Length<5) 
							{
								ladparam=maxparams;
								continue;
							}
							// Cell types above 30 carry five parameters. Others carry only the
							// contact in slot 0.
							int ltype=this.GetLadType(ladfar);
							if (ltype>30)
								maxparams=5;
							else
								maxparams=1;
							ReadLadParams(ladfar,ltype);
						}

						while (ladparam<maxparams)
						{
							// Whole-word mode matches only a slot that equals the search text
							// exactly, and then moves to the next slot.
							if (findrep.SrcWord())
							{
								string s=this.ladso[ladparam];
								if (s==what)
								{
									if ((int)drv["Number"]>-1)
									{
										if (ladfar!="")
										{
											drv.BeginEdit();
											drv["i"+rowpos.ToString()]=ladfar.Substring(0,3)+"*"+ladfar.Substring(4);
											drv.EndEdit();
										}
									}
									// The replacement lives only in lads until Replace writes the
									// cell back, so FindNext without Replace leaves the text
									// unchanged.
									lads[ladparam]=findrep.ReplTo();
									srcresult=true;
									ladparam++;
									return true;
								}
							}
							else
							{
								if (stringpos <= (lads[ladparam].Length - what.Length) && stringpos > -1 ) // <=: и имя целиком
								{
									// Substring mode finds the next occurrence from stringpos and
									// keeps ladparam, so later occurrences in the same slot are
									// found on the following calls.
									stringpos=this.ladso[ladparam].IndexOf(what,stringpos);

									if (stringpos!=-1)
									{
										if ((int)drv["Number"]>-1)
										{
											if (ladfar!="")
											{
												drv.BeginEdit();
												drv["i"+rowpos.ToString()]=ladfar.Substring(0,3)+"*"+ladfar.Substring(4);
												drv.EndEdit();
											}
										}
										string ns=lads[ladparam];
										string r=findrep.ReplTo();
										// Example: slot "motor1", search "tor", replacement "X",
										// found at 2, gives "moX1". stringpos then moves 3 past
										// the match.
										ns=ns.Substring(0,stringpos) + r + ns.Substring(stringpos+what.Length);
										lads[ladparam]=ns;
										stringpos+=what.Length;
										srcresult=true;
										return true;
									}
								}
								srcresult=false;
								stringpos=0;
							}
							ladparam++;
						}
					}
					break;
			}
			return false;
		}

		/// <summary>
		/// Searches one block from the saved cursor. On a hit it opens the block's editor at the
		/// matching circuit. Returns whether a match was found.
		/// </summary>
		private bool FindInBlock(int block)
		{
			srcresult=false;

			int pos=findprog.Find(block);
			if (pos==-1) return false;
			int col=0;
			string bname=(string)findprog[pos]["Label"];
			int bels=(int)findprog[pos]["Elements"];
			string btype=(string)findprog[pos]["Type"];
			// columnpos = -1 marks the start of a block. SrcObj 0 searches rows with Number > -1,
			// 1 searches rows with Number < 0, and 2 searches all rows of the block.
			if (columnpos==-1)
			{
				findview=new System.Data.DataView(dataset.Tables[btype]);
				string filter="";
				switch (findrep.SrcObj())
				{
					case 0:
						filter="Block = " + block + " AND Number > -1";
						break;
					case 1:
						filter="Block = " + block + " AND Number < 0";
						break;
					case 2:
						filter="Block = " + block;
						break;
				}
				findview.RowFilter=filter;
				findview.Sort="Circuit, Number";
				rowpos=-1;
				columnpos=0;
				// 5 is at least maxparams (1 or 5), so the first FindAtRow call reads a fresh
				// cell.
				this.ladparam=5;
			}

			string what=findrep.SrcWhat();
			if (!findrep.SrcCase()) what=what.ToLower();

			for (;columnpos<findview.Count;columnpos++)
			{
				if (FindAtRow(findview[columnpos],what,btype))
				{
					col=(int)findview[columnpos]["Circuit"];
					break;
				}
			}
			
			// An exhausted block resets columnpos, so the next block in the list gets its own
			// view.
			if (columnpos==findview.Count)
			{
				columnpos=-1;
			}

			// col keeps the circuit of the matching row. It is still 0 when no match was found.
			if (srcresult)
				ShowEditorByParams(block,col,btype,bname,bels);
			return srcresult;
		}

		/// <summary>
		/// Sets the designer sizes and loads the toolbar image list from resources, adding blank
		/// 16x16 images until there are 43. The ImageIndex values set in the constructor point into
		/// this list.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Program));
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid2)).BeginInit();
			this.SuspendLayout();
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
			this.dataGrid2.Size = new System.Drawing.Size(738, 410);
			this.ClientSize = new System.Drawing.Size(738, 446);
			this.Name = "Program";
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid2)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
