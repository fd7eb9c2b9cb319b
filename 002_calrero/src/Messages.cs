/*
 * Shows and edits, in one grid, one of three tables ("Groups", "Messages", "Devices") held in a
 * DataSet supplied by the host through SetData, inside a window that docks as a document. SetData
 * keeps the DataSet, CreateData adds any missing table with its columns and upgrades an older
 * "Messages" layout, and BindData points the grid at a new DataView of the named table. The
 * toolbar clears all three tables, reads a table from a file or writes the current one through
 * Impex, and the combo box switches tables. The datatable field is shared state: whichever table
 * BindData or LoadData set last is the one SaveData writes.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Compress;
using WeifenLuo.WinFormsUI;


namespace calrero
{
	public class Messages : ServiceGrid
	{
      /// <summary>
      /// Holds the caller's DataSet itself, so tables added, removed or changed here also change
      /// the host's DataSet; it stays null until SetData runs.
      /// </summary>
      DataSet dataset; 
      /// <summary>
      /// The table currently on show; CreateData also uses it as scratch, so it is only meaningful
      /// after the BindData that follows.
      /// </summary>
      DataTable datatable;
      DataView dataview;

      /// <summary>
      /// Path from the last open or save dialog that was confirmed.
      /// </summary>
      private string filename;
      private string tablename;
      private OpenFileDialog openFileDialog1;
      private SaveFileDialog saveFileDialog1;

      // 
      // Реализация панели инструментов
      //
      private ToolBarButton tbNew = new ToolBarButton();
      private ToolBarButton tbSave = new ToolBarButton();
      private ToolBarButton tbRead = new ToolBarButton();

      protected ComboBox comboBox1 = new ComboBox(); 
      protected Label label1 = new Label();
      /// <summary>
      /// Combo box items; each must equal a DataSet table name and a table style MappingName,
      /// because the selected text goes straight to BindData.
      /// </summary>
      private string[] tables = {"Groups","Messages","Devices"};


		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// InitializeComponent must run first, since it creates the dialogs configured further
		/// down.
		/// </summary>
		public Messages()
		{
         //
         // Required for Windows Form Designer support
         //
         InitializeComponent();
         //
         // Реализация панели инструментов
         //
         // ------------------------------------------
			ToolBar tb = toolBar1;
			tbNew.ToolTipText = "Очистить";
			tbNew.ImageIndex = 0; 
			tbSave.ToolTipText = "Запись в файл";
			tbSave.ImageIndex = 2; 
         tbRead.ToolTipText = "Чтение из файла";
         tbRead.ImageIndex = 1;

			// The order of these Adds fixes the button indices that tb_ButtonClick switches on: 0
			// clears, 1 reads, 2 saves.
			tb.Buttons.Add( tbNew ); 
         tb.Buttons.Add( tbRead ); 
			tb.Buttons.Add( tbSave );
         label1.Text = "Таблица:";
         label1.TextAlign =  ContentAlignment.MiddleCenter;
         label1.Size = new System.Drawing.Size(60, 20);
         label1.Dock =DockStyle.Right;
         label1.TextAlign =ContentAlignment.MiddleRight;
         tb.Controls.Add(label1);
         
         comboBox1.Items.AddRange(tables);
         // The selection is set before the change handler below is attached, so it does not call
         // BindData while dataset is still null.
         comboBox1.SelectedIndex = 0;
         comboBox1.Size = new System.Drawing.Size(120, 20);
         comboBox1.Dock = DockStyle.Right;
         comboBox1.SelectedValueChanged += new System.EventHandler(comboBox1_SelectedValueChanged);

			tb.Controls.Add(comboBox1);              

			tb.Visible = true;                              
			tb.ButtonClick += new 
				ToolBarButtonClickEventHandler( tb_ButtonClick );
         // ------------------------------------------
         this.openFileDialog1.Filter = 
            "Datatables (*.datatable)|*.datatable";
         this.openFileDialog1.Title = "Загрузить таблицу";
         this.saveFileDialog1.Filter = 
            "Datatables (*.datatable)|*.datatable";
         this.saveFileDialog1.Title = "Сохранить таблицу";
         // ------------------------------------------

         CreateDataGridStyle();
         this.Layout +=new LayoutEventHandler(Window_Layout);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
         if( disposing )
            {
               if (components != null) 
                  {
                     components.Dispose();
                  }
            }
         base.Dispose( disposing );
      }

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
         System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Messages));
         this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
         this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
         ((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.dataGrid2)).BeginInit();
         this.SuspendLayout();
         // 
         // dataGrid1
         // 
         this.dataGrid1.Name = "dataGrid1";
         this.dataGrid1.Size = new System.Drawing.Size(376, 283);
         // 
         // toolBar1
         // 
         this.toolBar1.Name = "toolBar1";
         this.toolBar1.Size = new System.Drawing.Size(376, 20);
         // 
         // imageList1
         // 
         this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
         // 
         // splitter1
         // 
         this.splitter1.Name = "splitter1";
         this.splitter1.Size = new System.Drawing.Size(376, 3);
         // 
         // dataGrid2
         // 
         this.dataGrid2.Name = "dataGrid2";
         this.dataGrid2.Size = new System.Drawing.Size(376, 283);
         // 
         // Messages
         // 
         this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
         this.ClientSize = new System.Drawing.Size(376, 309);
         this.DockableAreas = WeifenLuo.WinFormsUI.DockAreas.Document;
         this.DockPadding.Bottom = 3;
         this.DockPadding.Top = 3;
         this.Name = "Messages";
         this.ShowHint = DockState.Document;
         this.Text = "Messages";
         ((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.dataGrid2)).EndInit();
         this.ResumeLayout(false);

		}
      #endregion
      public void Close()
      {
      base.Close();
      }

      /// <summary>
      /// Registers one table style per table name; the grid uses a style whose MappingName matches
      /// the name of the bound table, so each table gets its own headers and widths.
      /// </summary>
      protected void CreateDataGridStyle()
      {
         dataGrid1.ReadOnly = false;
         DataGridTableStyle tableStyle;
         DataGridColumnStyle columnStyle;

         // 
         // Groups
         // 
         tableStyle = new DataGridTableStyle();
         tableStyle.MappingName = "Groups";
         tableStyle.AlternatingBackColor = System.Drawing.Color.WhiteSmoke;
         tableStyle.ReadOnly=false;
         //
         columnStyle = new DataGridTextBoxColumn();
         columnStyle.MappingName="ID";
         columnStyle.HeaderText="ID";
         columnStyle.Width=30;
         tableStyle.GridColumnStyles.Add(columnStyle);
         
         columnStyle = new DataGridTextBoxColumn();
         columnStyle.MappingName="Name";
         columnStyle.HeaderText="Источник сообщений";
         columnStyle.Width=180;
         tableStyle.GridColumnStyles.Add(columnStyle);

         dataGrid1.TableStyles.Add(tableStyle);
         // 
         // Messages
         // 
         tableStyle = new DataGridTableStyle();
         tableStyle.MappingName = "Messages";
         tableStyle.AlternatingBackColor = System.Drawing.Color.WhiteSmoke;
         tableStyle.ReadOnly=false;
         //
         columnStyle = new DataGridTextBoxColumn();
         columnStyle.MappingName="ID";
         columnStyle.HeaderText="ID";
         columnStyle.Width=30;
         tableStyle.GridColumnStyles.Add(columnStyle);
         
         columnStyle = new DataGridTextBoxColumn();
         columnStyle.MappingName="Name";
         columnStyle.HeaderText="Сообщение";
         columnStyle.Width=180;
         tableStyle.GridColumnStyles.Add(columnStyle);

         columnStyle = new DataGridTextBoxColumn();
         columnStyle.MappingName="Device";
         columnStyle.HeaderText="Тип преобразования";
         columnStyle.Width=80;
         tableStyle.GridColumnStyles.Add(columnStyle);

         columnStyle = new DataGridTextBoxColumn();
         columnStyle.MappingName="bgcolor";
         columnStyle.HeaderText="Выравнивание";
         columnStyle.Width=80;
         tableStyle.GridColumnStyles.Add(columnStyle);

         columnStyle = new DataGridTextBoxColumn();
         columnStyle.MappingName="focolor";
         columnStyle.HeaderText="Цвет текста";
         columnStyle.Width=80;
         tableStyle.GridColumnStyles.Add(columnStyle);
         dataGrid1.TableStyles.Add(tableStyle);

         // 
         // Devices
         // 
         tableStyle = new DataGridTableStyle();
         tableStyle.MappingName = "Devices";
         tableStyle.AlternatingBackColor = System.Drawing.Color.WhiteSmoke;
         tableStyle.ReadOnly=false;
         //
         columnStyle = new DataGridTextBoxColumn();
         columnStyle.MappingName="ID";
         columnStyle.HeaderText="ID";
         columnStyle.Width=30;
         tableStyle.GridColumnStyles.Add(columnStyle);
         
         columnStyle = new DataGridTextBoxColumn();
         columnStyle.MappingName="name";
         columnStyle.HeaderText="наименование";
         columnStyle.Width=80;
         tableStyle.GridColumnStyles.Add(columnStyle);

         columnStyle = new DataGridTextBoxColumn();
         columnStyle.MappingName="appmin";
         columnStyle.HeaderText="appmin";
         columnStyle.Width=50;
         tableStyle.GridColumnStyles.Add(columnStyle);

         columnStyle = new DataGridTextBoxColumn();
         columnStyle.MappingName="appmax";
         columnStyle.HeaderText="appmax";
         columnStyle.Width=50;
         tableStyle.GridColumnStyles.Add(columnStyle);

         columnStyle = new DataGridTextBoxColumn();
         columnStyle.MappingName="phymin";
         columnStyle.HeaderText="phymin";
         columnStyle.Width=50;
         tableStyle.GridColumnStyles.Add(columnStyle);

         columnStyle = new DataGridTextBoxColumn();
         columnStyle.MappingName="phymax";
         columnStyle.HeaderText="phymax";
         columnStyle.Width=50;
         tableStyle.GridColumnStyles.Add(columnStyle);

         columnStyle = new DataGridTextBoxColumn();
         columnStyle.MappingName="preciz";
         columnStyle.HeaderText="точность";
         columnStyle.Width=80;
         tableStyle.GridColumnStyles.Add(columnStyle);

         columnStyle = new DataGridTextBoxColumn();
         columnStyle.MappingName="edizm";
         columnStyle.HeaderText="Ед Изм";
         columnStyle.Width=80;
         tableStyle.GridColumnStyles.Add(columnStyle);

         dataGrid1.TableStyles.Add(tableStyle);
      }

      /// <summary>
      /// Call this before any toolbar or combo box action, as they all use dataset; it then ensures
      /// the three tables exist and shows "Groups" first.
      /// </summary>
      public void SetData(System.Data.DataSet dt)
      {
         dataset=dt;
         CreateData();
         BindData("Groups");
      }

      /// <summary>
      /// A cancelled dialog returns at once and changes nothing; otherwise the imported table takes
      /// the place of any table with the same name and is shown.
      /// </summary>
      private void LoadData()
      {
         DialogResult result = openFileDialog1.ShowDialog();
         if(result!=DialogResult.OK) return ;
         filename=openFileDialog1.FileName;
         Impex imp;
         if (System.IO.File.Exists(filename))
            {
               imp = new Impex();
               datatable = (DataTable)imp.ImportData(filename);
               imp=null;
            }

         string tablename=datatable.TableName;
         // The existing table has to go first because a DataSet does not accept two tables with
         // the same name; for example, reading a "Devices" file drops the current "Devices" and
         // adds the imported one.
         if (dataset.Tables.Contains(tablename) ) 
            {
               dataset.Tables.Remove(tablename);
            }

         dataset.Tables.Add(datatable);
         BindData(tablename);
      }

      /// <summary>
      /// Writes only the table on show (the datatable field) to the chosen file; a cancelled dialog
      /// writes nothing.
      /// </summary>
      private void SaveData()
      {
         DialogResult result = saveFileDialog1.ShowDialog();
         if(result!=DialogResult.OK) return ;
         filename=saveFileDialog1.FileName;
         Impex imp;
         imp = new Impex();
         imp.ExportData(datatable, filename);
         imp=null;
      }

      /// <summary>
      /// Adds each missing table with typed columns and defaults, so new rows start as 0, "" or the
      /// device defaults below. Tables that already exist keep their data, and only "Messages" is
      /// upgraded in place.
      /// </summary>
      private void CreateData()
      {
         DataColumn cur_column;

         //================================================
         // Группы
         //================================================
         if (!dataset.Tables.Contains("Groups"))
            {
               datatable = new DataTable("Groups");

               // Создание столбца ID
               cur_column = new DataColumn("id", typeof(Int32)); 
               cur_column.DefaultValue=0; 
            
               datatable.Columns.Add(cur_column);

               cur_column = new DataColumn("name", typeof(System.String)); 
               cur_column.DefaultValue=""; 
               datatable.Columns.Add(cur_column);

               dataset.Tables.Add(datatable);
            }
         //==============================================
         //  Сообщения
         //==============================================
         if (!dataset.Tables.Contains("Messages"))
            {
               datatable = new DataTable("Messages");

               // Создание столбца ID
               cur_column = new DataColumn("id",typeof(System.Int32)); 
               cur_column.DefaultValue=0; 
            
               datatable.Columns.Add(cur_column);

               cur_column = new DataColumn("name",typeof(System.String)); 
               cur_column.DefaultValue=""; 
               datatable.Columns.Add(cur_column);
               cur_column = new DataColumn("device",typeof(System.String)); 
               cur_column.DefaultValue=""; 
               datatable.Columns.Add(cur_column);
               cur_column = new DataColumn("bgcolor",typeof(System.String)); 
               cur_column.DefaultValue=""; 
               datatable.Columns.Add(cur_column);
               cur_column = new DataColumn("focolor",typeof(System.String)); 
               cur_column.DefaultValue=""; 
               datatable.Columns.Add(cur_column);

               dataset.Tables.Add(datatable);
            }
         else
            {

               //переименовать Сообщание в Наименование
               datatable = dataset.Tables["Messages"];
               // Older data stores the message text in a "message" column; renaming it keeps that
               // data where the grid's "Name" style looks for it.
               if (datatable.Columns.Contains("message"))
                  {
                     cur_column=datatable.Columns["message"];
                     cur_column.ColumnName="name";
                  }
               //добавление в Сообщения   столбца bgcolor 
               if (!datatable.Columns.Contains("bgcolor")) 
                  {
                     cur_column = new DataColumn("bgcolor",typeof(System.String)); 
                     cur_column.DefaultValue=""; 
                     datatable.Columns.Add(cur_column);
                     cur_column = new DataColumn("focolor", typeof(System.String)); 
                     cur_column.DefaultValue=""; 
                     datatable.Columns.Add(cur_column);
                  }
            }
         //==============================================
         if (!dataset.Tables.Contains("Devices"))
            {
               datatable = new DataTable("Devices");
               // Создание столбца ID
               cur_column = new DataColumn("id", typeof(System.Int32)); 
               cur_column.DefaultValue=0; 
            
               datatable.Columns.Add(cur_column);

               cur_column = new DataColumn("name", typeof(System.String)); 
               cur_column.DefaultValue=""; 
               datatable.Columns.Add(cur_column);

               // A new Devices row defaults to appmin 0, appmax 65535, phymin 0.0, phymax 100.0,
               // preciz 1 and edizm "ед.".
               cur_column = new DataColumn("appmin", typeof(System.Int32)); 
               cur_column.DefaultValue=0; 
               datatable.Columns.Add(cur_column);

               cur_column = new DataColumn("appmax", typeof(System.Int32)); 
               cur_column.DefaultValue=65535; 
               datatable.Columns.Add(cur_column);

               cur_column = new DataColumn("phymin", typeof(System.Double)); 
               cur_column.DefaultValue=0.0; 
               datatable.Columns.Add(cur_column);

               cur_column = new DataColumn("phymax", typeof(System.Double)); 
               cur_column.DefaultValue=100.0; 
               datatable.Columns.Add(cur_column);

               cur_column = new DataColumn("preciz", typeof(System.Int32)); 
               cur_column.DefaultValue=1; 
               datatable.Columns.Add(cur_column);

               cur_column = new DataColumn("edizm", typeof(System.String)); 
               cur_column.DefaultValue="ед."; 
               datatable.Columns.Add(cur_column);

               dataset.Tables.Add(datatable);
            }
      }

      /// <summary>
      /// A fresh DataView is built on every call, so sorting or filtering done on the old view does
      /// not carry over to the new one.
      /// </summary>
      public void BindData(string tablename)
      {
         this.datatable = dataset.Tables[tablename];
         this.dataview = new DataView(this.datatable);
         this.dataGrid1.DataSource=dataview;
      }


      private void tb_ButtonClick(object sender,
            ToolBarButtonClickEventArgs e)
      {               
         // Buttons are told apart by their position in the toolbar, as set by the Add order in the
         // constructor.
         switch(toolBar1.Buttons.IndexOf(e.Button))
              {
               case 0:
                  {
                     // Removing by name throws if a table is missing; all three exist here because
                     // SetData ran CreateData. Removing them all and running CreateData again
                     // leaves three empty tables with the default columns.
                     dataset.Tables.Remove("Groups");
                     dataset.Tables.Remove("Messages");
                     dataset.Tables.Remove("Devices");
                     CreateData();
                     BindData("Groups");
                     break;
                  }
               case 1:
                  {
                     LoadData();
                     break;
                  }
               case 2:
                  {
                     SaveData();
                     break;
                  }
              }
      }
      /// <summary>
      /// Each Layout event makes the window one pixel wider and taller, then repaints it.
      /// </summary>
      private void Window_Layout(object sender, LayoutEventArgs e)
      {
         this.Size = new System.Drawing.Size(this.Size.Width+1,this.Size.Height+1);
         this.Refresh();
      }

      /// <summary>
      /// The combo text is a table name from the tables array, so this rebinds the grid to that
      /// table.
      /// </summary>
      private void comboBox1_SelectedValueChanged(object sender, System.EventArgs e)
      {
         this.BindData(this.comboBox1.Text);
      }
   }
}
