/*
 * Shows a settings object in a property grid above a bottom bar with OK and stop buttons. Both
 * buttons end a modal dialog with DialogResult.OK, so the caller tells them apart by the settings'
 * Exit flag.
 */
using System;
using System.Windows.Forms;

namespace calrero
{
	/// <summary>
	/// Диалог настроек сервера, открываемый значком в системной области
	/// </summary>
	public class NotifyDLG : Form
	{
		private Trayserv owner;
		/// <summary>
		/// Only the stop handler writes to it; the constructor takes it from the caller.
		/// </summary>
		private SrvSettings srvsettings;
		private PropertyGrid propertyGrid1;
		private Panel panel1;
		private Button buttonOk;
		private Button buttonStop;

		public NotifyDLG(Trayserv owner, SrvSettings s)
		{
			this.owner = owner;
			srvsettings = s;
			Text = "Фрегат Сервер: настройки";
			Size = new System.Drawing.Size(420, 480);
			StartPosition = FormStartPosition.CenterScreen;
			propertyGrid1 = new PropertyGrid();
			propertyGrid1.Dock = DockStyle.Fill;
			panel1 = new Panel();
			panel1.Dock = DockStyle.Bottom;
			panel1.Height = 36;
			buttonOk = new Button();
			buttonOk.Text = "OK";
			buttonOk.DialogResult = DialogResult.OK;
			buttonOk.SetBounds(8, 6, 100, 24);
			buttonStop = new Button();
			buttonStop.Text = "Остановить сервер";
			buttonStop.SetBounds(116, 6, 160, 24);
			buttonStop.Click += new EventHandler(buttonStop_Click);
			panel1.Controls.Add(buttonOk);
			panel1.Controls.Add(buttonStop);
			// The panel is added last, so it is docked first and takes the bottom 36 pixels, and
			// the grid fills the rest.
			Controls.Add(propertyGrid1);
			Controls.Add(panel1);
			AcceptButton = buttonOk;
		}

		public object SelectedObject
		{
			get { return propertyGrid1.SelectedObject; }
			// The grid edits the assigned object in place.
			set { propertyGrid1.SelectedObject = value; }
		}

		/// <summary>
		/// Запрет останова сервера (сервер запущен внутри среды)
		/// </summary>
		public void DisableStop()
		{
			buttonStop.Enabled = false;
		}

		private void buttonStop_Click(object sender, EventArgs e)
		{
			// Exit must be set before DialogResult, because setting DialogResult closes a modal
			// dialog.
			srvsettings.Exit = true;
			DialogResult = DialogResult.OK;
		}
	}
}
