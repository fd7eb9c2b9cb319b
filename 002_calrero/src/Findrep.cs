/*
 * Find/replace dialog of the Program window. It only holds the search options; the search itself
 * is done by the owner's FindFirst, FindNext, Replace and ReplaceAll, which read the options back
 * through SrcScope, SrcObj, SrcWhat, ReplTo, SrcCase and SrcWord. The texts searched for and
 * replaced with are kept in the project tables FindHistory and ReplaceHistory (column "Text").
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace calrero
{
	public class Findrep : System.Windows.Forms.Form
	{
		private Program program;
		/// <summary>
		/// Stay null until SetHistory is called; FillHistory and AddHistory then do nothing with
		/// them.
		/// </summary>
		private DataView findhistory=null;
		private DataView replacehistory=null;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.ComboBox comboBox2;
		private System.Windows.Forms.ComboBox comboBox3;
		private System.Windows.Forms.ComboBox comboBox4;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.CheckBox checkBox2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.Button button5;

		// Objects for the blocks (Number > -1, Number < 0, all rows) and for the symbol table
		// (the last column searched: Name, Comment, Hvar).
		private string[] blockobjects=new string[] {"Элементы цепей","Заголовки цепей","Все строки"};
		private string[] symbolobjects=new string[] {"Имена","Имена и комментарии","Имена, комментарии и связи"};

		public Findrep(Program p)
		{
			program=p;
			InitializeComponent();
			// Moving the selection from none to 0 raises comboBox3_SelectedIndexChanged, which
			// fills comboBox4; it has no items before that.
			comboBox3.SelectedIndex=0;
			// Find next, Replace and Replace all stay disabled until the owner calls EnableNext.
			DisableNext();
		}

		public void SetHistory(DataView find,DataView replace)
		{
			findhistory=find;
			replacehistory=replace;
			FillHistory(comboBox1,findhistory);
			FillHistory(comboBox2,replacehistory);
		}

		public void SetCaption(string caption)
		{
			this.Text=caption;
		}

		// 0 - current block, 1 - open editors, 2 - all blocks, 3 - symbol table
		public int SrcScope()
		{
			return comboBox3.SelectedIndex;
		}

		public int SrcObj()
		{
			return comboBox4.SelectedIndex;
		}

		public string SrcWhat()
		{
			return comboBox1.Text;
		}

		public string ReplTo()
		{
			return comboBox2.Text;
		}

		public bool SrcCase()
		{
			return checkBox1.Checked;
		}

		public bool SrcWord()
		{
			return checkBox2.Checked;
		}

		public void EnableNext()
		{
			button2.Enabled=true;
			button3.Enabled=true;
			button4.Enabled=true;
		}

		public void DisableNext()
		{
			button2.Enabled=false;
			button3.Enabled=false;
			button4.Enabled=false;
		}

		// newest text first
		private void FillHistory(ComboBox cb,DataView dv)
		{
			string text=cb.Text;
			cb.Items.Clear();
			if (dv!=null)
			{
				// Walking the view backwards puts its last row first, matching AddHistory, which
				// appends the row to the table but inserts the text at the top of the list.
				for (int i=dv.Count-1;i>=0;i--)
				{
					cb.Items.Add((string)dv[i]["Text"]);
				}
			}
			// The text saved before clearing is put back so the box keeps what was typed.
			cb.Text=text;
		}

		private void AddHistory(ComboBox cb,DataView dv)
		{
			string text=cb.Text;
			if (dv==null || text=="") return;
			for (int i=0;i<dv.Count;i++)
			{
				// Exact, case-sensitive match: a text already stored is neither added again nor
				// moved to the top.
				if ((string)dv[i]["Text"]==text) return;
			}
			DataRow dr=dv.Table.NewRow();
			dr["Text"]=text;
			dv.Table.Rows.Add(dr);
			cb.Items.Insert(0,text);
			cb.Text=text;
		}

		private void comboBox3_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int obj=comboBox4.SelectedIndex;
			comboBox4.Items.Clear();
			comboBox4.Items.AddRange((comboBox3.SelectedIndex==3)?symbolobjects:blockobjects);
			// Both lists have three entries, so the previous choice stays valid when the scope
			// changes; on the first fill the index is -1 and becomes 0.
			comboBox4.SelectedIndex=(obj<0)?0:obj;
			// Changing the scope disables the follow-up buttons until EnableNext is called again.
			DisableNext();
		}

		// Найти
		private void button1_Click(object sender, System.EventArgs e)
		{
			AddHistory(comboBox1,findhistory);
			// Both histories are saved before program.FindFirst reads the options.
			AddHistory(comboBox2,replacehistory);
			program.FindFirst();
		}

		// Найти далее
		private void button2_Click(object sender, System.EventArgs e)
		{
			program.FindNext();
		}

		// Заменить
		private void button3_Click(object sender, System.EventArgs e)
		{
			AddHistory(comboBox2,replacehistory);
			program.Replace();
		}

		// Заменить все
		private void button4_Click(object sender, System.EventArgs e)
		{
			AddHistory(comboBox2,replacehistory);
			program.ReplaceAll();
		}

		private void button5_Click(object sender, System.EventArgs e)
		{
			// Hides like the Closing handler; the form is not disposed.
			Hide();
		}

		// the dialog is made once by Program and shown again on each search
		private void Findrep_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing is cancelled and the form hidden, so the same instance and its options
			// survive for the next search.
			e.Cancel=true;
			Hide();
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.comboBox2 = new System.Windows.Forms.ComboBox();
			this.comboBox3 = new System.Windows.Forms.ComboBox();
			this.comboBox4 = new System.Windows.Forms.ComboBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.button4 = new System.Windows.Forms.Button();
			this.button5 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 16);
			this.label1.Text = "Найти:";
			// 
			// comboBox1
			// 
			this.comboBox1.Location = new System.Drawing.Point(100, 8);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(220, 21);
			this.comboBox1.TabIndex = 0;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 16);
			this.label2.Text = "Заменить на:";
			// 
			// comboBox2
			// 
			this.comboBox2.Location = new System.Drawing.Point(100, 36);
			this.comboBox2.Name = "comboBox2";
			this.comboBox2.Size = new System.Drawing.Size(220, 21);
			this.comboBox2.TabIndex = 1;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 72);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(88, 16);
			this.label3.Text = "Область:";
			// 
			// comboBox3
			// 
			this.comboBox3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox3.Items.AddRange(new object[] {"Текущий блок","Открытые редакторы","Все блоки","Таблица символов"});
			this.comboBox3.Location = new System.Drawing.Point(100, 68);
			this.comboBox3.Name = "comboBox3";
			this.comboBox3.Size = new System.Drawing.Size(220, 21);
			this.comboBox3.TabIndex = 2;
			this.comboBox3.SelectedIndexChanged += new System.EventHandler(this.comboBox3_SelectedIndexChanged);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 100);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(88, 16);
			this.label4.Text = "Искать в:";
			// 
			// comboBox4
			// 
			this.comboBox4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox4.Location = new System.Drawing.Point(100, 96);
			this.comboBox4.Name = "comboBox4";
			this.comboBox4.Size = new System.Drawing.Size(220, 21);
			this.comboBox4.TabIndex = 3;
			// 
			// checkBox1
			// 
			this.checkBox1.Location = new System.Drawing.Point(100, 124);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(220, 20);
			this.checkBox1.TabIndex = 4;
			this.checkBox1.Text = "С учетом регистра";
			// 
			// checkBox2
			// 
			this.checkBox2.Location = new System.Drawing.Point(100, 146);
			this.checkBox2.Name = "checkBox2";
			this.checkBox2.Size = new System.Drawing.Size(220, 20);
			this.checkBox2.TabIndex = 5;
			this.checkBox2.Text = "Слово целиком";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(332, 8);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(100, 23);
			this.button1.TabIndex = 6;
			this.button1.Text = "Найти";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(332, 36);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(100, 23);
			this.button2.TabIndex = 7;
			this.button2.Text = "Найти далее";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(332, 68);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(100, 23);
			this.button3.TabIndex = 8;
			this.button3.Text = "Заменить";
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// button4
			// 
			this.button4.Location = new System.Drawing.Point(332, 96);
			this.button4.Name = "button4";
			this.button4.Size = new System.Drawing.Size(100, 23);
			this.button4.TabIndex = 9;
			this.button4.Text = "Заменить все";
			this.button4.Click += new System.EventHandler(this.button4_Click);
			// 
			// button5
			// 
			this.button5.Location = new System.Drawing.Point(332, 143);
			this.button5.Name = "button5";
			this.button5.Size = new System.Drawing.Size(100, 23);
			this.button5.TabIndex = 10;
			this.button5.Text = "Закрыть";
			this.button5.Click += new System.EventHandler(this.button5_Click);
			// 
			// Findrep
			// 
			this.AcceptButton = this.button1;
			this.CancelButton = this.button5;
			this.ClientSize = new System.Drawing.Size(442, 176);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.comboBox2);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.comboBox3);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.comboBox4);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.checkBox2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.button4);
			this.Controls.Add(this.button5);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "Findrep";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.Text = "Поиск";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Findrep_Closing);
			this.ResumeLayout(false);
		}
	}
}
