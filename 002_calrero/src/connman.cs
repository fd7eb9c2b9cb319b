/*
 * Shows the saved connections as an editable grid panel and uses its rows to open hardware
 * connections. The constructor adds Connect and Save items to the grid's context menu. It then
 * loads the table from an XML file beside the executable, or creates one default row, and binds it
 * through a view sorted by the Order column. Connecting passes the selected row's host, port,
 * device, com and node to ConnectProc. AutoConnect tries rows marked for auto-connect in order,
 * and AddConnection moves a used endpoint to the top, keeps at most 32 rows and saves at once.
 */
using System;
namespace calrero
{
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Drawing;
	using System.Net.Sockets;
	using System.Data;
	using System.IO;
	using System.Xml;

	public class Connman : ServiceGrid
	{
		DataTable datatable;
		DataView dataview;
		Fregat fregat;

		string connfile = "Connections.datatable";

		public Connman(Fregat f)
		{
			fregat = f;
			Text = "Соединения";
			this.SetIconIndex(3);
			dataGrid1.CaptionText = "Выбор соединения";
			this.ShowHint = WeifenLuo.WinFormsUI.DockState.DockLeft;
			MenuItem connectMenu = new MenuItem();
			MenuItem saveMenu = new MenuItem();
			dataGrid1.ContextMenu.MenuItems.Add(connectMenu);
			dataGrid1.ContextMenu.MenuItems.Add(saveMenu);
			dataGrid1.ContextMenu.MenuItems[0].Index = 2;
			dataGrid1.ContextMenu.MenuItems[1].Index = 3;
			// Set last, so the new connect and save items end up at positions 0 and 1, above the
			// existing items.
			connectMenu.Index = 0; saveMenu.Index = 1;
			connectMenu.Text = "Подключиться";
			saveMenu.Text = "Сохранить изменения";
			connectMenu.Click += new EventHandler(connectMenu_Click);
			saveMenu.Click += new EventHandler(saveMenu_Click);
			dataGrid1.MouseDown += new MouseEventHandler(dataGrid1_MouseDown);
			// ReadConfig must run first, because BindData builds the view from the table it loads.
			ReadConfig();
			BindData();
		}

		private void dataGrid1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			DataGrid.HitTestInfo hti = dataGrid1.HitTest(e.X,e.Y);
			if(hti.Type != DataGrid.HitTestType.Cell) return;
			int R = dataGrid1.HitTest(e.X,e.Y).Row;
			int C = dataGrid1.HitTest(e.X,e.Y).Column;
			// Unselects every row by stepping through indexes until IsSelected throws past the
			// last row, so only the clicked row stays selected for connectMenu_Click.
			for (int i = 0; true; i ++ )
			{
				try{if(dataGrid1.IsSelected(i))dataGrid1.UnSelect(i);}
				catch{break;}
			}
			dataGrid1.Select(R);
			if (e.Button == MouseButtons.Right) dataGrid1.CurrentCell = new DataGridCell(R, C);	// Mono ведет и правый щелчок как левый: выделение снимается, если щелкнутая ячейка не редактируется
		}

		private void saveMenu_Click(object sender, System.EventArgs e)
		{
			SaveSettings();
		}

		private void connectMenu_Click(object sender, System.EventArgs e)
		{
			// Grid row indexes match view indexes because the view is the grid's data source; the
			// first selected row is the one used.
			for (int i = 0; i < dataview.Count; i++ )
			{
				
				if(dataGrid1.IsSelected(i))
				{
					DataRowView drv = dataview[i];
					fregat.hmonitor.ConnectProc
						((string)drv["host"],(string)drv["port"],(string)drv["device"],(int)drv["com"],(int)drv["node"]);
					return;
				}
			}
		}
		private void Log(string msg)
		{
		}

		public 	DataTable CreateTables()
		{
			DataTable dataTable = new DataTable("Connections");		// таблица 1
			DataColumn cl;
			cl = new DataColumn("ID", typeof(int));
			cl.AutoIncrement = true;
			dataTable.Columns.Add(cl);
			cl = new DataColumn("auto", typeof(string));
			// These defaults fill rows created by AddConnection: auto-connect on, port 8989 and
			// Order 1.
			cl.DefaultValue = "да";
			dataTable.Columns.Add(cl);
			cl = new DataColumn("host", typeof(string));
			cl.DefaultValue = "";
			dataTable.Columns.Add(cl);
			cl = new DataColumn("port", typeof(string));
			cl.DefaultValue = "8989";
			dataTable.Columns.Add(cl);
			cl = new DataColumn("device", typeof(string));
			cl.DefaultValue = "симулятор";
			dataTable.Columns.Add(cl);
			cl = new DataColumn("com", typeof(int));
			cl.DefaultValue = 1;
			dataTable.Columns.Add(cl);
			cl = new DataColumn("node", typeof(int));
			cl.DefaultValue = 0;
			dataTable.Columns.Add(cl);
			cl = new DataColumn("Comment", typeof(string));
			cl.DefaultValue = "";
			dataTable.Columns.Add(cl);
			cl = new DataColumn("Order", typeof(int));
			cl.DefaultValue = 1;
			dataTable.Columns.Add(cl);
			DataRow dr = dataTable.NewRow();
			dr["host"] = "localhost";
			// The lowercase name resolves because DataTable column lookup falls back to a
			// case-insensitive match; the "order" sort and indexers elsewhere rely on the same.
			dr["comment"] = "локальное соединение по умолчанию";
			dataTable.Rows.Add(dr);
			dataTable.AcceptChanges();
			return dataTable;
		}

		public void BindData()
		{
			DataGridTableStyle connectionTableStyle = new DataGridTableStyle();
			connectionTableStyle.MappingName = "connections";
			DataGridColumnStyle columnStyle = new DataGridTextBoxColumn() ;
			columnStyle.MappingName = "order";
			columnStyle.HeaderText  = "N";
			columnStyle.Width = 30;
			connectionTableStyle.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn() ;
			columnStyle.MappingName = "auto";
			columnStyle.HeaderText  = "авто";
			columnStyle.Width = 30;
			connectionTableStyle.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn() ;
			columnStyle.MappingName = "com";
			columnStyle.HeaderText  = "com";
			columnStyle.Width = 30;
			connectionTableStyle.GridColumnStyles.Add(columnStyle);
			
			columnStyle = new DataGridTextBoxColumn() ;
			columnStyle.MappingName = "node";
			columnStyle.HeaderText  = "узел";
			columnStyle.Width = 30;
			connectionTableStyle.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn() ;
			columnStyle.MappingName = "host";
			columnStyle.HeaderText  = "хост";
			columnStyle.Width = 50;
			connectionTableStyle.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn() ;
			columnStyle.MappingName = "port";
			columnStyle.HeaderText  = "tcp-N";
			columnStyle.Width = 30;
			connectionTableStyle.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn() ;
			columnStyle.MappingName = "device";
			columnStyle.HeaderText  = "устройство";
			columnStyle.Width = 60;
			connectionTableStyle.GridColumnStyles.Add(columnStyle);

			columnStyle = new DataGridTextBoxColumn() ;
			columnStyle.MappingName = "comment";
			columnStyle.HeaderText  = "комментарий";
			columnStyle.Width = 150;
			connectionTableStyle.GridColumnStyles.Add(columnStyle);

			dataGrid1.TableStyles.Add(connectionTableStyle);

			dataview = datatable.DefaultView;

			// Ascending Order is also the order AutoConnect tries, and AddConnection gives a used
			// row Order 1 so it sorts first.
			dataview.Sort = "order";
			dataGrid1.DataSource = dataview;
		}

		public void AutoConnect(HardwareMonitor hw)
		{
			for(int i = 0; i < dataview.Count; i ++)
			{
				DataRowView dr = dataview[i];
				// Only the exact value "да" enables a row. The loop stops at the first row after
				// which the monitor reports connected and skips rows that fail.
				if ((string)dr["auto"] == "да") 
				{
					hw.ConnectProc(
						(string)dr["host"],(string)dr["port"],(string)dr["device"],(int)dr["com"],(int)dr["node"]);
					if(hw.connected) 
					{
						return;
					}
				}
			}
		}

        public void AddConnection(string host, string port, int com, int node, string devname)
		{
			DataView dv = new DataView(datatable);
			dv.Sort = "host, port, device";
			// Matches an existing row by host, port and device; i is -1 when no row matches.
			int i = dv.Find(new Object[]{host,port,devname});
			for(int j = dataview.Count - 1; j >= 0; j--)
			{
				// Example: orders 1, 2, 3 become 2, 3, 4. If the matched row had order 2, it is
				// then set to 1, so the orders end as 1, 2 and 4.
				dataview[j]["order"] = (int)dataview[j]["order"] + 1;
			}
			DataRowView drv;
			if(i < 0) drv = dataview.AddNew();
			else drv = dv[i];
			drv.BeginEdit();
			drv["host"] = host;
			drv["port"] = port;
			drv["device"] = devname;
			drv["com"] = com;
			drv["node"] = node;
			drv["order"] = 1;
			drv.EndEdit();
			// Removes at most one row per call: the 33rd in Order, which holds the highest order
			// value.
			if(dataview.Count > 32)
			{
				dataview.Delete(32);
			}
			SaveSettings();
		}

		public DataTable ReadConfig()
		{
			string appPath = Path.GetDirectoryName(Application.ExecutablePath);
			string filepath = Path.Combine(appPath,connfile);
			// A file that is not well-formed XML is replaced by the default table; other read
			// errors propagate.
			if(File.Exists(filepath))
			{
				datatable = new DataTable();
				try
				{
					using(XmlReader reader = XmlReader.Create(filepath))
					{
						// Reads the inline schema written by SaveSettings, so column types and
						// defaults come back with the rows.
						datatable.ReadXml(reader);
					}
				}
				catch(XmlException)
				{
					datatable = CreateTables();
					SaveSettings();
				}
			}
			else
			{
				datatable = CreateTables();
				SaveSettings();
			}
			return datatable;
		}		

		private void SaveSettings()
		{
			// FileMode.Create replaces any earlier file, and the schema is written inline so
			// ReadConfig can rebuild typed columns.
			System.IO.Stream F = new System.IO.FileStream(Path.Combine
				(Path.GetDirectoryName(Application.ExecutablePath),connfile),FileMode.Create,FileAccess.Write,FileShare.None);
			datatable.WriteXml(F,XmlWriteMode.WriteSchema);
			F.Close();
		}




		/// <summary>
		/// Pads the image list with blank 16x16 bitmaps up to 43 entries so every SetKeyName index
		/// from 0 to 42 exists, then sizes both grids and the panel.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Connman));
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid2)).BeginInit();
			this.SuspendLayout();
			// 
			// dataGrid1
			// 
			this.dataGrid1.Size = new System.Drawing.Size(738, 410);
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
			this.dataGrid2.Size = new System.Drawing.Size(738, 410);
			// 
			// Connman
			// 
			this.ClientSize = new System.Drawing.Size(738, 446);
			this.Name = "Connman";
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid2)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	

	}
}
