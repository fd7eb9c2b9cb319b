using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using calrero;
using Xunit;

/// <summary>
/// The LAD editor's jobs as a user reaches them: a new project, a new LAD block from the Program
/// window's toolbar, then the editor's own toolbar, mouse and keys.
/// </summary>
public class LadEditorTests
{
	// toolbar indexes of the LAD editor (Editor adds 0 and 1, LadEditor the rest)
	const int NewCirc = 0, NO = 2, NC = 3, Coil = 4, Copy = 7, Paste = 8, Del = 9, Undo = 10, Symbols = 16, Snap = 17;

	[Fact]
	public void ContactsAndEachOutputElementFromTheToolbar()
	{
		using(Lad lad = new Lad())
		{
			lad.Series();
			Assert.StartsWith("%20", lad.Cell(0, 1));
			Assert.StartsWith("%21", lad.Cell(0, 3));
			Assert.StartsWith("%30", lad.Cell(0, 64));

			MenuItem[] output = lad.OutputMenu();
			Answers.To(() => output[1].PerformClick(), "OK");
			Assert.StartsWith("%31", lad.Cell(0, 64));
			Answers.To(() => output[2].PerformClick(), "OK");
			Assert.StartsWith("%32", lad.Cell(0, 64));

			// the function comes from FuncChoose, which lists dFunctions
			Answers.To(() => lad.Answer<FuncChoose>(f =>
			{
				ListView lv = (ListView)TrayHost.Field(f, "listView1");
				Assert.Equal(Telsadex.dFunctions.Tables["Functions"].Rows.Count, lv.Items.Count);
				foreach(ListViewItem it in lv.Items)
					it.Selected = (int)it.Tag == 56;
				TrayHost.ButtonOf(f, "Выбрать").PerformClick();
			}, () => output[3].PerformClick()), "OK");
			Assert.StartsWith("%33", lad.Cell(0, 64));
			Assert.Contains("N:56;", lad.Cell(0, 64));
		}
	}

	[Fact]
	public void ParallelBranchFromTheTriangleToTheCircleLeftNoRightNc()
	{
		using(Lad lad = new Lad())
		{
			lad.Series();
			// around the NO contact: left button gives a NO contact
			lad.Branch(0, 0, 2, MouseButtons.Left);
			Assert.StartsWith("%20", lad.Cell(1, 1));
			// around the NC contact: right button gives a NC contact
			lad.Branch(0, 2, 4, MouseButtons.Right);
			Assert.StartsWith("%21", lad.Cell(1, 3));
			Assert.StartsWith("%20", lad.Cell(0, 1));
			Assert.StartsWith("%21", lad.Cell(0, 3));
			Assert.StartsWith("%30", lad.Cell(0, 64));
		}
	}

	[Fact]
	public void ParallelBranchAcrossElevenContacts()
	{
		using(Lad lad = new Lad())
		{
			lad.LongSeries(11);
			lad.Branch(0, 0, 22, MouseButtons.Left);
			Assert.StartsWith("%20", lad.Cell(1, 1));
			Assert.StartsWith("%20", lad.Cell(0, 21));
		}
	}

	[Fact]
	public void ElementsAndCircuitsAreCutCopiedPastedDeletedAndUndone()
	{
		using(Lad lad = new Lad())
		{
			lad.Series();
			// element: copy the NO contact and paste it behind the NC one; a cell click ends a circuit's selection
			lad.ClickHeader(0);
			lad.ClickCell(0, 1, 0.5);
			lad.Press(Copy);
			lad.ClickCell(0, 4, 0.75);
			lad.Press(Paste);
			Assert.StartsWith("%20", lad.Cell(0, 5));

			// delete the NC contact, undo brings it back, and the editor goes on editing the restored table
			lad.ClickCell(0, 3, 0.5);
			lad.Press(Del);
			Assert.DoesNotContain(lad.Row(0).ItemArray, c => c.ToString().StartsWith("%21"));
			lad.Press(Undo);
			Assert.StartsWith("%21", lad.Cell(0, 3));
			lad.ClickCell(0, 3, 0.5);
			lad.Press(NO);
			Assert.StartsWith("%20", lad.Cell(0, 3));

			// circuit: a row-header click, copy and paste gives a second circuit like the first
			lad.ClickHeader(0);
			lad.Press(Copy);
			lad.ClickHeader(0);
			lad.Press(Paste);
			Assert.Equal(2, lad.Circuits());
			Assert.StartsWith("%30", lad.Cell(0, 64, 1));
			Assert.StartsWith("%20", lad.Cell(0, 5, 1));
			// new circuit after the current one, then delete it as a whole
			lad.ClickCell(0, 1, 0.5, 1);
			lad.Press(NewCirc);
			Assert.Equal(3, lad.Circuits());
			Assert.StartsWith("%05", lad.Cell(0, 64, 2));
			lad.ClickHeader(2);
			lad.Press(Del);
			Assert.Equal(2, lad.Circuits());
		}
	}

	[Fact]
	public void CircuitInsertedBeforeAnyCopyLeavesNothingToPaste()
	{
		using(Lad lad = new Lad())
		{
			lad.Press(NewCirc);
			lad.ClickCell(0, 1, 0.5);
			lad.Press(NewCirc);		// between circuits 0 and 1
			Assert.Equal(3, lad.Circuits());
			lad.ClickHeader(0);
			lad.Press(Paste);
			Assert.Equal(3, lad.Circuits());
		}
	}

	[Fact]
	public void NamesCountsParametersAndCommentsAreEditedInPlace()
	{
		using(Lad lad = new Lad(true))
		{
			DataTable messages = lad.Ide.Main.project.dProject.Tables["Messages"];
			messages.Rows.Add(MessageRow(messages, 4, "Норма"));
			messages.Rows.Add(MessageRow(messages, 5, "Авария"));
			lad.Ide.Main.project.prjprop.РежимКомментариевЦепей = "Полный";
			lad.Series();

			// new names become symbols, each at its own address
			lad.EditName(0, 1, "Пуск");
			lad.EditName(0, 3, "Стоп");
			lad.EditName(0, 64, "Мотор");
			Assert.Contains("C:Пуск;", lad.Cell(0, 1));
			SymbolTable st = lad.Ide.Main.project.symtable;
			int a = st.FindVariableAddressByName("Пуск"), b = st.FindVariableAddressByName("Стоп"), c = st.FindVariableAddressByName("Мотор");
			Assert.True(a >= 0 && b >= 0 && c >= 0);
			Assert.True(a != b && b != c && a != c);
			// =<octal> re-addresses the variable
			lad.EditName(0, 1, "=100");
			Assert.Equal(64, st.FindVariableAddressByName("Пуск"));
			Assert.Contains("C:Пуск;", lad.Cell(0, 1));

			// a timer's count
			Answers.To(() => lad.OutputMenu()[1].PerformClick(), "OK");
			lad.Edit(0, 64, "N", "25");
			Assert.Contains("N:25;", lad.Cell(0, 64));

			// the message list of a function parameter shows the Messages table's names
			Answers.To(() => lad.Answer<FuncChoose>(f =>
			{
				foreach(ListViewItem it in ((ListView)TrayHost.Field(f, "listView1")).Items)
					it.Selected = (int)it.Tag == 47;
				TrayHost.ButtonOf(f, "Выбрать").PerformClick();
			}, () => lad.OutputMenu()[3].PerformClick()), "OK");
			ListBox list = lad.OpenList(0, 64, "2");
			Assert.Equal("Авария", list.GetItemText(list.Items[1]));
			list.SelectedIndex = 1;
			lad.Key(Keys.Return);
			Assert.Contains("D:5;", lad.Cell(0, 64));

			// the circuit comment
			lad.ClickCell(-999, 0, 0.5);
			TextBox box = lad.Box();
			Assert.True(box.Visible);
			box.Text = "Пуск мотора";
			lad.Key(Keys.Return);
			Assert.Equal("Пуск мотора", lad.Cell(-999, 0));

			// only names of elements become symbols: not a count, a comment or a name left with Escape
			lad.Open(0, 3, "C");
			lad.Box().Text = "Лишнее";
			lad.Key(Keys.Escape);
			foreach(string junk in new[] { "25", "Пуск мотора", "Лишнее" })
				Assert.Null(StlIde.Symbol(lad.Ide, junk));
		}
	}

	[Fact]
	public void TooltipColumnWidthVisibleContactsJumpToCircuitAndSymbolPane()
	{
		using(Lad lad = new Lad())
		{
			lad.Series();
			lad.EditName(0, 1, "Пуск");
			lad.Press(NewCirc);
			lad.Press(NewCirc);

			lad.Ide.Main.project.prjprop.РежимКомментариев = "Полный";
			lad.Move(0, 1);
			string tip = ((ToolTip)TrayHost.Field(lad.Editor, "toolTip1")).GetToolTip(lad.Grid);
			Assert.Contains("Пуск", tip);
			Assert.Contains("Контакт", tip);

			// a column border dragged in the header; the width goes to the block's -1000 row
			Rectangle r = lad.Grid.GetCellBounds(0, 1);
			int y = r.Top - 5;
			lad.Mouse("OnMouseDown", MouseButtons.Left, r.Right - 1, y);
			lad.Mouse("OnMouseUp", MouseButtons.Left, r.Right + 30, y);
			Assert.Equal(r.Width + 30, int.Parse(lad.Cell(-1000, 1)));

			// the visible contacts combo
			ComboBox contacts = (ComboBox)TrayHost.Field(lad.Editor, "comboBox3");
			Assert.Equal(0, lad.Grid.TableStyles["Lad"].GridColumnStyles[15].Width);
			contacts.SelectedIndex = contacts.Items.IndexOf(10);
			TrayHost.Pump(200);
			Assert.True(lad.Grid.TableStyles["Lad"].GridColumnStyles[15].Width > 0);

			// jump to circuit 2 and back to 0
			ComboBox circuits = (ComboBox)TrayHost.Field(lad.Editor, "comboBox2");
			circuits.SelectedIndex = 3;
			TrayHost.Pump(200);
			Assert.Equal(lad.RowIndex(0, 2), lad.Grid.CurrentCell.RowNumber);
			circuits.SelectedIndex = 1;
			TrayHost.Pump(200);
			Assert.Equal(lad.RowIndex(0, 0), lad.Grid.CurrentCell.RowNumber);

			// the in-editor symbol pane
			lad.Toggle(Symbols, true);
			DataGrid pane = (DataGrid)TrayHost.Field(lad.Editor, "dataGrid2");
			Assert.True(pane.Visible);
			Assert.Equal("SymbolTable", ((DataView)pane.DataSource).Table.TableName);
			lad.Toggle(Symbols, false);
			Assert.False(pane.Visible);
		}
	}

	[Fact]
	public void AutoWidthShowsTheClickedCircuitUpToItsLastContact()
	{
		using(Lad lad = new Lad())
		{
			lad.Ide.Main.project.prjprop.АвтоподстройкаШирины = "Да";
			Lad.Call(lad.Editor, "OnEnter", EventArgs.Empty);
			ComboBox contacts = (ComboBox)TrayHost.Field(lad.Editor, "comboBox3");
			lad.Series();
			for(int col = 4; col <= 8; col += 2)
			{
				lad.ClickCell(0, col, 0.75);
				lad.Press(NO);
			}
			lad.Press(NewCirc);
			// the width follows the circuit clicked: five contacts in circuit 0, none in circuit 1
			lad.ClickCell(0, 1, 0.5);
			Assert.Equal(5, contacts.SelectedIndex);
			lad.ClickCell(0, 1, 0.5, 1);
			Assert.Equal(1, contacts.SelectedIndex);
			// a contact in the last contact column: all columns the combo offers
			DataRow r = lad.Row(0, 1);
			r["i61"] = lad.Cell(0, 1);
			lad.ClickCell(0, 1, 0.5, 1);
			Assert.Equal(contacts.Items.Count - 1, contacts.SelectedIndex);
		}
	}

	[Fact]
	public void FunctionWithTwoOutputsDrawsTheSecondBelowTheFirst()
	{
		using(Lad lad = new Lad())
		{
			DataTable fn = Telsadex.dFunctions.Tables["Functions"];
			DataRow f = fn.NewRow();
			f["Fn"] = 99;
			f["Name"] = "ДВА";
			f["Outparams0"] = "DM";
			f["Outparams1"] = "RM";
			fn.Rows.Add(f);
			try
			{
				using(Bitmap b = new Bitmap(400, 300))
				using(Graphics g = Graphics.FromImage(b))
				{
					g.Clear(Color.White);
					Rectangle r = new Rectangle(100, 100, 188, 96);
					LadBase.Draw(g, lad.Grid.Font, Brushes.White, Brushes.Black, 3, "%33 C:Ф;N:99;D:Один;R:Два;", r.X, r.Y, r.Width, r.Height, "W", 0);
					// the second output's value stands in its own place on the right, not at the picture's corner
					Assert.Equal(0, Lad.Dark(b.Clone(new Rectangle(0, 0, 100, 100), b.PixelFormat)));
					Assert.True(Lad.Dark(b.Clone(LadBase.parrect(r, "4", 33), b.PixelFormat)) > 10);
				}
			}
			finally
			{
				fn.Rows.Remove(f);
			}
		}
	}

	[Fact]
	public void PrintedCircuitShowsEveryContactOfALongRung()
	{
		using(Lad lad = new Lad())
		{
			lad.LongSeries(12);
			ProjectExplorer p = lad.Ide.Main.project;
			using(LadEditor print = new LadEditor(p.program, p.dProject, "Lad", 0, "~", p, 10))	// as Program prints a block
			using(Bitmap b = new Bitmap(800, 400))
			using(Graphics g = Graphics.FromImage(b))
			{
				g.Clear(Color.White);
				print.PrintInit();
				print.PrintPage(g, new Rectangle(0, 0, 800, 380), 0, 0);
				// on a line with a rung, the line 5 pixels above crosses each NO contact's two bars
				Func<int, int, bool> dark = (x, y) => b.GetPixel(x, y).GetBrightness() < 0.3;
				int bars = 0;
				for(int y = 5; y < b.Height; y++)
				{
					int ink = 0, runs = 0;
					for(int x = 0; x < b.Width; x++)
						if(dark(x, y))
							ink++;
					for(int x = 1; x < b.Width && ink > 200; x++)
						if(dark(x, y - 5) && !dark(x - 1, y - 5))
							runs++;
					bars = Math.Max(bars, runs);
				}
				Assert.True(bars >= 2 * 12, bars + " bars");
			}
		}
	}

	[Fact]
	public void SymbolPaneOpenedWithNoSymbolsShowsAndEditsTheFirstWhetherShownOrHiddenWhenItCame()
	{
		foreach(bool shownFirst in new[] { true, false })
			using(Lad lad = new Lad())
			{
				DataGrid pane = (DataGrid)TrayHost.Field(lad.Editor, "dataGrid2");
				lad.Toggle(Symbols, shownFirst);
				lad.ClickCell(0, 1, 0.5);
				lad.Press(NO);
				lad.EditName(0, 1, "START");
				lad.Toggle(Symbols, true);
				StlIde.Rename(pane, 0, "START2");
				Assert.Contains("C:START2;", lad.Cell(0, 1));

				TrayHost.ToolButton(lad.Ide.Main.project.symtable, 0);
				AddSymbols add = StlIde.Open<AddSymbols>();
				Assert.Equal("Имя: STOP создано.", StlIde.Create(add, "0300", "STOP", "I"));
				add.Close();
				Assert.Equal(new[] { "START2", "STOP" }, TrayHost.Column((DataView)pane.DataSource, "Name"));
				StlIde.ClickName(pane, 1);
			}
	}

	[Fact]
	public void CircuitSnapshotIsSavedAsPng()
	{
		string png = Path.Combine(Path.GetTempPath(), "lad-snap-" + Guid.NewGuid().ToString("N") + ".png");
		try
		{
			using(Lad lad = new Lad())
			{
				lad.Series();
				Answers.To(() => lad.Press(Snap), png);
			}
			using(Bitmap b = new Bitmap(png))
			{
				// a NO, a NC and a coil: the picture holds the whole circuit and some black lines
				Assert.True(b.Width > 48 * 3 && b.Height >= 48);
				Assert.Equal(Color.FromArgb(255, 255, 255, 255), b.GetPixel(b.Width / 2, 3));
				Assert.True(Lad.Dark(b) > 50);
			}
		}
		finally
		{
			File.Delete(png);
		}
	}

	[Fact]
	public void LadWithSeriesAndParallelContactsConvertsToStlAndBack()
	{
		using(Lad lad = new Lad())
		{
			lad.Series();
			lad.Branch(0, 0, 2, MouseButtons.Left);
			lad.SetName(0, 1, "A");
			lad.SetName(1, 1, "B");
			lad.SetName(0, 3, "C");
			lad.SetName(0, 64, "Y");

			// the new block is a row of the Program window, where "Открыть как" works on it
			Program program = lad.Ide.Main.project.program;
			Rectangle row = program.dataGrid1.GetCellBounds(0, 2);
			Assert.Equal(DataGrid.HitTestType.Cell, program.dataGrid1.HitTest(row.X + 2, row.Y + 2).Type);
			MenuItem[] openAs = lad.OpenAsMenu();
			openAs[0].PerformClick();		// STL
			TrayHost.Pump(300);
			DataView stl = new DataView(lad.Ide.Main.project.dProject.Tables["Stl"], "Block=0 AND Number>=0", "Circuit,Number", DataViewRowState.CurrentRows);
			string code = "";
			foreach(DataRowView r in stl)
				code += r["Mnemonic"] + " " + r["Contact"] + "\n";
			Assert.Equal("TNO C:A;\nTNE C:B;\nTFA C:C;\nYON C:Y;\n", code);
			Assert.Equal("Stl", lad.Ide.Main.project.dProject.Tables["Program"].Rows[0]["Type"]);

			openAs[1].PerformClick();		// LAD
			TrayHost.Pump(300);
			Assert.Equal("Lad", lad.Ide.Main.project.dProject.Tables["Program"].Rows[0]["Type"]);
			Assert.StartsWith("%20", lad.Cell(0, 1));
			Assert.Contains("C:A;", lad.Cell(0, 1));
			Assert.StartsWith("%20", lad.Cell(1, 1));
			Assert.Contains("C:B;", lad.Cell(1, 1));
			Assert.StartsWith("%21", lad.Cell(0, 3));
			Assert.Contains("C:C;", lad.Cell(0, 3));
			Assert.StartsWith("%30", lad.Cell(0, 64));
			Assert.Contains("C:Y;", lad.Cell(0, 64));
			// the branch: down from the left rail to B and up again behind it
			Assert.Equal(8, Wire(lad.Cell(0, 0)) & 8);
			Assert.Equal(8, Wire(lad.Cell(0, 2)) & 8);
			Assert.Equal(2, Wire(lad.Cell(1, 2)) & 2);
		}
	}

	[Fact]
	public void StlBlockWithNoRowsConvertsToAnEmptyLadder()
	{
		using(Lad lad = new Lad())
		{
			MenuItem[] openAs = lad.OpenAsMenu();
			openAs[0].PerformClick();		// STL
			TrayHost.Pump(300);
			DataSet ds = lad.Ide.Main.project.dProject;
			foreach(DataRow r in ds.Tables["Stl"].Select("Block = 0"))
				r.Delete();
			openAs[1].PerformClick();		// LAD
			TrayHost.Pump(300);
			Assert.Equal("Lad", ds.Tables["Program"].Rows[0]["Type"]);
			Assert.Empty(ds.Tables["Lad"].Select("Block = 0 AND Number > -1000"));
		}
	}

	[Fact]
	public void NestedBranchesConvertToStlWithEachLabelOnce()
	{
		using(Lad lad = new Lad())
		{
			// (A1 A2 || W) X (B1 B2 || Q) in series, all of it parallel to one contact: X is a jump's target,
			// and the jump over the second group follows it
			lad.LongSeries(5);
			lad.Branch(0, 0, 4, MouseButtons.Left);
			lad.Branch(0, 6, 10, MouseButtons.Left);
			lad.Branch(0, 0, 10, MouseButtons.Left);
			lad.OpenAsMenu()[0].PerformClick();		// STL
			TrayHost.Pump(300);
			string[] labels = TrayHost.Column(new DataView(lad.Ide.Main.project.dProject.Tables["Stl"], "Block=0 AND Circuit=0 AND Number>=0 AND Label<>''", "Number", DataViewRowState.CurrentRows), "Label");
			Assert.Equal(new[] { "lab0202", "lab0102", "lab0002" }, labels);
		}
	}

	[Fact]
	public void UnnamedContactConvertsToStlAndBackToLadInTheEditorLeftOpen()
	{
		using(Lad lad = new Lad())
		{
			lad.ClickCell(0, 1, 0.5);
			lad.Press(NO);
			string contact = lad.Cell(0, 1);
			MenuItem[] openAs = lad.OpenAsMenu();
			openAs[0].PerformClick();		// STL
			TrayHost.Pump(300);
			openAs[1].PerformClick();		// LAD
			TrayHost.Pump(300);
			Assert.Equal("Lad", lad.Ide.Main.project.dProject.Tables["Program"].Rows[0]["Type"]);
			Assert.Equal(contact, lad.Cell(0, 1));

			// the editor left open takes clicks and a new element in a new circuit
			lad.ClickCell(0, 1, 0.5);
			lad.Press(NewCirc);
			lad.ClickCell(0, 1, 0.5, 1);
			Assert.Empty(Answers.To(() => lad.Press(NO)));
			Assert.StartsWith("%20", lad.Cell(0, 1, 1));
		}
	}

	static DataRow MessageRow(DataTable t, int id, string name)
	{
		DataRow r = t.NewRow();
		r["id"] = id;
		r["name"] = name;
		return r;
	}

	static int Wire(string cell)
	{
		return int.Parse(cell.Substring(1, 2));
	}

	/// <summary>A new project with one new LAD block open in its editor.</summary>
	sealed class Lad : IDisposable
	{
		public readonly IdeHost Ide;
		public readonly LadEditor Editor;
		public readonly DataGrid Grid;

		public Lad() : this(false)
		{
		}

		public Lad(bool messages)
		{
			Ide = new IdeHost();
			Ide.Menu("Файл,Создать");
			if(messages)
				Ide.Menu("Вид,Таблицы сообщений HMI");
			Program program = Ide.Main.project.program;
			TrayHost.ToolButton(program, 0);
			Editor = (LadEditor)((ArrayList)TrayHost.Field(program, "editors"))[0];
			Grid = Editor.dataGrid1;
			TrayHost.Pump(200);
		}

		public void Dispose()
		{
			Ide.Main.project.IsModified = false;
			Ide.Dispose();
		}

		/// <summary>NO contact, NC contact and a coil in circuit 0, put in as a user does.</summary>
		public void Series()
		{
			ClickCell(0, 1, 0.5);
			Press(NO);
			ClickCell(0, 2, 0.75);
			Press(NC);
			Press(Coil);
		}

		/// <summary>n NO contacts in series and a coil in circuit 0, the long rung of a loaded project, with room for it on the screen.</summary>
		public void LongSeries(int n)
		{
			Ide.Main.Width = 1280;
			ComboBox contacts = (ComboBox)TrayHost.Field(Editor, "comboBox3");
			contacts.SelectedIndex = contacts.Items.IndexOf(n + 1);
			ClickCell(0, 1, 0.5);
			Press(NO);
			Press(Coil);
			for(int k = 1; k < n; k++)
				Row(0)["i" + (2 * k + 1)] = Cell(0, 1);
			Press(NewCirc);		// the editor reads circuit 0 anew when it comes back to it
			ClickCell(0, 1, 0.5);
			TrayHost.Pump(200);
		}

		/// <summary>Click on the triangle at the right side of a wire cell, move to another wire cell, click the circle.</summary>
		public void Branch(int number, int from, int to, MouseButtons button)
		{
			ClickCell(number, from, 0.75);
			Label ldraw = (Label)TrayHost.Field(Editor, "ldraw");
			Label lconn = (Label)TrayHost.Field(Editor, "lconn");
			Assert.True(ldraw.Visible);
			Call(ldraw, "OnMouseDown", new MouseEventArgs(button, 1, ldraw.Width - 6, ldraw.Height / 2, 0));
			Rectangle r = Grid.GetCellBounds(RowIndex(number), to);
			Mouse("OnMouseMove", MouseButtons.None, r.Left + r.Width / 2, r.Top + 40);
			Assert.True(lconn.Visible);
			Call(lconn, "OnMouseDown", new MouseEventArgs(button, 1, 10, 10, 0));
			TrayHost.Pump(200);
		}

		public void Press(int button)
		{
			TrayHost.ToolButton(Editor, button);
		}

		public void Toggle(int button, bool pushed)
		{
			((ToolBar)TrayHost.Field(Editor, "toolBar1")).Buttons[button].Pushed = pushed;
			TrayHost.ToolButton(Editor, button);
		}

		public MenuItem[] OutputMenu()
		{
			return ((ToolBar)TrayHost.Field(Editor, "toolBar1")).Buttons[Coil].DropDownMenu.MenuItems.Cast();
		}

		public MenuItem[] OpenAsMenu()
		{
			return ((ToolBar)TrayHost.Field(Ide.Main.project.program, "toolBar1")).Buttons[2].DropDownMenu.MenuItems.Cast();
		}

		public DataRow Row(int number, int circuit = 0)
		{
			return Ide.Main.project.dProject.Tables["Lad"].Rows.Find(new object[] { 0, circuit, number });
		}

		public string Cell(int number, int col, int circuit = 0)
		{
			return (string)Row(number, circuit)["i" + col];
		}

		public void SetName(int number, int col, string name)
		{
			string c = Cell(number, col);
			Row(number)["i" + col] = c.Substring(0, 4) + "C:" + name + ";";
		}

		public int Circuits()
		{
			return new DataView(Ide.Main.project.dProject.Tables["Lad"], "Block=0 AND Number=0", "", DataViewRowState.CurrentRows).Count;
		}

		public int RowIndex(int number, int circuit = 0)
		{
			DataView dv = (DataView)Grid.DataSource;
			for(int i = 0; i < dv.Count; i++)
				if((int)dv[i]["Circuit"] == circuit && (int)dv[i]["Number"] == number)
					return i;
			throw new ArgumentException("no row " + number);
		}

		public void Mouse(string what, MouseButtons b, int x, int y)
		{
			Call(Grid, what, new MouseEventArgs(b, b == MouseButtons.None ? 0 : 1, x, y, 0));
		}

		public void ClickAt(int x, int y, MouseButtons b = MouseButtons.Left)
		{
			Mouse("OnMouseDown", b, x, y);
			Mouse("OnMouseUp", b, x, y);
			TrayHost.Pump(150);
		}

		/// <summary>A click inside a cell, at a fraction of its width, half way down its ladder line.</summary>
		public void ClickCell(int number, int col, double at, int circuit = 0)
		{
			Rectangle r = Grid.GetCellBounds(RowIndex(number, circuit), col);
			ClickAt(r.Left + (int)(r.Width * at), r.Top + Math.Min(24, r.Height / 2));
		}

		public void ClickHeader(int circuit)
		{
			Rectangle r = Grid.GetCellBounds(RowIndex(0, circuit), 0);
			ClickAt(r.Left - 10, r.Top + 10);
		}

		public void Move(int number, int col)
		{
			Rectangle r = Grid.GetCellBounds(RowIndex(number), col);
			Mouse("OnMouseMove", MouseButtons.None, r.Left + r.Width / 2, r.Top + 24);
		}

		/// <summary>A click on a parameter of an element (C name, N count, 1..4 function slots) opens the box.</summary>
		public void Open(int number, int col, string param)
		{
			Rectangle r = Grid.GetCellBounds(RowIndex(number), col);
			int id = int.Parse(Cell(number, col).Substring(1, 2));
			Rectangle p = LadBase.parrect(r, param, id);
			ClickAt(p.Left + p.Width / 2, p.Top + p.Height / 2);
		}

		public void Edit(int number, int col, string param, string text)
		{
			Open(number, col, param);
			TextBox box = Box();
			Assert.True(box.Visible);
			box.Text = text;
			Key(Keys.Return);
		}

		public void EditName(int number, int col, string text)
		{
			Edit(number, col, "C", text);
		}

		public ListBox OpenList(int number, int col, string param)
		{
			Open(number, col, param);
			Call(Box(), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
			return (ListBox)TrayHost.Field(TrayHost.Field(Editor, "parameters"), "listBoxC");
		}

		public TextBox Box()
		{
			return (TextBox)TrayHost.Field(TrayHost.Field(Editor, "parameters"), "textBoxC");
		}

		/// <summary>A key pressed in the in-place box, through the message loop's own steps.</summary>
		public void Key(Keys key)
		{
			TextBox box = Box();
			Message m = Message.Create(box.Handle, 0x100, (IntPtr)(int)key, IntPtr.Zero);
			if(!box.PreProcessMessage(ref m))
				Call(box, "WndProc", m);
			TrayHost.Pump(150);
		}

		/// <summary>Runs the action; the modal window it opens (matched by the test) is handed to onDialog.</summary>
		public void Answer<T>(Action<T> onDialog, Action action, Func<T, bool> match = null) where T : Form
		{
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate
			{
				foreach(Form f in Application.OpenForms)
					if(f is T && f.Visible && f != Ide.Main && f.Modal && (match == null || match((T)f)))
					{
						timer.Stop();
						onDialog((T)f);
						return;
					}
			};
			timer.Start();
			action();
			timer.Dispose();
			TrayHost.Pump(150);
		}

		public static int Dark(Bitmap b)
		{
			int n = 0;
			for(int x = 0; x < b.Width; x++)
				for(int y = 0; y < b.Height; y++)
					if(b.GetPixel(x, y).GetBrightness() < 0.3)
						n++;
			return n;
		}

		public static void Call(object o, string name, object arg)
		{
			for(Type t = o.GetType(); t != null; t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, new[] { arg.GetType() }, null);
				if(m == null && arg is Message)
					m = t.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, new[] { typeof(Message).MakeByRefType() }, null);
				if(m != null)
				{
					m.Invoke(o, new[] { arg });
					return;
				}
			}
			throw new ArgumentException("no method " + name);
		}
	}
}

static class LadMenuItems
{
	public static MenuItem[] Cast(this Menu.MenuItemCollection items)
	{
		MenuItem[] a = new MenuItem[items.Count];
		items.CopyTo(a, 0);
		return a;
	}
}
