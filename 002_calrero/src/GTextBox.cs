/*
 * A TextBox that swallows Tab and, while EditStarted is set, lets the arrow, Home, End and page
 * keys bypass the usual key processing.
 */
using System.Windows.Forms;

namespace calrero
{
	/// <summary>
	/// A TextBox that keeps Return and Escape for its own key events (apply / cancel the edit). Mono: the
	/// DataGrid that holds the box takes these as its own keys (dialog key and key preview).
	/// </summary>
	public class KeyTextBox : System.Windows.Forms.TextBox
	{
		protected override bool IsInputKey(System.Windows.Forms.Keys keyData)
		{
			return keyData == System.Windows.Forms.Keys.Return || keyData == System.Windows.Forms.Keys.Escape || base.IsInputKey(keyData);
		}

		protected override bool ProcessKeyMessage(ref Message m)
		{
			System.Windows.Forms.Keys k = (System.Windows.Forms.Keys)(int)m.WParam;
			if(k == System.Windows.Forms.Keys.Return || k == System.Windows.Forms.Keys.Escape)
				return ProcessKeyEventArgs(ref m);
			return base.ProcessKeyMessage(ref m);
		}
	}

	/// <summary>
	/// Summary description for GTextBox.
	/// </summary>
	public class GTextBox : KeyTextBox
	{

		public GTextBox()
		{
		}

		private	bool	_ed = false;
 public bool EditStarted
		{
			get { return this._ed; }
			set { this._ed = value; }
		}

		protected override bool ProcessKeyMessage(ref Message m)
		{
			switch((System.Windows.Forms.Keys)(int)m.WParam) 
			{
				case System.Windows.Forms.Keys.Tab:
					return true;
				case System.Windows.Forms.Keys.PageUp:
				case System.Windows.Forms.Keys.PageDown:
				case System.Windows.Forms.Keys.End:
				case System.Windows.Forms.Keys.Home:
				case System.Windows.Forms.Keys.Left:
				case System.Windows.Forms.Keys.Up:
				case System.Windows.Forms.Keys.Right:
				case System.Windows.Forms.Keys.Down:
					// Returning false skips the base step, so neither the parent's key preview nor
					// this box's key events see these keys while editing; otherwise they go
					// through the base.
					if(this.EditStarted)
						return false;
					break;
			}

			return base.ProcessKeyMessage(ref m);
		}
	}
}
