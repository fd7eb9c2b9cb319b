/*
 * Builds a small legacy project on disk in the constructor: a program image, a symbol file and a
 * circuit comment file in a per-test temp folder. The tests then drive the IDE's import menu items
 * and check the resulting Stl table, symbols, cross references, LAD conversion and a rebuild.
 * Answers fills in file dialogs in the order the import opens them. Each test polls the message
 * loop until the imported block appears, because it is read after the menu handler returns.
 * Dispose removes the whole temp folder, including the PROGRAM.BIN that a build writes one level
 * above the project folder.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using calrero;
using Xunit;

/// <summary>Import of a legacy APL project (PROGRAM.BIN, SYMBOLIC.APL, COMMENT.APL) from the IDE's Файл menu.</summary>
public class AplImportTests : IDisposable
{
	/// <summary>
	/// The project folder is named PUMPS inside a unique parent, and the first test expects the
	/// imported program's label to be that folder's name.
	/// </summary>
	readonly string dir = Path.Combine(Path.GetTempPath(), "apl-" + Guid.NewGuid().ToString("N"), "PUMPS");

	// TNA X1; YON Y1 | TNO X1; TNE X2; YON Y2 | TNA X2; TIM T1 N:10
	static readonly byte[] code = { 0x08, 0x00, 0x54, 0x00, 0x18, 0x00, 0x28, 0x01, 0x54, 0x01, 0x08, 0x01, 0x64, 0x02, 10, 0x00 };

	public AplImportTests()
	{
		Directory.CreateDirectory(dir);
		// as the build writes PROGRAM.BIN: code, end marker, additive CRC, the rest 0xFF
		byte[] bin = new byte[16384];
		// The image is 16384 bytes; only code, end marker and checksum carry data, and every other
		// byte stays 0xFF.
		for(int i = 0; i < bin.Length; i++)
			bin[i] = 0xFF;
		code.CopyTo(bin, 0);
		byte[] end = { 0x0F, 0xF8, 0x57, 0xF8, 0xC0, 0x00 };
		end.CopyTo(bin, code.Length);
		// The checksum is the plain sum of the code and end-marker bytes, kept in an int and
		// stored low byte first right after the six-byte end marker, so the bytes a build must
		// reproduce are code.Length + 8.
		int crc = 0;
		for(int i = 0; i < code.Length + end.Length; i++)
			crc += bin[i];
		bin[code.Length + 6] = (byte)crc;
		bin[code.Length + 7] = (byte)(crc >> 8);
		File.WriteAllBytes(Path.Combine(dir, "PROGRAM.BIN"), bin);

		// 2048 records: 6 bytes of name, 81 bytes of comment, CP866
		byte[] sym = new byte[2048 * 87];
		// Record i starts at i * 87; the first test reads record 0 back as X1 at address 0 of type
		// I, and record 1026 as T1 at address 1026 of type F.
		Put(sym, 0 * 87, "X1", 6, "Пуск насоса");
		Put(sym, 1 * 87, "X2", 6, "Ручной пуск");
		Put(sym, 1024 * 87, "Y1", 6, "Насос 1");
		Put(sym, 1025 * 87, "Y2", 6, "Насос 2");
		Put(sym, 1026 * 87, "T1", 6, "Задержка");
		File.WriteAllBytes(Path.Combine(dir, "SYMBOLIC.APL"), sym);

		// 8192 records of 81 bytes, one per circuit
		byte[] comments = new byte[8192 * 81];
		// Only circuits 0 and 2 get a comment, which is why the expected header for circuit 1 has
		// nothing after "[1],".
		Put(comments, 0 * 81, "Управление насосом 1", 81, "");
		Put(comments, 2 * 81, "Задержка пуска", 81, "");
		File.WriteAllBytes(Path.Combine(dir, "COMMENT.APL"), comments);
	}

	/// <summary>
	/// Writes first at offset at and second at at + width; unwritten bytes stay zero, and neither
	/// string is cut to its width, so a longer text would run into the next field.
	/// </summary>
	static void Put(byte[] b, int at, string first, int width, string second)
	{
		Encoding.GetEncoding(866).GetBytes(first).CopyTo(b, at);
		Encoding.GetEncoding(866).GetBytes(second).CopyTo(b, at + width);
	}

	public void Dispose()
	{
		// Deletes the unique parent rather than PUMPS alone, since builds write their PROGRAM.BIN
		// there.
		Directory.Delete(Path.GetDirectoryName(dir), true);
	}

	[Fact]
	public void ImportWithSymbolsAndCommentsGivesAnStlBlockThatOpensConvertsToLadAndBuilds()
	{
		using(IdeHost ide = new IdeHost())
		{
			// The first file dialog gets the program and the second the symbol file; COMMENT.APL
			// is given by no dialog, yet its texts show up in the headers.
			using(Answers a = new Answers(Path.Combine(dir, "PROGRAM.BIN"), Path.Combine(dir, "SYMBOLIC.APL")))
			{
				ide.Menu("Файл,Импорт,Программа APL с символами и комментариями...");
				// the block is read on ProjectExplorer's timer after the menu returns
				for(int i = 0; i < 50 && !ide.Main.project.dProject.Tables.Contains("Stl"); i++)
					TrayHost.Pump(100);
				// A message box or a cancelled file dialog would each have added a text to Seen.
				Assert.Empty(a.Seen);
			}
			ProjectExplorer project = ide.Main.project;
			Program prog = project.program;
			Assert.Equal("PUMPS", prog.dataview[0]["Label"]);

			// Sorting block 0 by circuit and then number puts each circuit's header row before its
			// instructions.
			DataView stl = new DataView(project.dProject.Tables["Stl"], "Block = 0", "Circuit, Number", DataViewRowState.CurrentRows);
			string[] lines = new string[stl.Count];
			for(int i = 0; i < stl.Count; i++)
				lines[i] = stl[i]["Label"] + " " + stl[i]["Mnemonic"] + " " + stl[i]["Contact"];
			// Labels go up by 2 per instruction and count in octal, so M00006 is followed by
			// M00010; header rows have empty Mnemonic and Contact, which leaves two trailing
			// spaces.
			Assert.Equal(new[] {
				"[0], Управление насосом 1  ", "M00000 TNA C:X1;", "M00002 YON C:Y1;",
				"[1],   ", "M00004 TNO C:X1;", "M00006 TNE C:X2;", "M00010 YON C:Y2;",
				"[2], Задержка пуска  ", "M00012 TNA C:X2;", "M00014 TIM C:T1;N:010;" }, lines);

			DataRow x1 = StlIde.Symbol(ide, "X1");
			Assert.Equal(new object[] { "Пуск насоса", "I", 0 }, new[] { x1["Comment"], x1["Type"], x1["Address"] });
			Assert.Equal(new object[] { "Задержка", "F", 1026 }, new[] { StlIde.Symbol(ide, "T1")["Comment"], StlIde.Symbol(ide, "T1")["Type"], StlIde.Symbol(ide, "T1")["Address"] });
			// X1 is used in circuits 0 and 1, so its cross references list exactly those two.
			DataRow[] refs = project.dProject.Tables["XrefTable"].Select("ID = " + x1["ID"], "Circuit");
			Assert.Equal(new[] { "0", "1" }, Array.ConvertAll(refs, r => (string)r["Circuit"]));

			// Selecting row 0 first makes ShowEditorByType open the imported block, whose document
			// is named by type and label.
			prog.dataGrid1.CurrentRowIndex = 0;
			TrayHost.Call(prog, "ShowEditorByType");
			Assert.NotNull(prog.FindDocument("Stl:PUMPS"));
			using(Answers a = new Answers())
			{
				TrayHost.Call(prog, "menuItem16_Click", null, EventArgs.Empty);	// "Открыть как" LAD
				Assert.Empty(a.Seen);
			}
			Assert.Equal("Lad", prog.dataview[0]["Type"]);
			Assert.NotNull(prog.FindDocument("Lad:PUMPS"));

			// The build writes into the parent folder, so the original image in PUMPS stays intact
			// and the two can be compared.
			project.prjprop.ProjectPath = Path.GetDirectoryName(dir);
			using(Answers a = new Answers())
			{
				StlIde.Build(ide, false);
				Assert.Empty(a.Seen);
			}
			byte[] built = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(dir), "PROGRAM.BIN"));
			byte[] original = File.ReadAllBytes(Path.Combine(dir, "PROGRAM.BIN"));
			// Only code, end marker and checksum are compared; the 0xFF fill beyond them is left
			// out.
			Assert.Equal(TrayHost.Slice(original, 0, code.Length + 8), TrayHost.Slice(built, 0, code.Length + 8));
		}
	}

	[Fact]
	public void SecondImportIntoTheSameProjectGivesAnotherBlockWithTheCircuitComments()
	{
		// Exceptions thrown inside WinForms event handlers reach Application.ThreadException
		// instead of the test, so they are collected here and asserted once the handler is
		// removed.
		List<Exception> thrown = new List<Exception>();
		ThreadExceptionEventHandler onThrown = delegate(object s, ThreadExceptionEventArgs e) { thrown.Add(e.Exception); };
		Application.ThreadException += onThrown;
		try
		{
			using(IdeHost ide = new IdeHost())
			{
				for(int block = 0; block < 2; block++)
				{
					using(Answers a = new Answers(Path.Combine(dir, "PROGRAM.BIN"), Path.Combine(dir, "SYMBOLIC.APL")))
					{
						ide.Menu("Файл,Импорт,Программа APL с символами и комментариями...");
						// The wait ends early on the first exception, so a failing second import
						// doesn't cost the full five seconds.
						for(int i = 0; i < 50 && thrown.Count == 0 && Headers(ide, block).Length == 0; i++)
							TrayHost.Pump(100);
					}
				}
				Assert.Contains("[2], Задержка пуска", Headers(ide, 1));
				// Both imports read the same files, so the second block's headers must equal the
				// first's.
				Assert.Equal(Headers(ide, 0), Headers(ide, 1));
			}
		}
		finally
		{
			// The event is static; unhooking it keeps this handler from collecting other tests'
			// exceptions.
			Application.ThreadException -= onThrown;
		}
		Assert.Empty(thrown);
	}

	/// <summary>The circuit headers of an imported block.</summary>
	static string[] Headers(IdeHost ide, int block)
	{
		DataTable t = ide.Main.project.dProject.Tables["Stl"];
		// Header rows are those with a negative Number; while no Stl table exists yet an empty
		// array comes back, so the polling loop can run before the first import lands.
		return t == null ? new string[0] : Array.ConvertAll(t.Select("Block = " + block + " AND Number < 0", "Circuit"), r => (string)r["Label"]);
	}

	[Fact]
	public void ImportWithoutSymbolsNamesTheOperandsByAddressAndBuilds()
	{
		using(IdeHost ide = new IdeHost())
		{
			using(Answers a = new Answers(Path.Combine(dir, "PROGRAM.BIN")))		// the symbol file dialog is cancelled
			{
				ide.Menu("Файл,Импорт,Программа APL без символов...");
				for(int i = 0; i < 50 && !ide.Main.project.dProject.Tables.Contains("Stl"); i++)
					TrayHost.Pump(100);
			}
			ProjectExplorer project = ide.Main.project;
			// Without symbols the operand is named by its address, here "$00000".
			Assert.Equal("C:$00000;", project.dProject.Tables["Stl"].Select("Number = 0", "Circuit")[0]["Contact"]);
			project.prjprop.ProjectPath = Path.GetDirectoryName(dir);
			// Answers.To fails if an answer stays queued; with none queued any message box gets OK
			// and any file dialog is cancelled.
			Answers.To(delegate { StlIde.Build(ide, false); });
			byte[] built = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(dir), "PROGRAM.BIN"));
			Assert.Equal(TrayHost.Slice(File.ReadAllBytes(Path.Combine(dir, "PROGRAM.BIN")), 0, code.Length + 8), TrayHost.Slice(built, 0, code.Length + 8));
		}
	}
}
