/*
 * Collects program messages into an in-memory table and shows them in a docked grid filtered by
 * message type. Write accumulates text in a buffer, and each WriteLine method turns it into one
 * table row. Each row carries a type (0, 1 or 2), a source label and, optionally, a block and
 * circuit pair. Three toggle buttons rebuild the row filter, and clicking a row asks the owner set
 * by SetParent to open the editor at that row's block and circuit.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
namespace calrero
{
	public class OutputWindow : ServiceGrid
	{
		private System.ComponentModel.IContainer components;

		private ImageList imageList1;

		/// <summary>
		/// Table named Out; the name must match the table style's MappingName for the columns to
		/// render.
		/// </summary>
		System.Data.DataTable datatable = null;
		/// <summary>
		/// Filtered view sorted by ID that receives new rows and whose RowFilter the toolbar edits.
		/// </summary>
		System.Data.DataView sview;

		private Fregat fregat;
		/// <summary>
		/// When false, DbgWrite and DbgWriteLine discard their text.
		/// </summary>
		public bool dbg = false;

		/// <summary>
		/// Pending text of the current line; WriteOut and WriteOutSrc store it as a row and then
		/// replace it with an empty buffer.
		/// </summary>
		private System.Text.StringBuilder output = new System.Text.StringBuilder();
		private string src = "";

		public OutputWindow()
		{
			// The table is created first because AddMessageTableStyle, called below, builds sview
			// over it.
			CreateDataTable();
			InitializeComponent();
			ToolBar tb = toolBar1;
			tb.Width = 250;
			tb.Height = 16;
			tb.ButtonSize = new Size(14,14);
			ToolBarButton	tbp;
			
			tbp = new ToolBarButton();
			tbp.ImageIndex = 0;
			tbp.ToolTipText = "Фильтр: Ошибки";
			tbp.Style = ToolBarButtonStyle.ToggleButton;
			tbp.Pushed = true;
			tb.Buttons.Add(tbp);
			
			tbp = new ToolBarButton();
			tbp.ImageIndex = 1;
			tbp.ToolTipText = "Фильтр: Предупреждения";
			tbp.Style = ToolBarButtonStyle.ToggleButton;
			tbp.Pushed = true;
			tb.Buttons.Add(tbp);
		
			tbp = new ToolBarButton();
			tbp.ImageIndex = 2;
			tbp.ToolTipText = "Фильтр: Информация";
			tbp.Style = ToolBarButtonStyle.ToggleButton;
			tbp.Pushed = true;
			tb.Buttons.Add(tbp);

			tb.Visible = true;
			
			// Set up handling for button clicks. 
			tb.ButtonClick += new ToolBarButtonClickEventHandler(this.tb_ButtonClick);

			dataGrid1.Click+=new EventHandler(dataGrid1_Click);

			dataGrid1.Font = new System.Drawing.Font("Lucida console", 8);
			AddMessageTableStyle();
			// This replaces the sview set by AddMessageTableStyle with the table's default view, so
			// the type filter shows in the grid only after a toolbar click sets sview back.
			dataGrid1.DataSource = datatable.DefaultView;
			Layout += new LayoutEventHandler(OutputWindow_Layout);
		}

		public void SetParent(Fregat f)
		{
			fregat = f;
		}

		private void dataGrid1_Click(object sender, EventArgs e)
		{
			// With no current row the index is -1 and the lookup throws; the empty catch turns
			// that, or an owner not yet set, into a no-op. Rows written without a location pass
			// Block and Circuit of -1.
			int ind = dataGrid1.CurrentRowIndex;
			
			System.Data.DataView dv = (System.Data.DataView)dataGrid1.DataSource;
			int block = 0;
			int circuit = 0;
			try
			{
				string s = (string)dv[ind]["src"];
				block = (int)dv[ind]["Block"];
				circuit = (int)dv[ind]["Circuit"];
				fregat.project.program.ShowEditor(block, circuit);
			}
			catch
			{
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Loads the image list and icon from this class's resources and places the grids and
		/// splitter. The panel may float or dock on any side, opens auto-hidden at the bottom, and
		/// is hidden rather than closed.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(OutputWindow));
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid2)).BeginInit();
			this.SuspendLayout();
			// 
			// dataGrid1
			// 
			this.dataGrid1.Location = new System.Drawing.Point(0, 32);
			this.dataGrid1.Name = "dataGrid1";
			this.dataGrid1.Size = new System.Drawing.Size(376, 259);
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(0, 32);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(376, 3);
			// 
			// dataGrid2
			// 
			this.dataGrid2.Location = new System.Drawing.Point(0, 32);
			this.dataGrid2.Name = "dataGrid2";
			this.dataGrid2.Size = new System.Drawing.Size(376, 259);
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// OutputWindow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(376, 293);
			this.DockableAreas = ((WeifenLuo.WinFormsUI.DockAreas)((((WeifenLuo.WinFormsUI.DockAreas.Float | WeifenLuo.WinFormsUI.DockAreas.DockLeft) 
				| WeifenLuo.WinFormsUI.DockAreas.DockRight) 
				| WeifenLuo.WinFormsUI.DockAreas.DockTop) 
				| WeifenLuo.WinFormsUI.DockAreas.DockBottom));
			this.DockPadding.Bottom = 2;
			this.DockPadding.Top = 2;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "OutputWindow";
			this.ShowHint = WeifenLuo.WinFormsUI.DockState.DockBottomAutoHide;
			this.HideOnClose = true;
			this.Text = "Сообщения";
			this.Controls.SetChildIndex(this.dataGrid1, 0);
			this.Controls.SetChildIndex(this.dataGrid2, 0);
			this.Controls.SetChildIndex(this.splitter1, 0);
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid2)).EndInit();
			this.ResumeLayout(false);
		}

		private void CreateDataTable() 
		{				
			datatable = new System.Data.DataTable("Out");
			DataColumn dc;
			// ID auto-increments per added row and is the view's sort key, so the grid lists
			// messages in the order they were written.
			dc = new DataColumn("ID", typeof(int));
			dc.AutoIncrement=true;
			datatable.Columns.Add(dc);
			
			dc = new DataColumn("Type", typeof(int));
			// Defaults apply when a writer leaves a column unset: Type 2, empty text and source,
			// Block and Circuit -1.
			dc.DefaultValue=2;
			datatable.Columns.Add(dc);

			dc = new DataColumn("Text", typeof(string));
			dc.DefaultValue="";
			datatable.Columns.Add(dc);
			
			dc = new DataColumn("Src", typeof(string));
			dc.DefaultValue="";
			datatable.Columns.Add(dc);
			
			dc = new DataColumn("Block", typeof(int));
			dc.DefaultValue = -1;
			datatable.Columns.Add(dc);

			dc = new DataColumn("Circuit", typeof(int));
			dc.DefaultValue = -1;
			datatable.Columns.Add(dc);
		}

		public void AddMessageTableStyle()
		{

			// Create a DataGrid table style.
			DataGridTableStyle dg2 = new DataGridTableStyle();
			dg2.ColumnHeadersVisible = false;
			dg2.MappingName = "Out";
			dg2.AlternatingBackColor = System.Drawing.Color.WhiteSmoke;
			dg2.SelectionBackColor = System.Drawing.Color.Bisque;

			// Add a GridColumnStyle and set its MappingName
			// to the name of a DataColumn in the DataTable.
			// Set the HeaderText andWidth properties.
			DataGridColumnStyle gs;
			
		
			gs = new DataGridTextBoxColumn();
			gs.MappingName = "ID";
			gs.HeaderText = "id";
			// Zero width keeps the ID column out of sight while the view still sorts by it.
			gs.Width = 0;
			dg2.GridColumnStyles.Add(gs);

			gs = new ErrorBox();
			gs.MappingName = "Type";
			gs.HeaderText = "Тип";
			gs.Width = 50;
			dg2.GridColumnStyles.Add(gs);

			gs = new DataGridTextBoxColumn();
			gs.MappingName = "Text";
			gs.HeaderText = "Текст";
			gs.Width = 300;
			dg2.GridColumnStyles.Add(gs);

			gs = new DataGridTextBoxColumn();
			gs.MappingName = "Src";
			gs.HeaderText = "Источник";
			gs.Width = 150;
			dg2.GridColumnStyles.Add(gs);


			dataGrid1.TableStyles.Add(dg2);
		
			sview = new DataView(datatable);
			sview.AllowDelete = false;
			sview.Sort = "ID";
			SetDataFilter(true,true,true);
			dataGrid1.DataSource = sview;
			dataGrid1.CaptionVisible = false;
		}

		/// <summary>
		/// Builds an OR expression over the enabled types; e.g. errors and info on with warnings off gives
		/// "Type='0' OR Type='2'". With all three off the filter is empty, which a DataView treats
		/// as no filter, so every row shows.
		/// </summary>
		private void SetDataFilter(bool errors, bool warnings, bool info)
		{
			bool started = false;
			string filter = "";
			if(errors)
			{
				filter = "Type='0'";
				started = true;
			}
			if(warnings)
			{
				filter += started ? " OR Type='1'" : "Type='1'";
				started = true;
			}
			if(info)
			{
				filter += started ? " OR Type='2'" : "Type='2'";
			}
			sview.RowFilter = filter;
		}
		
		public void Write(string text) 
		{
			output.Append(text);
		}

		/// <summary>
		/// Appends the text and flushes the buffer as a type 2 row with an empty source.
		/// </summary>
		public void WriteLine(string text) 
		{
			lock(this)
			{
				output.Append(text);
				WriteOut(2, "");
			}
		}

		public void WriteLineExt(string txt, string src, int type) 
		{
			lock(this)
			{
				output.Append(txt);
				WriteOut(type, src);
			}
		}

		/// <summary>
		/// Like WriteLineExt, but also records block b and circuit c, which a later click on the
		/// row passes to ShowEditor.
		/// </summary>
		public void WriteLineExtSrc(string txt, string src, int type, int b, int c) 
		{
			lock(this)
			{
				output.Append(txt);
				WriteOutSrc(type, src, b, c);
			}
		}

		private void WriteOut(int type, string src)
		{
			DataRowView	new_row;
			
			lock(this)
			{
				new_row = sview.AddNew();
				new_row.BeginEdit();
				new_row["Type"] = type;
				new_row["Text"] = output.ToString();
				new_row["Src"] = src;
				new_row.EndEdit();
				output = new System.Text.StringBuilder();
			}
		}

		private void WriteOutSrc(int type, string src, int b, int c)
		{
			DataRowView	new_row;
			
			new_row = sview.AddNew();
			new_row.BeginEdit();
			new_row["Type"] = type;
			new_row["Text"] = output.ToString();
			new_row["Src"] = src;
			new_row["Block"] = b;
			new_row["Circuit"] = c;
			new_row.EndEdit();
			output = new System.Text.StringBuilder();
		}
		
		public void DbgWrite(string text) 
		{
			if(dbg)
				Write(text);
		}

		public void DbgWriteLine(string text) 
		{
			if(dbg)
				WriteLine(text);
		}
		
		/// <summary>
		/// Removes all rows and any unfinished line text.
		/// </summary>
		public void Clear()
		{
			datatable.Clear();
			output = new System.Text.StringBuilder();
		}

		public void DisplayText() 
		{
		}

		private void tb_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			int ind = toolBar1.Buttons.IndexOf(e.Button);
			
			// The three filter toggles sit at indexes 0 to 2, and all their states are read back
			// on each click; the grid is pointed at sview in every case.
			if(ind<3)
			{
				SetDataFilter(toolBar1.Buttons[0].Pushed, toolBar1.Buttons[1].Pushed, toolBar1.Buttons[2].Pushed);
			}
			dataGrid1.DataSource = sview;		
		}

		private void OutputWindow_Layout(object sender, LayoutEventArgs e)
		{
			// Each layout grows the panel by a pixel in both directions and repaints it.
			Size = new System.Drawing.Size(Size.Width+1,Size.Height+1);
			Refresh();
		}


	}
}
