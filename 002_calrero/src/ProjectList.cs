/*
 * Keeps a grid panel of recently opened projects, backed by the LastProjects table of a shared
 * DataSet and shown through a view sorted newest first. Adding a project either refreshes the
 * timestamp of a matching row or inserts a new row and trims the list to ten. After an insert, row
 * heights are recomputed to fit wrapped text. Double-clicking a cell or pressing the open button
 * saves the current project through the owning Fregat and opens the selected path, while OpenLast
 * opens the top row.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;

namespace calrero
{
	/// <summary>
	/// Summary description for ProjectList.
	/// </summary>
	public class ProjectList : ServiceGrid
	{
		
		/// <summary>
		/// Shared DataSet passed in by the owner; the list lives in its LastProjects table, so row
		/// edits here change the owner's data.
		/// </summary>
		private DataSet dataset;
		/// <summary>
		/// View over LastProjects sorted by Date descending, so index 0 is the newest row; every
		/// lookup, insert and trim goes through it.
		/// </summary>
		private System.Data.DataView dataview;
		private ToolBarButton tbOpen = new ToolBarButton();
		private Fregat instance;

		public ProjectList(Fregat inst, System.Data.DataSet ds)
		{
			instance = inst;
			Text = "Проекты";
			dataGrid1.CaptionText = "Список сохраненных проектов";
			dataGrid1.DoubleClick+=new EventHandler(dataGrid1_DoubleClick);
			// SetData builds the toolbar, column styles and view, and has to run before
			// AddToProjectList or OpenLast, which both use dataview.
			SetData(ds);
			this.Layout += new LayoutEventHandler(ProjectList_Layout);
		}

		private void SetData(System.Data.DataSet ds)
		{
			dataset = ds;
			// Create ToolBar Buttons
			
			ToolBar tb = toolBar1;
			tbOpen.ToolTipText = "Открыть проект";
			tbOpen.ImageIndex = 1;
			tb.Buttons.Add(tbOpen);
			// Set up handling for button clicks. 
			tb.ButtonClick += new ToolBarButtonClickEventHandler(this.tb_ButtonClick);
			tb.Visible = true;

			// Create a DataGrid table style.
			DataGridTableStyle ts1 = new DataGridTableStyle();
			// The MappingName must equal the table name, or the grid won't apply this style to the
			// LastProjects view.
			ts1.MappingName = "LastProjects";
			ts1.AllowSorting = false;
			ts1.AlternatingBackColor = System.Drawing.Color.LightGray;
			

			// Add a GridColumnStyle and set its MappingName
			// to the name of a DataColumn in the DataTable.
			// Set the HeaderText andWidth properties.
			DataGridColumnStyle cs;
			cs = new UneditableBox(); 
			cs.MappingName = "Name";
			cs.HeaderText = "Проект";
			cs.Width = 80;
			ts1.GridColumnStyles.Add(cs);
			
			cs = new UneditableBox(); 
			cs.MappingName = "Date";
			cs.HeaderText = "Дата";
			cs.Width = 100;
			ts1.GridColumnStyles.Add(cs);

			cs = new UneditableBox(); 
			cs.MappingName = "Path";
			cs.HeaderText = "Файл";
			cs.Width = 250;
			ts1.GridColumnStyles.Add(cs);

			AddDataTableStyle(ts1,true);

			dataview = new DataView(dataset.Tables["LastProjects"]);
			dataview.Sort = "Date DESC";
			dataGrid1.DataSource = dataview;

			this.DockableAreas =  WeifenLuo.WinFormsUI.DockAreas.Float | WeifenLuo.WinFormsUI.DockAreas.Document;
			this.ClientSize = new System.Drawing.Size(463, 299);

			SetIconIndex(2);
			AutoSizeGrid();
		}

		public void AddToProjectList(string name, string path)
		{
			DataRowView drv;
			
			string pname="";
			string ppath="";
			
			// Linear scan for a row with the same name and path; a match only gets its Date
			// refreshed, which moves it to the top under the descending sort instead of adding a
			// second row.
			for(int i=0;i<dataview.Count;i++)
			{
				drv = dataview[i];
				// A row whose Name or Path is null or not a string throws on the cast and is
				// skipped by the empty catch.
				try
				{
					pname = (string)drv["Name"];
					ppath = (string)drv["Path"];
					if(name==pname && path==ppath)
					{
						// The invariant sortable "s" pattern yields text whose order matches time
						// order, which the Date DESC sort relies on.
						drv.BeginEdit();
						drv["Date"] = System.DateTime.Now.ToString("s",
							System.Globalization.DateTimeFormatInfo.InvariantInfo);
						drv.EndEdit();
						return;
					}
				}
				catch
				{
				}
			}

			AddNewProject(name,path);
		}

		public void AddNewProject(string name, string path)
		{
			DataRowView drv;

			// Upper bound on kept projects; with ten rows, adding an eleventh makes Count 11 and
			// the loop deletes index 10, the oldest row under the descending sort.
			int maxlen = 10;

			drv = dataview.AddNew();
			drv.BeginEdit();
			drv["Path"] = path;
			drv["Name"] = name;
			drv["Date"] = System.DateTime.Now.ToString("s",
				System.Globalization.DateTimeFormatInfo.InvariantInfo);
			drv.EndEdit();

			int count;

			while(dataview.Count>maxlen)
			{
				count = dataview.Count;
				dataview[count-1].Delete();
			}

			AutoSizeGrid();

		}

		public void OpenLast()
		{
			// An empty list opens nothing; otherwise the top row is the most recently dated
			// project.
			if(dataview.Count<1)
				return;
			instance.OpenProject((string)dataview[0]["Path"]);
		}

		private void OpenProject()
		{
			// CurrentRowIndex is -1 when no row is selected and the row count on the empty new
			// row at the bottom; both fall back to the owner's parameterless OpenProject.
			int ind = dataGrid1.CurrentRowIndex;
			if(ind<0 || ind>=dataview.Count)
			 instance.OpenProject();
			else
			{
				// The selected path is opened only after SaveProject returns true, so a false
				// result leaves the current project open.
				if(!instance.SaveProject())
					return;
				instance.OpenProject((string)dataview[ind]["Path"]);
			}
		}

		private void tb_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			// Only the button at index 0 reacts; clicks on any other toolbar button are ignored.
			int ind = toolBar1.Buttons.IndexOf(e.Button);
			if(ind!=0)
				return;

			OpenProject();

		}

		private void ProjectList_Layout(object sender, LayoutEventArgs e)
		{
			// Each layout pass makes the panel one pixel taller.
			Size = new System.Drawing.Size(Size.Width,Size.Height+1);
		}

		private void dataGrid1_DoubleClick(object sender, EventArgs ee)
		{
			
			System.Drawing.Point p = this.dataGrid1.PointToClient(System.Windows.Forms.Cursor.Position);
			// Hit-testing the cursor position limits opening to double-clicks on a cell, not on
			// headers, caption or empty grid area.
			System.Windows.Forms.DataGrid.HitTestInfo hti = this.dataGrid1.HitTest( p.X,p.Y );
			if(hti.Type == System.Windows.Forms.DataGrid.HitTestType.Cell) 
			{
				OpenProject();
			}
		}

		/// <summary>
		/// Sets row heights from wrapped text: each of the first three columns is measured with
		/// MeasureString at its column width, and the row gets the largest height seen plus 4
		/// pixels, e.g. a 26-pixel measure gives 30.
		/// </summary>
		public void AutoSizeGrid()
		{
			System.Data.DataView dv = (DataView)dataGrid1.DataSource;
			int nRows = dv.Count;
		
			System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(dataGrid1.Handle);
			System.Drawing.StringFormat sf = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericDefault);

			System.Drawing.SizeF sz;
			
			// Access the rows of the grid
			System.Reflection.MethodInfo mInfo = dataGrid1.GetType().GetMethod("get_DataGridRows", 
				System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Public|	System.Reflection.BindingFlags.IgnoreCase|
				System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.FlattenHierarchy);
			
			// The grid's rows are reached through its non-public DataGridRows accessor by
			// reflection, since the public DataGrid API has no per-row height.
			System.Array rows = (System.Array)mInfo.Invoke(dataGrid1, null);
            
			// Keep only the row relationship rows in an ArrayList
			System.Collections.ArrayList arRows = new System.Collections.ArrayList();
			foreach(object row in rows)
			{
			 // Only data rows have type names ending this way, so the new-row placeholder is left
			 // out and arRows[i] lines up with view row i.
			 if(row.ToString().EndsWith("DataGridRelationshipRow"))
			  arRows.Add(row);
			}   
			int newW=0;
			int maxH = 0;
			// Set the height of each row to the height of the tallest CaptionText of the columns
			System.Drawing.Font font =  dataGrid1.Font;
			for(int i=0; i<nRows; i++)
			{   
			 maxH = 0;
			 // Assumes the grid's first table style has at least three column styles, which
			 // SetData provides.
			 for(int j=0; j<3; j++)
			 {
				System.Windows.Forms.DataGridColumnStyle cs = dataGrid1.TableStyles[0].GridColumnStyles[j];
				
				//set the width from the column
				newW = cs.Width;
				
				// measure how much space we will need with the new width
				sz = g.MeasureString(dataGrid1[i,j].ToString(), font, newW, sf);
				
				// remember the biggest height value
				maxH = Math.Max(maxH, Convert.ToInt32(sz.Height));
			 }
			 
				// resize the row            
			 int height2 = maxH; 

			 height2+=4;

			 // Height is set by reflection on the row object.
			 System.Reflection.PropertyInfo pInfo = arRows[i].GetType().GetProperty("Height");
			 pInfo.SetValue(arRows[i], height2, null);
			}
			g.Dispose();

		}

	}
}
