/*
 * Edits a hardware catalogue of module types and their contacts in a dockable grid, and persists
 * it to config/Hardware.config next to the executable. ReadConfig must run first: it loads the
 * DataSet from that file through Impex, or builds an empty Modules/Modulespec schema linked by
 * module ID. SetData then adds the toolbar buttons, builds one grid table style per type-filter
 * item, and binds the grid to a sorted view of Modules. The type combo filters that view and swaps
 * styles, the New button adds a module of the selected type, and Save exports a copy of the whole
 * DataSet.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Compress;
using System.IO;
using System.Net.Sockets;

namespace calrero
{
	public class HardwareConfig : ServiceGrid
	{
		/// <summary>
		/// Whole catalogue; it stays null until ReadConfig, and SetData, NewModule, ReadModulespec
		/// and the save all read it.
		/// </summary>
		private DataSet dataset;
		public DataSet chdataset;
		private DataView dataview;
		private DataView specview;
		private Fregat instance ;
		/// <summary>
		/// Table styles indexed by combo position: slot n serves combo item n. Slot 4 repeats slot
		/// 3, and slot 5 holds the Modulespec style.
		/// </summary>
		private ArrayList dgarray = new ArrayList();
		private ToolBarButton tbSave = new ToolBarButton();
		private ToolBarButton tbNew  = new ToolBarButton();
		private string[] cbitems = new string[] {"not set", "in", "out" }; 
		/// <summary>
		/// Item 0 shows every module; item n from 1 up filters on Type = n - 1, so Процессоры (item
		/// 2) selects Type 1.
		/// </summary>
		private string[] cbtypes = new string[] {"Все типы", "Блоки монтажные", "Процессоры", "Модули ввода-вывода", "Аксессуары"};

		protected ComboBox comboBox1 = new ComboBox();
		protected Label Label1 = new Label();
		
		public HardwareConfig()
		{
			Text="Аппаратура";

			// overwrite settings from base class
			//
			dataGrid1.CaptionText="Аппаратура";
			dataGrid1.AllowNavigation=false;
			dataGrid1.Dock = DockStyle.Fill;

			splitter1.Visible = true;
			Label1.Text = "Тип аппаратуры:";
			Label1.Dock = DockStyle.Right;
			Label1.TextAlign = ContentAlignment.MiddleRight;
			toolBar1.Controls.Add(Label1);
			tbNew.Enabled=false;


			comboBox1.Items.AddRange(cbtypes);
			// Set before the handler is attached at the next lines, because the handler uses
			// dataview and dgarray, which stay unset or empty until SetData runs.
			comboBox1.SelectedIndex = 0;
			comboBox1.Size = new Size(200, toolBar1.Height);
			comboBox1.Dock = DockStyle.Right;
			comboBox1.SelectedValueChanged += new EventHandler(comboBox1_SelectedValueChanged);
			toolBar1.Controls.Add(comboBox1);

			DragDropSupport();
			this.Layout +=new LayoutEventHandler(HardwareConfig_Layout);
		}

		// obtain reference to main form
		//
		public void SetParent( Fregat inst)
		{
			instance = inst;
		}

		/// <summary>
		/// Returns the same DataSet it stores in the field. When the file exists, the schema comes
		/// from the file; otherwise an empty two-table schema is built here.
		/// </summary>
		public DataSet ReadConfig()
		{
            string path = System.IO.Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "config/Hardware.config");

			if(File.Exists(path)){
				Impex impexp = new Impex();
				dataset = (DataSet)impexp.ImportData(path);
				impexp=null;
			}
			else {
				// whole config set in memory
				//
				dataset = new DataSet();

				CreateModulesTable();
				CreateSpecTable();

				// With constraints created, Modules.ID gets a unique constraint and Modulespec.ID
				// a foreign key, so every contact row must name an existing module, and deleting a
				// module cascades to its contacts.
				DataRelation dr = new DataRelation("Specifications", dataset.Tables["Modules"].Columns["ID"],
					dataset.Tables["Modulespec"].Columns["ID"], true);

				dataset.Relations.Add(dr);
			}
			return dataset;
		}

		private void CreateModulesTable()
		{
			// Modules
			//
			DataColumn column;
			DataTable  table = new DataTable("Modules");
		
			// ID
			//
			column = new DataColumn("ID", typeof(int));
			column.Unique = true ;
			column.AutoIncrement = true;
			table.Columns.Add(column);

			// Module Type
			//
			column = new DataColumn("Type", typeof(int));
			table.Columns.Add(column);
			
			// Name
			//
			column = new DataColumn("Name", typeof(string));
			column.DefaultValue="";
			table.Columns.Add(column);
					
			// Label
			//
			column = new DataColumn("Label", typeof(string));
			column.DefaultValue="";
			table.Columns.Add(column);
			
			// Count
			//
			column = new DataColumn("Size", typeof(int));
			column.DefaultValue=0;
			table.Columns.Add(column);
			
			// Comment
			//
			column = new DataColumn("Comment", typeof(string));
			column.DefaultValue="";
			table.Columns.Add(column);

			
			// ID is the primary key, so the Find calls and the relation can rely on one row per
			// ID.
			table.PrimaryKey = new DataColumn[] { table.Columns["ID"] };
			
			dataset.Tables.Add(table);
		}
		
		private void CreateSpecTable()
		{
			// Specification
			//
			DataColumn column;
			DataTable  table = new DataTable("Modulespec");
		
			// !!!!
			// ID now is FK reference to modules table
			//
			column = new DataColumn("ID", typeof(int));
			table.Columns.Add(column);
			
			column = new DataColumn("Contact", typeof(int));
			// Auto-numbering runs across the whole table, not per module, so contacts of different
			// modules never share a number.
			column.AutoIncrement = true;
			table.Columns.Add(column);

			column = new DataColumn("Type", typeof(int));
			column.DefaultValue=0;
			table.Columns.Add(column);
			
			column = new DataColumn("Name", typeof(string));
			column.DefaultValue="";
			table.Columns.Add(column);
					
			column = new DataColumn("Comment", typeof(string));
			column.DefaultValue="";
			table.Columns.Add(column);
			
			dataset.Tables.Add(table);
		}


		/// <summary>
		/// Looks a module up by exact Name and returns its contacts sorted by Contact. If no module
		/// has that name it returns null and leaves mtype unchanged; otherwise mtype receives the
		/// module's Type.
		/// </summary>
		public DataView ReadModulespec( string mname, ref int mtype)
		{
			
			// mname: module name for searching in table

			DataView dv = new DataView( dataset.Tables["Modules"]);
			dv.Sort = "Name";// and PK is set

			// Find searches the Sort key, so this only works because Sort was just set to Name;
			// with duplicate names it returns one of the matches.
			int found = dv.Find( mname);
			if( found==-1)
				return null;

			mtype = (int) dv[found]["Type"];
			
			// module ID
			int id = (int) dv[found]["ID"];
			
			// create DataView for specification
			//
			dv = new DataView( dataset.Tables["Modulespec"]);
			// The view filters on the foreign-key ID column, so it holds exactly the Modulespec
			// rows that belong to this module.
			dv.RowFilter = "ID = " + id; 
			dv.Sort = "Contact";
			return dv;

		}
			


		/// <summary>
		/// Needs ReadConfig to have filled dataset. It builds the styles in dgarray in combo order
		/// and binds the grid, and each call hooks the toolbar handler again and adds the two
		/// buttons again.
		/// </summary>
		public void SetData()
		{
			ToolBar ctlToolBar = toolBar1;

			tbSave.ToolTipText = "Сохранить конфигурацию";
			tbSave.ImageIndex = 2;			

			tbNew.ToolTipText = "Добавить модуль";
			tbNew.ImageIndex = 0;			

			// The click handler looks buttons up by position, so tbSave must be added first (index
			// 0) and tbNew second (index 1).
			ctlToolBar.ButtonClick += new ToolBarButtonClickEventHandler(toolBar1_ButtonClick);
			ctlToolBar.Buttons.Add(tbSave);
			ctlToolBar.Buttons.Add(tbNew);
			ctlToolBar.Visible = true;

			DataGridTableStyle style;
			DataGridColumnStyle styleCol;

			style = new DataGridTableStyle();
			style.MappingName="Modules";

			// Name
			styleCol=new DataGridTextBoxColumn();
			styleCol.MappingName="Name";
			styleCol.HeaderText="Name";
			styleCol.Width=100;
			style.GridColumnStyles.Add(styleCol);

			// Comment
			//
			styleCol=new DataGridTextBoxColumn();
			styleCol.MappingName="Comment";
			styleCol.HeaderText="Comment";
			styleCol.Width=300;
			style.GridColumnStyles.Add(styleCol);

			dgarray.Add( style);

			style = new DataGridTableStyle();
			style.MappingName="Modules";

			// Name
			styleCol=new DataGridTextBoxColumn();
			styleCol.MappingName="Name";
			styleCol.HeaderText="Name";
			styleCol.Width=60;
			style.GridColumnStyles.Add(styleCol);

			styleCol=new DataGridTextBoxColumn();
			styleCol.MappingName="Size";
			styleCol.HeaderText="Модулей";
			styleCol.Width=40;
			style.GridColumnStyles.Add(styleCol);

			// Comment
			//
			styleCol=new DataGridTextBoxColumn();
			styleCol.MappingName="Comment";
			styleCol.HeaderText="Comment";
			styleCol.Width=200;
			style.GridColumnStyles.Add(styleCol);

			dgarray.Add( style);


			style = new DataGridTableStyle();
			style.MappingName="Modules";

			// Name
			styleCol=new DataGridTextBoxColumn();
			styleCol.MappingName="Name";
			styleCol.HeaderText="Name";
			styleCol.Width=100;
			style.GridColumnStyles.Add(styleCol);

			// Comment
			//
			styleCol=new DataGridTextBoxColumn();
			styleCol.MappingName="Comment";
			styleCol.HeaderText="Comment";
			styleCol.Width=300;
			style.GridColumnStyles.Add(styleCol);

			dgarray.Add( style);

			style = new DataGridTableStyle();
			style.MappingName="Modules";

			styleCol=new DataGridTextBoxColumn();
			styleCol.MappingName="ID";
			styleCol.HeaderText="ID";
			// Width 0 keeps ID and Type in the style but hides them from view.
			styleCol.Width=0;
			style.GridColumnStyles.Add(styleCol);

			styleCol=new DataGridTextBoxColumn();
			styleCol.MappingName="Type";
			styleCol.HeaderText="Type";
			styleCol.Width=0;
			style.GridColumnStyles.Add(styleCol);

			// Name
			//
			styleCol=new UneditableBox();
			styleCol.MappingName="Name";
			styleCol.HeaderText="Name";
			styleCol.Width=80;
			style.GridColumnStyles.Add(styleCol);

			// Label
			//
			styleCol=new DataGridTextBoxColumn();
			styleCol.MappingName="Label";
			styleCol.HeaderText="Label";
			styleCol.Width=100;
			style.GridColumnStyles.Add(styleCol);

			// Comment
			//
			styleCol=new DataGridTextBoxColumn();
			styleCol.MappingName="Comment";
			styleCol.HeaderText="Comment";
			styleCol.Width=300;
			style.GridColumnStyles.Add(styleCol);

			dgarray.Add( style);
			// Added twice so that both Модули ввода-вывода (item 3) and Аксессуары (item 4) find
			// this style at dgarray[item].
			dgarray.Add( style);

			// Specifications
			//
			style = new DataGridTableStyle();
			style.MappingName="Modulespec";
			
			styleCol=new DataGridTextBoxColumn();
			styleCol.MappingName="ID";
			styleCol.HeaderText="ID";
			styleCol.Width=50;
			style.GridColumnStyles.Add(styleCol);


			styleCol=new DataGridTextBoxColumn();
			styleCol.MappingName="Contact";
			styleCol.HeaderText="Base Addr";
			styleCol.Width=50;
			style.GridColumnStyles.Add(styleCol);

			styleCol=new DataGridGuiInterfaceBox();
			styleCol.MappingName="Type";
			styleCol.HeaderText="Type";
			styleCol.Width=100;
			style.GridColumnStyles.Add(styleCol);

			styleCol=new DataGridTextBoxColumn();
			styleCol.MappingName="Name";
			styleCol.HeaderText="Name";
			styleCol.Width=100;
			style.GridColumnStyles.Add(styleCol);

			styleCol=new DataGridTextBoxColumn();
			styleCol.MappingName="Comment";
			styleCol.HeaderText="Comment";
			styleCol.Width=200;
			style.GridColumnStyles.Add(styleCol);

			dgarray.Add( style);


			// Starts with slot 0, the style matching the initial combo item, Все типы.
			AddDataTableStyle((DataGridTableStyle)dgarray[0], true);


			// This is the table's DefaultView, the same view NewModule re-sorts by ID, and the
			// combo filters are applied to it.
			dataview = dataset.Tables["Modules"].DefaultView;
			dataview.Sort = "ID";
			dataGrid1.DataSource = dataview;

			specview = new DataView( dataset.Tables["Modulespec"]);
			specview.RowFilter = "ID = -9";
			dataGrid1.ReadOnly = false;		// метку и комментарий модуля вводят в таблице (имя модуля ввода-вывода - нет)
			dataview.AllowNew = false;		// строку модуля с ID и типом добавляет только кнопка "Добавить модуль"

			dataGrid1.AllowNavigation = false;

			DockableAreas = WeifenLuo.WinFormsUI.DockAreas.Document | WeifenLuo.WinFormsUI.DockAreas.Float;

			ClientSize = new Size(463, 299);
			SetIconIndex( 2);

		}

		private void SaveHardwareSettings()
		{
			string path = System.IO.Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "config/Hardware.config");
			Impex imp;
			
			// Impex receives a copy of the DataSet, not the live one that the grid is editing.
			DataSet copy = dataset.Copy();
			imp = new Impex();
			imp.ExportData( copy, path);

			imp = null;

			MessageBox.Show("Конфигурация сохранена", "Завершено");
		}

		private void NewModule()
		{
			DataTable table = dataset.Tables["Modules"];
			
			DataView buf = table.DefaultView;
			buf.Sort="ID";

			// Next ID is one above the highest live ID; for IDs 0, 1 and 4 it is 5, and for an
			// empty table it is 0.
			int nextid = 0;
			foreach (DataRow existing in table.Rows)
			{
				if (existing.RowState != DataRowState.Deleted && (int)existing["ID"] >= nextid)
					nextid = (int)existing["ID"] + 1;
			}

			DataRow row = table.NewRow();
			row["ID"]= nextid;
			// The combo offset turns the selected item into a Type, for example item 2 into 1.
			// Because tbNew is disabled on item 0, a Type of -1 cannot come from this button.
			row["Type"] = comboBox1.SelectedIndex-1;
			
			dataGrid1.DataSource = null;	// Mono: первая строка в пустой привязанной сетке ломает ее текущую ячейку
			table.Rows.Add(row);
			dataGrid1.DataSource = dataview;
		}

		private void DeleteModule()
		{
			DataTable table;

			int index=0;
			table = dataset.Tables["Modules"];
			index = dataGrid1.CurrentRowIndex;
			table.Rows.RemoveAt( index);
		}

		
		private void toolBar1_ButtonClick(object sender,System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Cases 0 and 1 match the order in which SetData added tbSave and tbNew.
			switch (toolBar1.Buttons.IndexOf(e.Button)){
				case 0 :
					SaveHardwareSettings();
					break;
				case 1 :
					NewModule();
					break;
			}
		}
		
		private void comboBox1_SelectedValueChanged(object sender, EventArgs e)
		{
			// The filter changes while the grid is unbound, which also ends an open cell's edit in the
			// old style: on Mono that edit was ended by its column number in the new style and threw,
			// and after an empty view the grid kept its old rows and threw on the next cell.
			dataGrid1.DataSource = null;
			// Shifts the combo item to a Type code, so item 0 becomes -1, which means no filter.
			int index= comboBox1.SelectedIndex-1;
			
			if(index<0){
				tbNew.Enabled=false;
				dataview.RowFilter="";
				
			}
			else{
				tbNew.Enabled=true;
				dataview.RowFilter="Type = " + index;
				
			}
			
			dataGrid1.DataSource = dataview;
			// Slot index + 1 equals the combo item, so item 0 picks dgarray[0] and item 3 picks
			// dgarray[3].
			AddDataTableStyle((DataGridTableStyle)dgarray[index+1], true);
			switch(index)
			{
				// Type 2 (Модули ввода-вывода) also registers the Modulespec style from slot 5 and
				// turns navigation on, so the grid can follow the Specifications relation into the
				// contact rows.
				case 2:
					AddDataTableStyle((DataGridTableStyle)dgarray[5], false);
					dataGrid1.DataSource = dataview;
					dataGrid1.AllowNavigation = true;
					break;
				default:
					dataGrid1.DataSource = dataview;
					dataGrid1.AllowNavigation = false;
					break;
			}
		}

		//Setting Datasource repaint client area
		//We need for autofit first column to fit size
		private void HardwareConfig_Layout(object sender, LayoutEventArgs e)
		{
			Size = new Size(Size.Width+1, Size.Height+1);
			Refresh();
		}
	}
}
