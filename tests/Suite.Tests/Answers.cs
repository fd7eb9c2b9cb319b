using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// Answers the message boxes and file dialogs the program opens while it lives, in turn: a button ("OK", "Yes", "No",
/// "Cancel", in any case) for a message box, a path for a file dialog (typed as the file name, then Open or Save).
/// A box with no button next gets "OK"; a file dialog with no path next is cancelled. Seen collects the texts of both.
/// </summary>
public sealed class Answers : IDisposable
{
	static readonly string[] Buttons = { "OK", "Yes", "No", "Cancel" };
	readonly Queue<string> queue;
	readonly HashSet<Form> answered = new HashSet<Form>();
	readonly Timer timer = new Timer();
	public readonly List<string> Seen = new List<string>();

	public Answers(params string[] answers)
	{
		queue = new Queue<string>(answers);
		Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));	// Mono's file dialog opens there
		timer.Interval = 100;
		timer.Tick += Tick;
		timer.Start();
	}

	/// <summary>Runs the action under these answers, checks that each was given, and returns the texts seen.</summary>
	public static List<string> To(Action action, params string[] answers)
	{
		using(Answers a = new Answers(answers))
		{
			action();
			TrayHost.Pump(150);
			Assert.Empty(a.queue);
			return a.Seen;
		}
	}

	static bool IsButton(string answer)
	{
		return Array.Exists(Buttons, b => string.Equals(b, answer, StringComparison.OrdinalIgnoreCase));
	}

	void Tick(object sender, EventArgs e)
	{
		answered.RemoveWhere(f => !f.Visible);		// a file dialog's window is shown again by its next ShowDialog
		foreach(Form f in new List<Form>(TrayHost.OpenForms()))
		{
			if(!f.Visible || answered.Contains(f))
				continue;
			if(f.GetType().Name == "MessageBoxForm")
			{
				answered.Add(f);
				Seen.Add((string)TrayHost.Field(f, "msgbox_text"));
				string a = queue.Count > 0 && IsButton(queue.Peek()) ? queue.Dequeue() : "OK";
				f.DialogResult = (DialogResult)Enum.Parse(typeof(DialogResult), a, true);
				return;
			}
			Button open = TrayHost.ButtonOf(f, "Open") ?? TrayHost.ButtonOf(f, "Save");
			if(f.GetType().Name != "DialogForm" || open == null)
				continue;
			answered.Add(f);
			if(queue.Count == 0 || IsButton(queue.Peek()))
			{
				Seen.Add("не закрыто: " + f.Text);
				f.DialogResult = DialogResult.Cancel;
				return;
			}
			TrayHost.Find(f, c => c is ComboBox && ((ComboBox)c).DropDownStyle != ComboBoxStyle.DropDownList).Text = queue.Dequeue();
			f.BeginInvoke((MethodInvoker)open.PerformClick);	// outside Tick, so that a box the click opens is answered too
			return;
		}
	}

	public void Dispose()
	{
		timer.Stop();
		timer.Dispose();
	}
}
