/*
 * Picks the number of an F33 (FON) function from Fregat.dFunctions, table "Functions". After
 * ShowDialog nfun holds the chosen Fn, or -1 when the dialog was cancelled.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace calrero
{
	public class FuncChoose : System.Windows.Forms.Form
	{
		/// <summary>
		/// Stays -1 unless Choose runs, so closing the window by its frame button also reports no
		/// choice.
		/// </summary>
		public int nfun=-1;

		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;

		public FuncChoose(Fregat f)
		{
			InitializeComponent();
			FillList();
		}

		private void FillList()
		{
			// own view: the table's DefaultView is shared by LadBase, LadParameters and SymbolTable
			DataView dv=new DataView(Fregat.dFunctions.Tables["Functions"]);
			// Sorting on Fn lists functions by ascending number.
			dv.Sort="Fn";
			for (int i=0;i<dv.Count;i++)
			{
				int fn=Convert.ToInt32(dv[i]["Fn"]);
				ListViewItem item=new ListViewItem(fn.ToString());
				item.SubItems.Add(dv[i]["Name"].ToString());
				item.SubItems.Add(dv[i]["Comment"].ToString());
				// The number is kept as a boxed int so Choose can cast Tag straight back.
				item.Tag=fn;
				listView1.Items.Add(item);
			}
			// Preselecting the first row lets Enter pick it at once through AcceptButton.
			if (listView1.Items.Count>0) listView1.Items[0].Selected=true;
		}

		private void Choose()
		{
			// With no row selected the dialog stays open and nfun is unchanged.
			if (listView1.SelectedItems.Count==0) return;
			nfun=(int)listView1.SelectedItems[0].Tag;
			DialogResult=DialogResult.OK;
			Close();
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			Choose();
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			// Resets nfun even if an earlier Choose on this instance set it.
			nfun=-1;
			DialogResult=DialogResult.Cancel;
			Close();
		}

		private void listView1_DoubleClick(object sender, System.EventArgs e)
		{
			Choose();
		}

		private void InitializeComponent()
		{
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// listView1
			// 
			this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader1,
																						this.columnHeader2,
																						this.columnHeader3});
			this.listView1.FullRowSelect = true;
			this.listView1.GridLines = true;
			this.listView1.HideSelection = false;
			this.listView1.Location = new System.Drawing.Point(8, 8);
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(476, 288);
			this.listView1.TabIndex = 0;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.DoubleClick += new System.EventHandler(this.listView1_DoubleClick);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "N";
			this.columnHeader1.Width = 40;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Функция";
			this.columnHeader2.Width = 140;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Описание";
			this.columnHeader3.Width = 290;
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button1.Location = new System.Drawing.Point(328, 304);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 1;
			this.button1.Text = "Выбрать";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button2.Location = new System.Drawing.Point(409, 304);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 2;
			this.button2.Text = "Отмена";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// FuncChoose
			// 
			this.AcceptButton = this.button1;
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(492, 335);
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.Name = "FuncChoose";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Выбор функции";
			this.ResumeLayout(false);
		}
	}
}
