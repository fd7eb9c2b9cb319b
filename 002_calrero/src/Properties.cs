/*
 * Dockable pane whose whole client area is a PropertyGrid; setting SelectedObject shows that
 * object's properties, and WindowCaptionText renames the pane. HideOnClose makes closing hide the
 * pane rather than dispose it, so the same instance can be shown again, and by default it opens
 * auto-hidden on the right edge.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace calrero
{
	public class Properties : WeifenLuo.WinFormsUI.DockContent
	{
		public System.Windows.Forms.PropertyGrid propertyGrid1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Properties()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The grid is created in code after InitializeComponent, not by the designer; Fill
			// docking makes it follow the pane's size.
			propertyGrid1=new PropertyGrid();
			propertyGrid1.CommandsVisibleIfAvailable = true;
			propertyGrid1.Text = "Property Grid";
			propertyGrid1.Dock = DockStyle.Fill;
			Controls.Add(propertyGrid1);
			HideOnClose=true;
		}

		public string WindowCaptionText
		{
			get { return Text; }
			set { Text = value; }
		}


		public object SelectedObject 
		{
			get { return propertyGrid1.SelectedObject; }
			set { propertyGrid1.SelectedObject = value; }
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Name = "Properties";
			this.ShowHint = WeifenLuo.WinFormsUI.DockState.DockRightAutoHide;
			this.Text = "Properties";
		}
		#endregion

	}
}
