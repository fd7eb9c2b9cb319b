/*
 * Shows a window whose property grid edits the given ABase element in place, so each change is
 * written to the element as it is made. Closing the window in any way, by the button or otherwise,
 * calls owner.ChangeParameters so the element can apply the edited values.
 */
using System;
using System.Windows.Forms;

namespace Channels
{
	/// <summary>
	/// Диалог параметров аналогового элемента: устройство, шкала и способ отображения
	/// </summary>
	public class CtrParams : Form
	{
		private ABase owner;
		private PropertyGrid propertyGrid1;
		private Button button1;

		public CtrParams(ABase owner)
		{
			this.owner = owner;
			Text = "Параметры: " + owner.Name;
			Size = new System.Drawing.Size(360, 420);
			StartPosition = FormStartPosition.CenterParent;
			propertyGrid1 = new PropertyGrid();
			propertyGrid1.Dock = DockStyle.Fill;
			propertyGrid1.SelectedObject = owner;
			button1 = new Button();
			button1.Text = "Закрыть";
			button1.Dock = DockStyle.Bottom;
			button1.DialogResult = DialogResult.OK;
			Controls.Add(propertyGrid1);
			Controls.Add(button1);
			AcceptButton = button1;
			Closed += new EventHandler(CtrParams_Closed);
		}

		private void CtrParams_Closed(object sender, EventArgs e)
		{
			owner.ChangeParameters();
		}
	}
}
