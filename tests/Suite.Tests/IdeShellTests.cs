/*
 * Tests the IDE main window running in the test process. Each test builds an IdeHost, which
 * prepares the data files, shows the window and pumps messages, then disposes it at the end of the
 * using block. Menu paths drive the window the way a user would. Shown walks the controls of the
 * main form and of its owned forms, so docked and floating windows both count. The logger test
 * points the current directory at a temp directory and restores it in finally.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using calrero;
using WeifenLuo.WinFormsUI;
using Xunit;

public class IdeShellTests
{
	[Fact]
	public void MainWindowStartsWithMenuStatusBarProjectListAndOutputAndOpensEachWindow()
	{
		using(IdeHost ide = new IdeHost())
		{
			Fregat f = ide.Main;
			Assert.Equal(new[] { "Файл", "Правка", "Вид", "Проект", "ПЛК", "Сервис" }, Texts(f.Menu));
			Assert.True(f.GetSBar().Panels.Count >= 2);
			Assert.Same(f.dockPanel, f.outputwin.DockPanel);
			Assert.True(f.outputwin.Visible);
			Assert.False(ide.MenuItem("Файл,Сохранить").Enabled);
			Assert.True(Telsadex.dFunctions.Tables["Functions"].Rows.Count > 0);
			Assert.True(f.dHardware.Tables["Modules"].Rows.Count > 0);

			foreach(string item in new[] { "Вид,Свойства", "Вид,Список проектов", "ПЛК,Монитор", "ПЛК,Соединения", "ПЛК,Каталог аппаратуры" })
				ide.Menu(item);
			foreach(DockContent c in new DockContent[] { f.settings, f.projectlist, f.hmonitor, f.connman, f.hwconfig })
			{
				Assert.Same(f.dockPanel, c.DockPanel);
				Assert.NotNull(c.Parent);
			}
			ide.Menu("ПЛК,Сетевой обмен PROFIBUS");
			ide.Menu("ПЛК,Редактор данных");
			Assert.Contains(typeof(Netman), Shown(f));
			Assert.Contains(typeof(HexEditor), Shown(f));
		}
	}

	[Fact]
	public void DoubleClickOnTheProjectListsEmptyRowAsksForAProjectFile()
	{
		using(IdeHost ide = new IdeHost())
		{
			DataGrid g = ide.Main.projectlist.dataGrid1;
			Assert.Equal(0, ((DataView)g.DataSource).Count);
			System.Drawing.Rectangle c = g.GetCellBounds(0, 0);				// the new row at the bottom
			// OnDoubleClick gets no coordinates in EventArgs.Empty, so the real cursor is placed
			// at the cell's centre first.
			Cursor.Position = g.PointToScreen(new System.Drawing.Point(c.X + 5, c.Y + c.Height / 2));
			// Assert.Single with a predicate passes only if exactly one answered message starts
			// with the given text.
			Assert.Single(Answers.To(() => TrayHost.Call(g, "OnDoubleClick", EventArgs.Empty)), s => s.StartsWith("не закрыто"));
			Assert.Null(ide.Main.project);
		}
	}

	[Fact]
	public void SymbolTypeListOpensFromItsButtonOnTheRowTheArrowKeyMovedTo()
	{
		using(IdeHost ide = new IdeHost())
		{
			ide.Menu("Файл,Создать");
			ide.Menu("Вид,Таблица символов");
			SymbolTable st = ide.Main.project.symtable;
			st.CreateName("2000", "A", "1", "F");
			st.CreateName("2001", "B", "1", "F");
			TrayHost.Pump(200);
			DataGrid g = st.dataGrid1;
			DataGridColumnStyle type = g.TableStyles["SymbolTable"].GridColumnStyles["Type"];
			// Starts on row 0, column 3, so the Down key below should move the current row to 1.
			g.CurrentCell = new DataGridCell(0, 3);
			TrayHost.Call(g, "ProcessDialogKey", Keys.Down);
			Assert.Equal(1, g.CurrentRowIndex);
			TrayHost.Call(TrayHost.Field(type, "label"), "OnClick", EventArgs.Empty);	// the cell's drop-down button
			Assert.True(((ListBox)TrayHost.Field(type, "listBox")).Visible);
		}
	}

	[Fact]
	public void LoggerWritesEachLineWithItsSeverityAndExceptionAtOnce()
	{
		string dir = TrayHost.TempDir("log-");
		string cwd = Environment.CurrentDirectory;
		try
		{
			Environment.CurrentDirectory = dir;
			new Logger().Debug(new InvalidOperationException("нет связи"), "опрос ПЛК");
			// Searches subdirectories too and takes the first match, so the log file may sit
			// anywhere under dir.
			string log = Directory.GetFiles(dir, "*.log", SearchOption.AllDirectories)[0];
			// FileShare.ReadWrite lets the file be read even while another handle still has it
			// open for writing.
			using(StreamReader r = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			{
				string text = r.ReadToEnd();
				Assert.Contains(" DEBUG опрос ПЛК", text);
				Assert.Contains("InvalidOperationException: нет связи", text);
			}
		}
		finally
		{
			// The directory is restored before the delete, so the process no longer sits in the
			// directory being removed.
			Environment.CurrentDirectory = cwd;
			Directory.Delete(dir, true);
		}
	}

	static string[] Texts(Menu m)
	{
		string[] t = new string[m.MenuItems.Count];
		for(int i = 0; i < t.Length; i++)
			t[i] = m.MenuItems[i].Text;
		return t;
	}

	internal static System.Collections.Generic.List<System.Type> Shown(Form main)
	{
		System.Collections.Generic.List<System.Type> l = new System.Collections.Generic.List<System.Type>();
		Collect(main, l);
		// Only directly owned forms are searched; forms owned by those forms are not.
		foreach(Form o in main.OwnedForms)
			Collect(o, l);
		return l;
	}

	/// <summary>
	/// Collect recurses depth first, including inside DockContent controls, so a type appears once
	/// for each instance found.
	/// </summary>
	static void Collect(Control c, System.Collections.Generic.List<System.Type> l)
	{
		foreach(Control x in c.Controls)
		{
			if(x is DockContent)
				l.Add(x.GetType());
			Collect(x, l);
		}
	}
}
