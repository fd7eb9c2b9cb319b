/*
 * Displays an event log in a data grid, with one filter button per measuring-device group, an
 * all-rows button, a list of the last 30 days, and printing. Each row holds one packed ulong in
 * DATA: group id in bits 48-63, device id in bits 32-47, a packed time in bits 16-31 and a message
 * id in bits 0-15. BindData loads one day's table through form.Interface and rebinds the view, and
 * SelectGroup narrows that view by group id range. PrintMessageRows pages through the same view
 * and uses the prow field to resume where the previous page stopped.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Collections;
using System.ComponentModel;
using System.IO;

namespace Channels
{
	/// <summary>
	/// Summary description for MBase.
	/// </summary>
	public class MBase : Channels.CBase, IBase
	{
		protected int _fcount = 10;
		/// <summary>
		/// These are parallel arrays of length _fcount + 1, indexed by button Tag: filter captions
		/// in _filters, row-filter expressions in _select, and group ids in tbi. The last slot is
		/// the all-rows entry.
		/// </summary>
		protected string [] _filters;
		protected string [] _select;

		private DataGrid dataGrid1;
		private Rectangle crect = Rectangle.Empty;
		/// <summary>
		/// MeasureRow fills one rectangle per column here and the draw loop in PrintMessageRows
		/// reads them, so each row must be measured before it is drawn.
		/// </summary>
		private Rectangle [] rr = new Rectangle[ncol];
		private const int ncol = 4;
		private int [] colWidth = new int[] { 70, 100, 250, 250 };
		private Splitter splitter1;
		private DataTable datatable;
		private DataTable currtable;
		private DataView dataview;
		Panel panel1;
		Panel panelt;
		ComboBox comboBox1;
		Label label1;
		Button button1;
		Button button2;
		bool loaded;
		Button [] tbs;
		int [] tbi;
		int currSel;
		string [] dates;
		System.DateTime datetime;
		Hashtable groups = new Hashtable();
		Hashtable devices = new Hashtable();
		Hashtable messages = new Hashtable();
		Hashtable messdev = new Hashtable();
		Hashtable colors = new Hashtable();
		PageSetupDialog psd;
		int pagenumber = 0;
		public int printpos = 0;
		int	prow = 0;
		int	cheight = 0;
		int dwidth =0;
		int topoffset;
		int leftoffset;
		public float yPos;
		public float leftMargin;
		public float topMargin;
		public float pgHeight;
		public float pgWidth;

		public void ShowControl()
		{
			// Loads today's data once; ClickControl clears loaded so that the next ShowControl
			// reloads.
			if ( !loaded ) BindData("Сегодня");
		}

		public void ClickControl()
		{
			loaded = false;
		}

		public object[] SerializeObject()
		{
			object [] o = base.SerializeObject();
			o[6] = _filters;
			return o;
		}

		public void DeserializeObject(object [] so)
		{
			base.DeserializeObject(so);
			try
			{
				// Slot 6 holds saved captions. InitButtonsTexts still rebuilds group ids and row
				// filters from the current groups table, and only then do the saved captions
				// replace _filters. Exceptions here are ignored.
				string [] f = (string [])so[6];
				if(f != null)
				{
					InitButtonsTexts();
					_filters = f;
					CreateButtons();
				}
			}
			catch{}
		}

		public MBase(HMIPanel f, bool show) : base(f, show)
		{
			this.form = f;
			this.panel = form.Panel;

			panel1 = new Panel();
			panelt = new Panel();

			label1 = new Label();
			label1.Dock = DockStyle.Right;
			label1.Text = "Данные за :";
			label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

			button1 = new Button();
			try
			{
				button1.Font = new Font("Webdings", 10);
				button1.Text = "~";
			}
			catch
			{
				button1.Text = "Обновить";
			}
			
			ToolTip tt = new ToolTip();
			tt.SetToolTip(button1, "Обновить список дат");
			button1.Dock = DockStyle.Right;
			button1.Width = 32;

			button2 = new Button();
			try
			{
				button2.Font = new Font("Webdings", 10);
				button2.Text = "Ê";
			}
			catch
			{
				button2.Text = "Печать";
			}
			
			ToolTip tt1 = new ToolTip();
			tt1.SetToolTip(button2, "Печать журнала");
			button2.Dock = DockStyle.Right;
			button2.Width = 32;

			comboBox1 = new ComboBox();
			// The items must exist before SelectedIndex is set. The SelectedIndexChanged handler
			// is attached only at the end, so this initial selection does not call BindData.
			CreateList();
			comboBox1.SelectedIndex = 0;
			comboBox1.Dock = DockStyle.Right;

			panel1.Dock = DockStyle.Top;
			panel1.Height = 20;

			button1.Click += new EventHandler(this.button1_Click);
			button2.Click += new EventHandler(this.button2_Click);

			panelt.Dock = DockStyle.Top;
			panelt.Height = 20;
			panelt.Controls.Add(label1);
			panelt.Controls.Add(comboBox1);
			panelt.Controls.Add(button1);
			panelt.Controls.Add(button2);

			this.panel.BackColor = this.uc.BackColor;
			dataGrid1 = new System.Windows.Forms.DataGrid();
			dataGrid1.RowHeaderWidth = 5;
			splitter1 = new System.Windows.Forms.Splitter();
			splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
			// This runs after dataGrid1 is created because CreateButtons takes the grid's font. It
			// runs after InitButtonsTexts because the button array is sized from _fcount.
			InitButtonsTexts();
			CreateButtons();
			dataGrid1.Controls.Add(this.panel1);
			dataGrid1.Controls.Add(this.panelt);
			CreateTable();

			_appval = 0;
			_page = 0;
			_type = "MBase";
			_name = "MBase_" + panel.Controls.Count.ToString();
			_enabled = false;

			DataGridTableStyle ts1 = new DataGridTableStyle();
			ts1.MappingName = "DATAEVENTS";
			ts1.ReadOnly = true;
			ts1.AllowSorting = false;
			DataGridColumnStyle messageCol = new UneditableBox();
			messageCol.MappingName = "DATA";
			messageCol.HeaderText = "Сообщение";
			messageCol.Width = 350;
			messageCol.ReadOnly = true;
			this.dataGrid1.TableStyles.Add(ts1);
			ts1.GridColumnStyles.Add(messageCol);

			uc.Controls.Add(this.dataGrid1);
			uc.Resize +=new EventHandler(uc_Resize);

			dataGrid1.Dock = DockStyle.Bottom;
			dataGrid1.DataSource = dataview;
			dataGrid1.AllowSorting = false;
			dataGrid1.ReadOnly = true;
			dataGrid1.BringToFront();

			if(show)
			{
				uc.Visible = true;
				uc.Wire();
			}

			comboBox1.SelectedIndexChanged +=new EventHandler(comboBox1_SelectedIndexChanged);
		}

		void InitButtonsTexts()
		{
			// Groups sorted by descending ID give one entry each. A final "*" entry has an empty
			// RowFilter, which shows every row.
			DataView dv = new DataView(MeasuringDevices.Groups);
			dv.Sort = "ID DESC";
			dv.RowFilter = "";

			_fcount = dv.Count;
			_filters = new string [ _fcount + 1 ];
			_select = new string [ _fcount + 1 ];
			tbi = new int [ _fcount + 1 ];

			for (int i=0; i <= _fcount; i++)
			{
				if(i < _fcount)
				{
					tbi[i] = (int)dv[i]["id"];
					try
					{
						_filters[i] = (string)dv[i]["name"];
						// Selects rows whose top 16 bits hold this group id. For id 3 the filter
						// keeps DATA strictly between 3<<48 and 4<<48.
						_select[i] = String.Format(
							"DATA > {0} AND DATA < {1}",
							((ulong)tbi[i])    << 48,
							((ulong)tbi[i] + 1) << 48);
					}
					catch
					{
						// A row whose name cannot be read as a string gets an empty caption, and
						// CreateButtons then hides that button.
						_filters[i] = "";
						_select[i] =  "";
					}
				}
				else
				{
					tbi[ i] = -1;
					_filters[i] = "*";
					_select[i] = "";
				}
			}
		}

		void CreateButtons()
		{
			panel1.Controls.Clear();
			Graphics g = this.uc.CreateGraphics();
			tbs = new Button[_fcount + 1];
			StringFormat sf = new StringFormat(StringFormat.GenericDefault);
			Font f = dataGrid1.Font;

			for (int i=0; i <= _fcount; i++)
			{
				string text = i < _filters.Length ? _filters[i] : "";
				tbs[i] = new Button();
				tbs[i].Font = f;
				// Button width is the measured caption plus 13 pixels. The Tag keeps the array
				// index so MBase_Click can map a click back to _select and _filters.
				SizeF sz = g.MeasureString(text, f, 10000, sf);
				tbs[i].Size = new Size(Convert.ToInt32(sz.Width) + 13, 18);
				tbs[i].FlatStyle = FlatStyle.Flat;
				tbs[i].Text = text;
				tbs[i].Dock = DockStyle.Left;
				tbs[i].Tag = i;
				tbs[i].Click += new EventHandler(MBase_Click);
				// Blank captions keep their slot in tbs but are hidden, so the indexes still line
				// up with _select.
				if(text == " " || text == "")
					tbs[i].Visible = false;
			}

			panel1.Controls.AddRange(tbs);
			panel1.Refresh();
		}
		
		void CreateList()
		{
			System.DateTime dt = datetime = System.DateTime.Now;
			// Index 0 is the "Сегодня" entry. Indexes 1..29 are the previous 29 days as
			// dd_MM_yyyy, prefixed with " - " when CheckCurrentMessages reports nothing for that
			// log folder.
			dates = new string[30];

			dates[0] = "Сегодня";
			for(int i = 1; i < 30; i++)
			{
				string date = String.Format("{0:dd_MM_yyyy}", dt.Subtract(new TimeSpan(i, 0, 0, 0)));
				bool msgs = false;

				try
				{      
					msgs = form.Interface.CheckCurrentMessages(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), Path.Combine("log", date)));
				}
				catch
				{
					// If the check throws, every past-day entry becomes "-" and the loop stops.
					for(int j = 1; j < 30; j++)
						dates[j] = "-";
					break;
				}

				if(msgs)
					dates[i] = date;
				else
					dates[i] = " - " + date;

			}

			comboBox1.BeginUpdate();
			comboBox1.Items.Clear();
			comboBox1.Items.AddRange(dates);
			comboBox1.EndUpdate();
		}

		void SelectGroup(int id)
		{
			// The selected button is drawn white and the rest black. The id indexes tbs and
			// _select, so it must lie within 0.._fcount.
			for (int i=0; i <= _fcount; i++)
			{
				if(i != id)
				{
					tbs[i].BackColor = System.Drawing.Color.Black;
					tbs[i].ForeColor = System.Drawing.Color.White;
				}
				else
				{
					tbs[i].BackColor = System.Drawing.Color.White;
					tbs[i].ForeColor = System.Drawing.Color.Black;
				}
				tbs[i].Refresh();
			}

			dataview.RowFilter = _select[id];
			try
			{
				dataGrid1.TableStyles["DATAEVENTS"].GridColumnStyles["DATA"].HeaderText = _filters[id];
			}
			catch{}
		}

		void MBase_Click(object sender, System.EventArgs e)
		{
			currSel = (int)((Button)sender).Tag;
			SelectGroup(currSel);
		}

		public void SetData(DataTable dt)
		{
			currtable = datatable = dt;
			this.dataview = new DataView(datatable);
		}
		
		void CreateTable()
		{
			datatable = new DataTable("DATAEVENTS");
			DataColumn dc = new DataColumn("Data", typeof(ulong));
			dc.DefaultValue = (ulong)0;
			datatable.Columns.Add(dc);
			this.dataview = new DataView(datatable);
		}
		
		void BindData(string dt)
		{
			string path = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "log") + Path.DirectorySeparatorChar;

			// The today entry passes only the item text, with no log directory. Any other item is
			// appended to the log folder path exactly as it appears in the list.
			if(dt == "Сегодня")
				path = "";

			datatable = form.Interface.GetCurrentMessages(path + dt);

			// Any result not named DATAEVENTS is replaced by an empty table, so the grid's table
			// style, which is mapped to that name, still applies.
			if(datatable == null || datatable.TableName != "DATAEVENTS")
				CreateTable();

			this.dataview = new DataView(datatable);

			loaded = true;
			panel1.Refresh();
			// Reapplies the current group filter to the new view before the view is bound to the
			// grid.
			SelectGroup(currSel);
			dataGrid1.DataSource = dataview;
		}

		void uc_Resize(object sender, EventArgs e)
		{
			dataGrid1.Height = uc.Height - 30;
		}

		[
		Description("Фильтры"),
		Category("Base.2"),
		RefreshProperties(RefreshProperties.All)
		]
		public string [] Filters
		{
			get
			{
				return _filters;
			}
			set
			{
				_filters = value;
				CreateButtons();
			}
		}

		private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			string item = (string)comboBox1.Items[comboBox1.SelectedIndex];

			BindData(item);
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			CreateList();
			string item = (string)comboBox1.Items[0];

			BindData(item);
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			PrintMessages();
		}

		/// <summary>
		/// Maps each row's id to its name in ht. For a table named messages, in any letter case, it
		/// also records the focolor and device columns under the same id.
		/// </summary>
		void FillHT(DataTable dt, Hashtable ht)
		{
			for(int a = 0; a < dt.Rows.Count; a++)
			{
				DataRow dr = dt.Rows[a];
				int idx = (int)dr["id"];
				string val = (string)dr["name"];
				ht[idx] = val;
				if(dt.TableName.ToLower() == "messages")
				{
					colors[idx] = (string)dr["focolor"];
					messdev[idx] = (string)dr["device"];
				}
			}
		}       

		void PrintMessages()
		{
			
			bool preview = false;
			FillHT(MeasuringDevices.Groups, groups);
			FillHT(MeasuringDevices.Messages, messages);
			FillHT(MeasuringDevices.DeviceTypes, devices);

			// prow is reset so printing starts from the first row of the current view. Cancelling
			// page setup returns before anything prints.
			PrintInit();
			pagenumber = 0;

			psd = new PageSetupDialog();
			PrintDocument pd = new PrintDocument();
			PrintPreviewDialog ppd = new PrintPreviewDialog();			
			psd.Document = pd;
			if(psd.ShowDialog() != DialogResult.OK)
				return;

			pd.PrintPage +=new PrintPageEventHandler(pd_PrintPage);

			if(preview == false)
			{
				pd.Print();
			}
			else
			{
				ppd.Document = pd;
				ppd.ShowDialog();
			}

			pd.PrintPage -=new PrintPageEventHandler(pd_PrintPage);
		}


		private void pd_PrintPage(object sender, PrintPageEventArgs e)
		{
			pagenumber++;
			yPos = 0;
			leftMargin = e.MarginBounds.Left;
			topMargin = e.MarginBounds.Top;
			pgHeight = e.MarginBounds.Height;
			pgWidth = e.MarginBounds.Width;
            PaintEventArgs pea = new PaintEventArgs(e.Graphics, new Rectangle(new Point(0,0),new Size(psd.PageSettings.PaperSize.Width,psd.PageSettings.PaperSize.Height)));
			// Prints into the margin bounds with 10 pixels less height. The returned flag becomes
			// HasMorePages, so printing calls this handler again until PrintMessageRows reports
			// every row done.
			bool result = PrintMessageRows(
				e.Graphics, 
				new Rectangle(new Point((int)leftMargin, (int)topMargin), new Size((int)pgWidth, (int)pgHeight - 10)),
				printpos);
			e.HasMorePages = result;
		}
		
		/// <summary>
		/// Measures each of the ncol cells wrapped to its column width minus 10, adding 4 to each
		/// height. It stores one rectangle per column in rr and returns the tallest height.
		/// </summary>
		int MeasureRow(string [] source, Graphics g)
		{
			StringFormat sf = new StringFormat(StringFormat.GenericDefault);
			SizeF sz;
			Font f = dataGrid1.Font;
			int colMaxHeight = 0;

			for (int i=0; i < ncol; i++)
			{
				sz = g.MeasureString(source[i], f, colWidth[i] - 10, sf);
				int hgt = Convert.ToInt32(sz.Height + 4);
				colMaxHeight = Math.Max(colMaxHeight, hgt);
				rr[i] = new Rectangle( 0,0, colWidth[i], hgt);
			}
			return colMaxHeight;
		}

		public void PrintInit()
		{
			prow = 0;
		}

		/// <summary>
		/// Draws rows from the shared prow onward, starting each call with a title and a bold
		/// column-header row. It returns true when the next row does not fit, leaving prow on that
		/// row, and false once every row is printed.
		/// </summary>
		public bool PrintMessageRows(Graphics g, Rectangle bounds, int printpos)
		{
			DataView dv = this.dataview;
			topoffset = bounds.Top;
			leftoffset = bounds.Left;

			int rows = dv.Count;
			int inc = 1;

			string [] cells;
			bool header = true;

			int gid = 0;
			int mid = 0;
			int did = 0, rawdt = 0;
			string dates = "", text = "";

			while(prow < rows)
			{
				DataRowView rowdata = dv[prow];

				StringFormat sf = new StringFormat(StringFormat.GenericDefault);
				Font f = dataGrid1.Font;
				Rectangle hRec;
				
				string ap =  "";
				
				if(header)
				{
					hRec = new Rectangle( bounds.Left, bounds.Top, 400, 40);
					string pdt = comboBox1.Text;
					if(pdt.StartsWith("Сегодня"))
					{
						System.DateTime dtime = System.DateTime.Now;
						pdt = dtime.ToLongDateString();
					}
					g.DrawString("Журнал событий за " + pdt + "                        Стр. " + pagenumber.ToString(),
						f, Brushes.Black, hRec);
					// The title takes 70 pixels. inc is set to 0 so the header row does not
					// advance prow, and the same data row is tried on the next pass.
					printpos +=  70;

					inc = 0;
					cells = new string[] {"Время", "Группа", "Событие", "Значение"};
					header = false;
					f = new System.Drawing.Font(f, FontStyle.Bold);
				}
				else
				{
					Font font = dataGrid1.Font;
					try
					{
						// The time field stores seconds/2 in bits 0-4, minutes in bits 5-10 and
						// hours in bits 11-15, so 0x6A4B decodes to 13:18:22.
						ulong l = (ulong)dv[prow]["DATA"];
						gid = (int) (l >> 48) & 0xffff;
						did = (int) (l >> 32) & 0xffff;
						rawdt	= (int) (l >> 16) & 0xffff;
						mid = (int) (l >>  0) & 0xffff;

						int sec = 2 * (rawdt & 0x1f);
						int min = (rawdt >> 5) & 0x3f;
						int hour = (rawdt >> 11) & 0x1f;
				
						dates = String.Format("{0:d2}:{1:d2}:{2:d2}", hour, min, sec);
				        
						text = MeasuringDevices.AppToPhyString((string)messdev[did], mid);
						ap = String.Format("{0} {1} {2}", groups[gid], messages[did], text);

					}
					catch(Exception e)
					{
						string s = "Exception " + e.Message;
					}

					cells = new string[] { dates, (string)groups[gid], (string)messages[did], text};
				}

				int row_height = MeasureRow(cells, g);

				Rectangle lRec= new Rectangle( bounds.Left, bounds.Top, 2, row_height);
				cheight = row_height;

				//Draw text and rest of the grid
				if(printpos + cheight < bounds.Height)
				{
					// A row is drawn only if it ends above bounds.Height, measured from printpos.
					// The first cell starts 26 pixels right of the left bound, and each later cell
					// starts at the previous cell's right edge, with its text inset by 4 pixels.
					dwidth = leftoffset + 16;
					for (int j=0; j < ncol; j++)
					{	
						Rectangle wRec = rr[j];
						wRec.Height = row_height;
						if(wRec.Width != 0)
						{
							lRec.Offset(dwidth,0);
							wRec.Offset( dwidth + 10, printpos);
							g.DrawRectangle(Pens.Gray, wRec);
							wRec.Offset( 4,4);
							g.DrawString(cells[j],
								f, Brushes.Black, wRec);
							dwidth += wRec.Width;
						}
					}
					printpos += cheight;
					prow += inc;
					inc = 1;
				}
				else
				{
					// Returning here leaves prow on the row that did not fit, so the next page
					// prints it after its own header.
					return true;
				}
			}

				return false;
		}
	}
}
