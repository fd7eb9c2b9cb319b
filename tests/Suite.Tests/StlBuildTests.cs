/*
 * Drives the IDE's main window in-process, step by step as a user would, to test the STL editor,
 * the symbol table and the build that writes PROGRAM.BIN and DATA.BIN. StlIde wraps those steps.
 * They either reach private handlers and fields through TrayHost reflection or write rows straight
 * into the project's Stl table. Answers is handed the replies for the prompts a step raises, and
 * the asserts read the texts it saw. Results are checked in the project's tables, in the files
 * written to the test's folder and, for loads, in the program memory read back from the connected
 * simulator.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using calrero;
using Xunit;

/// <summary>STL editor, symbol table and the build of PROGRAM.BIN/DATA.BIN, driven from the IDE's main window.</summary>
public class StlBuildTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test, so every test gets its own project folder, and
	/// Dispose removes it.
	/// </summary>
	readonly string dir = Path.Combine(Path.GetTempPath(), "stlbuild-" + Guid.NewGuid().ToString("N"));

	public StlBuildTests()
	{
		Directory.CreateDirectory(dir);
	}

	public void Dispose()
	{
		Directory.Delete(dir, true);
	}

	[Fact]
	public void StlLinesTypedInPlaceAreStoredAsTheCompilerReadsThemAndCreateSymbols()
	{
		using(IdeHost ide = new IdeHost())
		{
			ide.Menu("Файл,Создать");
			Program prog = ide.Main.project.program;
			// Adds a new STL block. As the project's first block it opens as Stl:Block0.
			TrayHost.Call(prog, "menuItem3_Click", null, EventArgs.Empty);
			TrayHost.Pump(200);
			StlEditor ed = (StlEditor)prog.FindDocument("Stl:Block0");

			StlIde.TypeInCell(ed, 1, 3, "TNO");
			StlIde.TypeInCell(ed, 1, 4, "+1X1");		// !X1
			StlIde.ClickBelowLastRow(ed);
			StlIde.TypeInCell(ed, 2, 3, "YON");
			StlIde.TypeInCell(ed, 2, 4, "+/Y1");		// ?Y1
			// Row 0 is the circuit's header row, so the label goes into its column 2.
			StlIde.TypeInCell(ed, 0, 2, "Pump");
			StlIde.ClickBelowLastRow(ed);
			StlIde.TypeInCell(ed, 3, 3, "JMP");
			StlIde.TypeInCell(ed, 3, 4, "Pump");		// a label
			StlIde.ClickBelowLastRow(ed);
			StlIde.TypeInCell(ed, 4, 3, "FON");
			// The click lands 64 pixels further into the cell. The row 4 assert shows the text
			// then goes into the N: part of the operand (C:;N:x0;).
			StlIde.TypeInCell(ed, 4, 4, "x", 64);		// N: no number
			((StlParameters)TrayHost.Field(ed, "parameters")).SetSelData(4, 4);		// the row clicked again
			// Clicking the header area just below row 4 ends the edit of that row before the table
			// is read.
			Rectangle last = ed.dataGrid1.GetCellBounds(4, 2);
			TrayHost.Call(ed.dataGrid1, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, last.Bottom + 3, 0));	// the new row's header

			// Sorted by Number, the header row with its negative number comes first. So stl[0]
			// carries the label and stl[1] to stl[4] hold the four lines.
			DataView stl = new DataView(ide.Main.project.dProject.Tables["Stl"], "Block = 0", "Number", DataViewRowState.CurrentRows);
			Assert.Equal("Pump", stl[0]["Label"]);
			Assert.Equal(new[] { "TNO", "C:X1;" }, new[] { stl[1]["Mnemonic"], stl[1]["Contact"] });
			Assert.Equal(new[] { "YON", "C:Y1;" }, new[] { stl[2]["Mnemonic"], stl[2]["Contact"] });
			Assert.Equal(new[] { "JMP", "C:Pump;" }, new[] { stl[3]["Mnemonic"], stl[3]["Contact"] });
			// A JMP target is taken as a label and creates no symbol.
			Assert.Null(StlIde.Symbol(ide, "Pump"));
			Assert.Equal(new[] { "FON", "C:;N:x0;" }, new[] { stl[4]["Mnemonic"], stl[4]["Contact"] });
			Assert.Equal("I", StlIde.Symbol(ide, "X1")["Type"]);
			Assert.Equal("F", StlIde.Symbol(ide, "Y1")["Type"]);
		}
	}

	[Fact]
	public void SymbolTableAddsValidatesJumpsFromAReferenceDeletesExportsAndImports()
	{
		using(IdeHost ide = new IdeHost())
		{
			SymbolTable st = StlIde.NewProject(ide, dir);

			// Toolbar button 0 opens the AddSymbols dialog, which then stays open for the
			// following Create calls.
			TrayHost.ToolButton(st, 0);
			AddSymbols add = StlIde.Open<AddSymbols>();
			// With no address typed, the dialog's line shows just the name. With an address it
			// shows a creation message.
			Assert.Equal("X1", StlIde.Create(add, "", "X1", "I"));
			Assert.Equal("Y1", StlIde.Create(add, "", "Y1", "F"));
			// The address is octal: 4000 octal is 4 × 512 = 2048, the value asserted below.
			Assert.Equal("Имя: Level создано.", StlIde.Create(add, "4000", "Level", "M"));
			Assert.Equal("Имя Level уже существует!!!", StlIde.Create(add, "", "Level", "M"));
			// 9 is not an octal digit, so 99 is refused.
			Assert.Equal("Недопустимые символы в адресе 99 ", StlIde.Create(add, "99", "Pump", "I"));
			((TextBox)TrayHost.Field(add, "textBox3")).Text = "4";
			// textBox3, set to 4 just before, gives Arr a DataSize of 4, which is checked after
			// the dialog closes.
			Assert.Equal("Arr", StlIde.Create(add, "", "Arr", "M"));
			add.Close();
			Assert.Equal(4, StlIde.Symbol(ide, "Arr")["DataSize"]);
			Assert.Equal(new object[] { "M", "M", 2048 }, new[] { StlIde.Symbol(ide, "Level")["Type"], StlIde.Symbol(ide, "Level")["Def"], StlIde.Symbol(ide, "Level")["Address"] });
			Assert.False(st.ValidateName("Level", "X1"));
			Assert.False(st.ValidateName("A:B", "X1"));
			Assert.False(st.ValidateName("Y1", "X1"));		// a name without an address
			Assert.True(st.ValidateName("Start", "X1"));

			// A build is needed so that the symbol's references exist. The editor is then closed
			// so that a click on a reference must open it again.
			StlIde.StlBlock(ide, new[] { "TNA", "C:X1;" }, new[] { "YON", "C:Y1;" });
			StlIde.Build(ide, false);
			((StlEditor)ide.Main.project.program.FindDocument("Stl:Block0")).Close();
			StlIde.SelectSymbol(st, "X1");
			// The click on the symbol row fills xview with X1's references. There is one, in block
			// 0, circuit 0.
			st.dataGrid1_Click(null, EventArgs.Empty);
			DataView refs = (DataView)TrayHost.Field(st, "xview");
			Assert.Equal(1, refs.Count);
			Assert.Equal(new object[] { "R", "0", "0" }, new[] { refs[0]["Type"], refs[0]["Block"], refs[0]["Circuit"] });
			// The click on the reference opens the STL editor of that block again.
			TrayHost.Call(st, "dataGrid2_Click", null, EventArgs.Empty);
			Assert.NotNull(ide.Main.project.program.FindDocument("Stl:Block0"));

			StlIde.SelectSymbol(st, "Level");
			// Toolbar button 2 deletes the selected symbol once the prompt is answered.
			using(Answers a = new Answers("ok"))
				TrayHost.ToolButton(st, 2);
			Assert.Null(StlIde.Symbol(ide, "Level"));
			StlIde.SelectSymbol(st, "Y1");
			using(Answers a = new Answers("ok"))
				TrayHost.ToolButton(st, 2);
			ide.Main.project.program.dataGrid1.CurrentRowIndex = 0;
			Answers.To(delegate { TrayHost.ToolButton(ide.Main.project.program, 13); }, "Yes");		// the block exported, its Y1 deleted
			Assert.True(File.Exists(Path.Combine(dir, "Stl.0.dataset")));

			// Only X1 is selected, so only X1 goes into names.dataset through button 6.
			string names = Path.Combine(dir, "names.dataset");
			StlIde.SelectSymbol(st, "X1");
			using(Answers a = new Answers(names, "ok"))
				TrayHost.ToolButton(st, 6);
			// The prompt raised by File, New is answered no, and the new project no longer holds
			// X1.
			using(Answers a = new Answers("no"))
				ide.Menu("Файл,Создать");
			Assert.Null(StlIde.Symbol(ide, "X1"));
			// Button 5 imports the file. X1 comes back, while Y1, deleted earlier and never
			// exported, stays absent.
			using(Answers a = new Answers(names))
				TrayHost.ToolButton(ide.Main.project.symtable, 5);
			Assert.Equal("I", StlIde.Symbol(ide, "X1")["Type"]);
			Assert.Null(StlIde.Symbol(ide, "Y1"));
		}
	}

	[Fact]
	public void SymbolRenamedInTheGridAndLeftByAnotherRowsHeaderBuilds()
	{
		using(IdeHost ide = new IdeHost())
		{
			ide.Menu("Файл,Создать");
			ide.Main.project.prjprop.ProjectPath = dir;
			SymbolTable st = ide.Main.project.symtable;
			// Addresses are octal: 0 and 2000 (1024). The grid sorts by address, so MOTOR lands in
			// row 1.
			st.CreateName("0", "X1", "авто", "I");
			st.CreateName("2000", "MOTOR", "авто", "F");
			TrayHost.ToolButton(ide.Main.project.program, 0);		// LAD
			DataRow lad = ide.Main.project.dProject.Tables["Lad"].Select("Block = 0 AND Number = 0")[0];
			// Ladder cells name their symbols as C:name;, which a rename must rewrite.
			lad["i1"] = "%20 C:X1;";
			lad["i64"] = "%30 C:MOTOR;";
			ide.Main.project.ShowSymbols();
			DataGrid g = st.dataGrid1;
			Rectangle name = g.GetCellBounds(1, 2);							// MOTOR, after X1 by address
			TrayHost.Call(g, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, name.X + 5, name.Y + 5, 0));
			// The name is typed without Enter. Only the later header click of another row must
			// commit it.
			StlIde.Keys(((DataGridTextBoxColumn)g.TableStyles["SymbolTable"].GridColumnStyles["Name"]).TextBox, "MOTOR2");
			Rectangle x1 = g.GetCellBounds(0, 0);
			// 10 pixels left of the first cell must fall on X1's row header, or the click below
			// would test something else.
			Assert.Equal(DataGrid.HitTestType.RowHeader, g.HitTest(x1.X - 10, x1.Y + 5).Type);
			TrayHost.Call(g, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x1.X - 10, x1.Y + 5, 0));
			Assert.Equal(new[] { "X1", "MOTOR2" }, TrayHost.Column((DataView)g.DataSource, "Name"));
			Assert.Equal("%30 C:MOTOR2;", lad["i64"]);
			// An empty list means the build raised no prompt at all.
			Assert.Empty(Answers.To(() => StlIde.Build(ide, false)));
			Assert.True(File.Exists(Path.Combine(dir, "PROGRAM.BIN")));
		}
	}

	[Fact]
	public void SymbolsWithoutAnAddressRenamedInTheGridOrByReplaceTakeTheirLadderReferencesAndAnAddressTypedInIsLookedUp()
	{
		using(IdeHost ide = new IdeHost())
		{
			SymbolTable st = StlIde.NewProject(ide, dir);
			// An empty address leaves X1 and Y1 without one, and these are the rows whose renames
			// must still reach the ladder.
			st.CreateName("", "X1", "авто", "I");
			st.CreateName("", "Y1", "авто", "F");
			st.CreateName("4000", "Z", "авто", "M");
			TrayHost.ToolButton(ide.Main.project.program, 0);		// LAD
			DataRow lad = ide.Main.project.dProject.Tables["Lad"].Select("Block = 0 AND Number = 0")[0];
			lad["i1"] = "%20 C:X1;";
			lad["i64"] = "%30 C:Y1;";
			ide.Main.project.ShowSymbols();
			DataGrid g = st.dataGrid1;
			StlIde.Rename(g, 1, "Y2");
			Assert.Equal("%30 C:Y2;", lad["i64"]);

			// Scope is set to the symbol table with whole-word matching, so only the name X1 is
			// replaced by X2.
			ide.Menu("Правка,Заменить...");
			Form findrep = (Form)TrayHost.Field(ide.Main.project.program, "findrep");
			((ComboBox)TrayHost.Field(findrep, "comboBox1")).Text = "X1";
			((ComboBox)TrayHost.Field(findrep, "comboBox2")).Text = "X2";
			((ComboBox)TrayHost.Field(findrep, "comboBox3")).SelectedIndex = 3;		// таблица символов
			((CheckBox)TrayHost.Field(findrep, "checkBox2")).Checked = true;			// слово целиком
			TrayHost.ButtonOf(findrep, "Найти").PerformClick();
			Answers.To(TrayHost.ButtonOf(findrep, "Заменить").PerformClick, "OK");		// "Поиск завершен"

			// the address typed into X2's Адрес cell (Mono's grid keeps the keys from its box), then the next name clicked
			Rectangle addr = g.GetCellBounds(0, 0);
			TrayHost.Call(g, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, addr.X + 5, addr.Y + 5, 0));
			Assert.Equal(new[] { "X2", "Y2", "Z" }, TrayHost.Column((DataView)g.DataSource, "Name"));
			Assert.Equal("%20 C:X2;", lad["i1"]);
			// The Address column is an OctalNumBox. 100 octal is 64, which
			// FindVariableAddressByName confirms below.
			OctalNumBox address = (OctalNumBox)g.TableStyles["SymbolTable"].GridColumnStyles["Address"];
			((TextBox)TrayHost.Field(address, "textBox")).Text = "100";
			// DataIsChanged commits the typed text, and the click on another row re-sorts the
			// grid. X2 at 64 now follows Y2, which has no address, and precedes Z at 4000 octal
			// (2048).
			address.DataIsChanged();
			StlIde.ClickName(g, 1);
			Assert.Equal(new[] { "Y2", "X2", "Z" }, TrayHost.Column((DataView)g.DataSource, "Name"));
			Assert.Equal(64, st.FindVariableAddressByName("X2"));
			Assert.Equal("X2", st.FindVariableNameByAddress(64));

			StlIde.Symbol(ide, "Z")["Hvar"] = "M0_IN3";
			((ComboBox)TrayHost.Field(findrep, "comboBox1")).Text = "IN3";
			((ComboBox)TrayHost.Field(findrep, "comboBox4")).SelectedIndex = 2;		// имена, комментарии и связи
			((CheckBox)TrayHost.Field(findrep, "checkBox2")).Checked = false;
			// Whole-word matching is now off, so IN3 matches inside M0_IN3. The search stops on
			// Z's row 2 in column 8.
			TrayHost.ButtonOf(findrep, "Найти").PerformClick();
			Assert.Equal(new DataGridCell(2, 8), g.CurrentCell);
		}
	}

	[Fact]
	public void SymbolTableShownEmptyTakesAClickARenameAndASecondSymbolAfterItsFirst()
	{
		using(IdeHost ide = new IdeHost())
		{
			SymbolTable st = StlIde.NewProject(ide, dir);
			TrayHost.ToolButton(st, 0);
			AddSymbols add = StlIde.Open<AddSymbols>();
			// 0200 octal is 128. PUMP at 0100 octal (64) must later sort above the renamed VALVE2.
			Assert.Equal("Имя: VALVE создано.", StlIde.Create(add, "0200", "VALVE", "I"));
			DataGrid g = st.dataGrid1;
			// The rename happens while the dialog is still open. The next Create must still work
			// after it.
			StlIde.Rename(g, 0, "VALVE2");
			Assert.Equal("Имя: PUMP создано.", StlIde.Create(add, "0100", "PUMP", "I"));
			add.Close();
			Assert.Equal(new[] { "PUMP", "VALVE2" }, TrayHost.Column((DataView)g.DataSource, "Name"));
		}
	}

	[Fact]
	public void BuildOfAnLadAndAnStlBlockWritesProgramDataAndTimersAndListsTheOutput()
	{
		using(IdeHost ide = new IdeHost())
		{
			SymbolTable st = StlIde.NewProject(ide, dir);
			foreach(string n in new[] { "X1", "X2" })
				st.CreateName("", n, "авто", "I");
			foreach(string n in new[] { "Y1", "Y2", "T1" })
				st.CreateName("", n, "авто", "F");
			st.CreateName("4000", "Level", "авто", "M");
			// 0x1234 must show up little-endian as 34 12 at the start of DATA.BIN.
			StlIde.Symbol(ide, "Level")["Value"] = 0x1234;

			StlIde.StlBlock(ide, new[] { "TNA", "C:X1;" }, new[] { "YON", "C:Y1;" });
			// Adds a second circuit to block 0 with the timer T1 and N:10. The Timers table is
			// checked after the build.
			StlIde.AddCircuit(ide, 0, 1, new[] { "TNA", "C:X2;" }, new[] { "TIM", "C:T1;N:10;" });
			// A second block, block 1, which is reopened below as LAD.
			StlIde.StlBlock(ide, new[] { "TNO", "C:X1;" }, new[] { "TNE", "C:X2;" }, new[] { "YON", "C:Y2;" });
			Program prog = ide.Main.project.program;
			prog.dataGrid1.CurrentRowIndex = 1;
			TrayHost.Call(prog, "menuItem16_Click", null, EventArgs.Empty);	// "Открыть как" LAD
			Assert.Equal("Lad", prog.dataview[1]["Type"]);
			TrayHost.Pump(200);

			LadEditor led = (LadEditor)prog.FindDocument("Lad:Block1");
			using(Answers a = new Answers())
			{
				// The build is started from the LAD editor's own toolbar, and no prompt may
				// appear.
				TrayHost.ToolButton(led, 12);		// "Сборка проекта" of the LAD editor
				Assert.Empty(a.Seen);
			}

			byte[] code = { 0x08, 0x00, 0x54, 0x00, 0x08, 0x01, 0x64, 0x02, 10, 0x00, 0x18, 0x00, 0x28, 0x01, 0x54, 0x01, 0x0F, 0xF8, 0x57, 0xF8, 0xC0, 0x00 };
			byte[] bin = File.ReadAllBytes(Path.Combine(dir, "PROGRAM.BIN"));
			// PROGRAM.BIN has a fixed size of 16384 bytes, whatever the code length.
			Assert.Equal(16384, bin.Length);
			Assert.Equal(code, TrayHost.Slice(bin, 0, code.Length));
			// The checksum is the plain sum of the code bytes, stored low byte first right after
			// the code.
			int crc = 0;
			foreach(byte b in code)
				crc += b;
			Assert.Equal(new[] { (byte)crc, (byte)(crc >> 8) }, TrayHost.Slice(bin, code.Length, 2));
			// The 384 bytes after the checksum are read as UTF-16 text starting with the project's
			// name.
			Assert.StartsWith("Новый проект", System.Text.Encoding.Unicode.GetString(bin, code.Length + 2, 384));

			byte[] data = File.ReadAllBytes(Path.Combine(dir, "DATA.BIN"));
			Assert.Equal(2050, data.Length);
			Assert.Equal(new byte[] { 0x34, 0x12 }, TrayHost.Slice(data, 0, 2));

			DataTable timers = ide.Main.project.dProject.Tables["Timers"];
			Assert.Equal(1, timers.Rows.Count);
			Assert.Equal(new object[] { "T1", 9 }, timers.Rows[0].ItemArray);
			// 0x18 is 24: the 22 code bytes plus the 2 checksum bytes.
			Assert.Contains(StlIde.Output(ide), r => (string)r["Text"] == "Длина программы: 0x18 байт.");
			// The build must not turn block 1 back into STL.
			Assert.Equal("Lad", prog.dataview[1]["Type"]);
		}
	}

	[Fact]
	public void BuildReportsAMissingOutputCoilAtTheEndOfALaterCircuitAndWritesNoProgram()
	{
		using(IdeHost ide = new IdeHost())
		{
			SymbolTable st = StlIde.NewProject(ide, dir);
			st.CreateName("", "X1", "авто", "I");
			st.CreateName("", "Y1", "авто", "F");
			// The empty middle line of circuit 0 comes before its YON and is not reported. Only
			// circuit 1, which ends on an empty line, lacks a coil.
			StlIde.StlBlock(ide, new[] { "TNA", "C:X1;" }, new[] { "", "" }, new[] { "YON", "C:Y1;" });
			StlIde.AddCircuit(ide, 0, 1, new[] { "TNA", "C:X1;" }, new[] { "", "" });

			using(Answers a = new Answers("ok"))
			{
				StlIde.Build(ide, false);
				Assert.Contains("Отсутствует выходная катушка", a.Seen[0]);
			}
			// The test treats output rows of Type 0 as the errors. There must be one, tied to
			// circuit 1.
			DataRow[] errors = StlIde.Output(ide).FindAll(r => (int)r["Type"] == 0).ToArray();
			Assert.Single(errors);
			Assert.Equal("Отсутствует выходная катушка", errors[0]["Text"]);
			Assert.Equal(1, errors[0]["Circuit"]);
			// A build with an error writes no PROGRAM.BIN at all.
			Assert.False(File.Exists(Path.Combine(dir, "PROGRAM.BIN")));
		}
	}

	[Fact]
	public void BuildAndLoadWithErrorsLeavesTheConnectedPlcAsItWas()
	{
		using(IdeHost ide = new IdeHost())
		{
			HardwareMonitor hm = ConnectedProjectWithOneCircuit(ide);
			// This first build has no load, so it leaves a PROGRAM.BIN the PLC never received. If
			// the failing build-and-load sent that file, the first 12 bytes read back would equal
			// it.
			Answers.To(() => StlIde.Build(ide, false));								// PROGRAM.BIN от прежней сборки
			StlIde.AddCircuit(ide, 0, 1, new[] { "TNA", "C:X1;" }, new[] { "", "" });

			List<string> boxes = Answers.To(() => StlIde.Build(ide, true), "ok");
			byte[] plc = new byte[16384];
			hm.remSim.PlcReadProgram(ref plc, 16384, 0);
			// The simulator is stopped only after its memory has been read.
			hm.remSim.Stop(false);
			Assert.Single(boxes);
			Assert.Contains("Отсутствует выходная катушка", boxes[0]);
			Assert.NotEqual(TrayHost.Slice(File.ReadAllBytes(Path.Combine(dir, "PROGRAM.BIN")), 0, 12), TrayHost.Slice(plc, 0, 12));
		}
	}

	[Fact]
	public void BuildOfAProjectWithAnEmptySymbolTableRunsToItsReport()
	{
		using(IdeHost ide = new IdeHost())
		{
			StlIde.NewProject(ide, dir);
			TrayHost.ToolButton(ide.Main.project.program, 0);		// пустой блок LAD
			// Even with an error and no symbols, the build must go on to the last output line
			// giving the program length.
			Assert.Contains("Отсутствует выходная катушка", Answers.To(() => ide.Menu("Проект,Сборка"), "ok")[0]);
			List<DataRow> output = StlIde.Output(ide);
			Assert.StartsWith("Длина программы", (string)output[output.Count - 1]["Text"]);
		}
	}

	[Fact]
	public void BuildAndLoadPutsProgramBinIntoTheConnectedPlc()
	{
		using(IdeHost ide = new IdeHost())
		{
			HardwareMonitor hm = ConnectedProjectWithOneCircuit(ide);
			List<string> boxes;
			using(Answers a = new Answers())
			{
				StlIde.Build(ide, true);
				boxes = a.Seen;
			}
			byte[] plc = new byte[16384];
			hm.remSim.PlcReadProgram(ref plc, 16384, 0);
			hm.remSim.Stop(false);
			Assert.Empty(boxes);
			byte[] bin = File.ReadAllBytes(Path.Combine(dir, "PROGRAM.BIN"));
			// The 12 bytes from the start plus the 384-byte text region must match between the
			// file and the PLC's memory.
			Assert.Equal(TrayHost.Slice(bin, 0, 12 + 384), TrayHost.Slice(plc, 0, 12 + 384));
		}
	}

	/// <summary>The IDE connected to the local PLC, with a new project whose STL block has the circuit X1 → Y1.</summary>
	HardwareMonitor ConnectedProjectWithOneCircuit(IdeHost ide)
	{
		// With Autoserve set, the connect to local is answered yes. The test needs hm.connected
		// before the project is created.
		ide.Main.fgtsettings.Autoserve = "Да";
		HardwareMonitor hm = ide.Main.hmonitor;
		using(Answers a = new Answers("yes"))
			hm.ConnectProc("local", "8989", "симулятор", 1, 0);
		Assert.True(hm.connected);
		SymbolTable st = StlIde.NewProject(ide, dir);
		st.CreateName("", "X1", "авто", "I");
		st.CreateName("", "Y1", "авто", "F");
		StlIde.StlBlock(ide, new[] { "TNA", "C:X1;" }, new[] { "YON", "C:Y1;" });
		return hm;
	}
}

/// <summary>Steps of the STL, symbol and build jobs as the user takes them in the IDE.</summary>
static class StlIde
{
	/// <summary>A new project kept in the folder, with its symbol table open.</summary>
	public static SymbolTable NewProject(IdeHost ide, string dir)
	{
		// ProjectPath is set after File, New, because the builds write into that folder.
		ide.Menu("Файл,Создать");
		ide.Main.project.prjprop.ProjectPath = dir;
		ide.Menu("Вид,Таблица символов");
		return ide.Main.project.symtable;
	}

	/// <summary>A click on the Имя cell of a symbol grid (the window's or an editor's pane), which must make it current.</summary>
	public static void ClickName(DataGrid g, int row)
	{
		Rectangle name = g.GetCellBounds(row, 2);
		TrayHost.Call(g, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, name.X + 5, name.Y + 5, 0));
		// The click must make the Имя cell current, or Rename would type into the wrong row.
		Assert.Equal(new DataGridCell(row, 2), g.CurrentCell);
	}

	/// <summary>The Имя cell clicked, the name typed into its box, then Return as the message loop hands it on.</summary>
	public static void Rename(DataGrid g, int row, string name)
	{
		ClickName(g, row);
		TextBox box = ((DataGridTextBoxColumn)g.TableStyles["SymbolTable"].GridColumnStyles["Name"]).TextBox;
		Assert.True(box.Visible);
		Keys(box, name);
		// 0x100 is WM_KEYDOWN. PreProcessMessage must report Return as handled, which is how the
		// grid commits the typed name.
		Message enter = Message.Create(box.Handle, 0x100, (IntPtr)(int)System.Windows.Forms.Keys.Return, IntPtr.Zero);
		Assert.True(box.PreProcessMessage(ref enter));
	}

	/// <summary>A click on a cell of the STL grid, a click on the box it shows (dx to the right), then typing and Enter.</summary>
	public static void TypeInCell(StlEditor ed, int row, int col, string text, int dx = 0)
	{
		StlParameters p = (StlParameters)TrayHost.Field(ed, "parameters");
		p.SetSelData(row, col);
		// Column 2 of a header row (negative column 0) shows its box on SetSelData alone. Every
		// other cell needs the click on the overlay label, with X taken relative to the label.
		if(col != 2 || (int)ed.dataGrid1[row, 0] >= 0)
		{
			Label overlay = (Label)TrayHost.Field(p, "ladvw");
			Rectangle cell = ed.dataGrid1.GetCellBounds(row, col);
			TrayHost.Call(p, "ladvw_MouseDown", overlay, new MouseEventArgs(MouseButtons.Left, 1, cell.X - overlay.Left + 3 + dx, 3, 0));
		}
		TextBox box = (TextBox)TrayHost.Field(p, "textBoxC");
		Assert.True(box.Visible);
		box.Focus();
		Keys(box, text);
		Keys(box, "{ENTER}");
	}

	/// <summary>
	/// Keystrokes as SendKeys makes them, sent to the control's window (SendKeys itself sends to the active
	/// window, and without a window manager there is none); they go through the message loop as typed keys do.
	/// </summary>
	public static void Keys(Control c, string keys)
	{
		// Parse fills SendKeys' private static key queue. SendInput then posts those keys to the
		// control's own window.
		typeof(SendKeys).GetMethod("Parse", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { keys });
		System.Collections.Queue queue = (System.Collections.Queue)typeof(SendKeys).GetField("keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		Type xplat = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
		xplat.GetMethod("SendInput", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { c.Handle, queue });
		// The queue is static, so it is cleared to keep these keys from being sent again by the
		// next call.
		queue.Clear();
		TrayHost.Pump(200);
	}

	/// <summary>A click in the grid's empty row below the last line adds a line to the circuit.</summary>
	public static void ClickBelowLastRow(StlEditor ed)
	{
		DataGrid g = ed.dataGrid1;
		int rows = ((DataView)g.DataSource).Count;
		// The click lands 3 pixels below the bottom of the last row, in the grid's empty area.
		Rectangle last = g.GetCellBounds(rows - 1, 3);
		// Editor's handler (StlEditor has its own for the row headers)
		typeof(Editor).GetMethod("dataGrid1_MouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ed, new object[] { g, new MouseEventArgs(MouseButtons.Left, 1, last.X + 3, last.Bottom + 3, 0) });
	}

	public static DataRow Symbol(IdeHost ide, string name)
	{
		DataRow[] r = ide.Main.project.dProject.Tables["SymbolTable"].Select("Name = '" + name + "'");
		// The first match is returned, or null when there is none, which the tests use to check
		// deletions.
		return r.Length == 0 ? null : r[0];
	}

	public static void SelectSymbol(SymbolTable st, string name)
	{
		DataView v = (DataView)st.dataGrid1.DataSource;
		for(int i = 0; i < v.Count; i++)
		{
			// Every other row is unselected, so toolbar commands act on this symbol alone. With
			// duplicate names the last match becomes current.
			if((string)v[i]["Name"] == name)
			{
				st.dataGrid1.CurrentRowIndex = i;
				st.dataGrid1.Select(i);
			}
			else
				st.dataGrid1.UnSelect(i);
		}
	}

	public static T Open<T>() where T : Form
	{
		foreach(Form f in Application.OpenForms)
			if(f is T)
				return (T)f;
		// Returns null when no open form has that type.
		return null;
	}

	/// <summary>Fills the AddSymbols dialog and presses "Создать"; returns the line it shows.</summary>
	public static string Create(AddSymbols dlg, string address, string name, string type)
	{
		((TextBox)TrayHost.Field(dlg, "textBox1")).Text = address;
		((TextBox)TrayHost.Field(dlg, "textBox2")).Text = name;
		((ComboBox)TrayHost.Field(dlg, "comboBox1")).Text = type;
		((Button)TrayHost.Field(dlg, "button1")).PerformClick();
		// label4 holds either the created name or the error text, which the tests compare word for
		// word.
		return ((Label)TrayHost.Field(dlg, "label4")).Text;
	}

	/// <summary>A new STL block from the Program toolbar's drop-down, with its first circuit's lines.</summary>
	public static void StlBlock(IdeHost ide, params string[][] lines)
	{
		Program prog = ide.Main.project.program;
		// cBlocks is read before the block is added, so it is the number of the new block: 0 for
		// the first.
		int block = ide.Main.project.cBlocks;
		TrayHost.Call(prog, "menuItem3_Click", null, EventArgs.Empty);
		TrayHost.Pump(100);
		AddCircuit(ide, block, 0, lines);
	}

	/// <summary>Lines of a circuit as the STL editor stores them (the circuit's header row is added when missing).</summary>
	public static void AddCircuit(IdeHost ide, int block, int circuit, params string[][] lines)
	{
		DataTable stl = ide.Main.project.dProject.Tables["Stl"];
		// Only lines with Number >= 0 are removed. The header row with its negative number stays,
		// so a label on it survives.
		foreach(DataRow r in stl.Select("Block = " + block + " AND Circuit = " + circuit + " AND Number >= 0"))
			r.Delete();
		if(stl.Select("Block = " + block + " AND Circuit = " + circuit).Length == 0)
			stl.Rows.Add(Row(stl, block, circuit, -999, "", ""));
		for(int i = 0; i < lines.Length; i++)
			stl.Rows.Add(Row(stl, block, circuit, i, lines[i][0], lines[i][1]));
	}

	static DataRow Row(DataTable stl, int block, int circuit, int number, string mnemonic, string contact)
	{
		DataRow r = stl.NewRow();
		r["Block"] = block;
		r["Circuit"] = circuit;
		r["Number"] = number;
		r["Mnemonic"] = mnemonic;
		r["Contact"] = contact;
		return r;
	}

	/// <summary>The Program toolbar's "Сборка проекта" (9) or "Сборка и загрузка проекта в ПЛК" (10).</summary>
	public static void Build(IdeHost ide, bool load)
	{
		TrayHost.ToolButton(ide.Main.project.program, load ? 10 : 9);
	}

	public static List<DataRow> Output(IdeHost ide)
	{
		DataTable t = (DataTable)TrayHost.Field(ide.Main.outputwin, "datatable");
		// Select() with no filter returns every row, copied into a List so the tests can use
		// FindAll and index from the end.
		return new List<DataRow>(t.Select());
	}
}
