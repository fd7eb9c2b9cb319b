/*
 * Dockable window showing text in a multiline, non-wrapping Courier New box that fills it. Show
 * sets the text, then floats the window on a DockPanel. ShowText only replaces the text.
 */
namespace calrero
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using WeifenLuo.WinFormsUI;

	public class DbgDlg : WeifenLuo.WinFormsUI.DockContent
	{
		private System.Windows.Forms.TextBox textBox1;
		private System.ComponentModel.Container components = null;

		public DbgDlg()
		{
			InitializeComponent();
		}

		public void Show(DockPanel dp, string txt) 
		{
			textBox1.Text = txt;
			// The text is set first so the window opens with it already shown.
			base.Show(dp, DockState.Float);
		}

		public void ShowText(string txt) 
		{
			textBox1.Text = txt;
		}
		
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

		private void InitializeComponent()
		{
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// textBox1
			// 
			this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBox1.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.textBox1.Location = new System.Drawing.Point(0, 0);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(292, 273);
			this.textBox1.TabIndex = 0;
			this.textBox1.Text = "";
			this.textBox1.WordWrap = false;
			// 
			// DbgDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.textBox1});
			this.Name = "DbgDlg";
			this.Text = "DbgDlg";
			this.ResumeLayout(false);
		}
	}
}
