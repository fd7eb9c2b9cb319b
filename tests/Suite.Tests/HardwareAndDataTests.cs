/*
 * Drives the IDE's hardware catalogue, rack table, data bank editor, HMI message tables and
 * PROFIBUS window by calling their event handlers and reading their fields by name through
 * TrayHost, as a user's clicks, keys and drops would reach them. Toolbar buttons are pressed by
 * index, and file dialogs and message boxes are answered through Answers, whose queue must be
 * empty when Answers.To returns. Tests that talk to the PLC connect the monitor to the simulator
 * first and disconnect at the end. Results are read back from files written beside the executable
 * or into per-test temp folders.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using calrero;
using Channels;
using Compress;
using Xunit;

/// <summary>
/// The hardware catalogue, the rack table, the data banks, the HMI message tables and the PROFIBUS links, each run
/// from the IDE's main window; the PLC is the in-process simulator (monitor host "local").
/// </summary>
public class HardwareAndDataTests
{
	[Fact]
	public void CatalogueShowsModulesOfTheChosenTypeAndSavesAnAddedModule()
	{
		using(IdeHost ide = new IdeHost())
		{
			ide.Menu("ПЛК,Каталог аппаратуры");
			HardwareConfig hw = ide.Main.hwconfig;
			ComboBox type = (ComboBox)TrayHost.Field(hw, "comboBox1");
			type.SelectedIndex = 3;													// Модули ввода-вывода
			// Only the two I/O modules are listed under that type.
			Assert.Equal(new[] { "DI-8", "DO-8" }, TrayHost.Column((DataView)hw.dataGrid1.DataSource, "Name"));

			type.SelectedIndex = 4;													// Аксессуары: их нет
			TrayHost.ToolButton(hw, 1);												// Добавить модуль
			Edit(hw.dataGrid1, 0, 3, "AX");											// его метка вводится в таблице
			Click(hw.dataGrid1, 0, 4);
			type.SelectedIndex = 0;													// Все типы, пока открыт комментарий: в их стиле два столбца
			// Row 4 of the all-types view is the new module, saved as the fifth row with ID 5.
			Edit(hw.dataGrid1, 4, 0, "AX-1");										// имя модуля вводится здесь
			// Saving confirms with a message box, answered OK, whose text comes back.
			List<string> shown = Answers.To(() => TrayHost.ToolButton(hw, 0), "OK");	// Сохранить конфигурацию
			Assert.Equal(new[] { "Конфигурация сохранена" }, shown);

			// The catalogue is saved as a DataSet in the config folder beside the executable and
			// read back with Impex.
			DataSet saved = (DataSet)new Impex().ImportData(ExeDir.PathOf("config/Hardware.config"));
			DataRow added = saved.Tables["Modules"].Select("ID = 5")[0];
			Assert.Equal(new object[] { 3, "AX", "AX-1" }, new[] { added["Type"], added["Label"], added["Name"] });
			Assert.Equal(5, saved.Tables["Modules"].Rows.Count);
		}
	}

	[Fact]
	public void ModulesDroppedIntoTheRackGiveContactsThatTheBuildLinksToTheSymbolsWhenTheConfigurationIsApplied()
	{
		// The temp folder is deleted in finally even when an assertion fails.
		string tmp = TrayHost.TempDir("hwtest-");
		try
		{
			using(IdeHost ide = new IdeHost())
			{
				ide.Menu("Файл,Создать");
				ProjectExplorer p = ide.Main.project;
				// The build and the saved configuration go into this folder.
				p.prjprop.ProjectPath = tmp;
				ide.Menu("ПЛК,Каталог аппаратуры");
				HardwareTable ht = p.hdwtable;
				// Each drop carries the text the catalogue's own mouse-down would start a drag
				// with; the assertions show rows 2 and 3 give DI-8 and DO-8.
				Drop(ht, ht.dataGrid1, 0, 1, DragFromCatalogue(ide.Main.hwconfig, 2));
				Drop(ht, ht.dataGrid1, 1, 1, DragFromCatalogue(ide.Main.hwconfig, 3));
				DataTable hw = p.dProject.Tables["Hardware"];
				Assert.Equal("DI-8", hw.Select("ID = 0")[0]["Type"]);
				// Sorting by Contact puts input 3 at index 3 of the eight contacts.
				DataRow[] contacts = p.dProject.Tables["Hdwspec"].Select("ID = 0", "Contact");
				Assert.Equal(8, contacts.Length);
				Assert.Equal("M0_DI_IN3", contacts[3]["Name"]);
				DataView slots = (DataView)ht.dataGrid1.DataSource;		// адреса модулей, как их вводят в таблицу
				slots[0]["Address"] = "0";
				// EndEdit commits each address, as leaving the cell would.
				slots[0].EndEdit();
				slots[1]["Address"] = "100";
				slots[1].EndEdit();

				// the input module's contacts become symbols (its name dropped on the symbol table); an output as the
				// LAD editor adds it goes to a free output contact
				ide.Menu("Вид,Таблица символов");
				// FLAG fills row 0 of the symbol table before the module is dropped there.
				p.symtable.CreateName("2000", "FLAG", "авто", "F");
				TrayHost.Pump(200);
				// Dropping the module's name asks a question, answered Yes, after which its
				// contacts appear as symbols such as IN3.
				Answers.To(() => Drop(p.symtable, p.symtable.dataGrid1, 0, 2, "DI-8"), "Yes");
				p.symtable.AddToSymbolTable("Y", "I", 2, 1);

				TrayHost.ToolButton(ht, 3);											// Применить конфигурацию
				Assert.Empty(Answers.To(() => ide.Menu("Проект,Сборка")));
				DataTable sym = p.dProject.Tables["SymbolTable"];
				Assert.Equal("M0_DI_IN3", sym.Select("Name = 'IN3'")[0]["Hvar"]);
				Assert.Equal(3, sym.Select("Name = 'IN3'")[0]["Address"]);
				// Y gets the output module's slot address, octal 100 = 64, because that slot was
				// given "100".
				Assert.Equal(Convert.ToInt32("100", 8), sym.Select("Name = 'Y'")[0]["Address"]);

				// the configuration goes to a file and comes back after "Новая конфигурация"
				string file = Path.Combine(tmp, "rack.dataset");
				// Save asks for a path; New then empties slot 0, and Open with the same path
				// restores both slots and their 8 + 8 contacts.
				Answers.To(() => TrayHost.ToolButton(ht, 2), file);
				TrayHost.ToolButton(ht, 0);
				Assert.Equal("", p.dProject.Tables["Hardware"].Select("ID = 0")[0]["Type"]);
				Answers.To(() => TrayHost.ToolButton(ht, 1), file);
				Assert.Equal("DO-8", p.dProject.Tables["Hardware"].Select("ID = 1")[0]["Type"]);
				Assert.Equal(16, p.dProject.Tables["Hdwspec"].Rows.Count);
			}
		}
		finally
		{
			Directory.Delete(tmp, true);
		}
	}

	[Fact]
	public void RackSlotTakesOnlyACatalogueModuleDroppedOnItsModuleCell()
	{
		using(IdeHost ide = new IdeHost())
		{
			ide.Menu("Файл,Создать");
			ProjectExplorer p = ide.Main.project;
			ide.Menu("ПЛК,Каталог аппаратуры");
			HardwareTable ht = p.hdwtable;
			DataRow slot = p.dProject.Tables["Hardware"].Select("ID = 0")[0];
			DataTable spec = p.dProject.Tables["Hdwspec"];
			DragEventArgs picture = new DragEventArgs(new DataObject(new Bitmap(1, 1)), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
			// A bitmap carries no text, so DragOver refuses it without showing any message box.
			Assert.Empty(Answers.To(() => TrayHost.Call(ht, "dataGrid1_DragOver", ht.dataGrid1, picture)));
			Assert.Equal(DragDropEffects.None, picture.Effect);

			Drop(ht, ht.dataGrid1, 0, 0, "DI-8");								// на "Номер" и на "Адрес": не модуль
			Drop(ht, ht.dataGrid1, 0, 3, "DI-8");
			// Neither drop changed the slot.
			Assert.Equal(new object[] { "", "" }, new[] { slot["Type"], slot["Address"] });
			Drop(ht, ht.dataGrid1, 0, 1, "DI-8");
			Assert.Equal(8, spec.Select("ID = 0").Length);
			Drop(ht, ht.dataGrid1, 0, 1, "CPU165");								// другой модуль уносит контакты
			Assert.Empty(spec.Select("ID = 0"));
			Drop(ht, ht.dataGrid1, 0, 1, "DI-8");
			Drop(ht, ht.dataGrid1, 0, 1, "Модуль ввода, 8 входов");				// текст, а не имя модуля из каталога
			// Text that names no catalogue module leaves HType 0 and removes the contacts the
			// earlier DI-8 drop gave.
			Assert.Equal(0, slot["HType"]);
			Assert.Empty(spec.Select("ID = 0"));
		}
	}

	[Fact]
	public void DataBankEditedAsBytesAndDwordsGoesToThePlcAndComesBackFromItAndFromAFile()
	{
		string tmp = TrayHost.TempDir("hwtest-");
		try
		{
			using(IdeHost ide = new IdeHost())
			{
				Connect(ide.Main);
				ide.Menu("ПЛК,Редактор данных");
				HexEditor hex = (HexEditor)TrayHost.Field(ide.Main, "hexedit");
				((ComboBox)TrayHost.Field(hex, "comboBox1")).SelectedIndex = 4;	// банк 4: новый блок с 044000
				DataView dv = (DataView)hex.dataGrid1.DataSource;
				// BaseAddress is octal: 44000 is 18432, which is 2048 + 4 * 4096, the address read
				// from the PLC below.
				Assert.Equal("44000", dv[0]["BaseAddress"]);

				hex.dataGrid1.CurrentCell = new DataGridCell(0, 1);
				// The click opens the cell box tbox that Type fills.
				TrayHost.Call(hex, "dataGrid1_Click", hex.dataGrid1, EventArgs.Empty);
				Type(hex, "377");
				Type(hex, "12");
				Type(hex, "9");										// не восьмеричное: не принимается
				// Each Enter moves on to the next cell: 377 and 12 land in i0 and i1, padded to
				// three digits, and 9 is rejected, so i2 keeps 000.
				Assert.Equal(new[] { "377", "012", "000" }, new[] { dv[0]["i0"], dv[0]["i1"], dv[0]["i2"] });
				((ComboBox)TrayHost.Field(hex, "combobase")).SelectedIndex = 2;	// 16
				((ComboBox)TrayHost.Field(hex, "combosize")).SelectedIndex = 2;	// двойное слово
				dv = (DataView)hex.dataGrid1.DataSource;
				// Octal 377 is 0xff and 012 is 0x0a; read low byte first as a double word they
				// give 0x00000aff.
				Assert.Equal("00000aff", dv[0]["i0"]);
				// Column 2 is the second double word, so the next two values go to i1 and i2.
				hex.dataGrid1.CurrentCell = new DataGridCell(0, 2);
				TrayHost.Call(hex, "dataGrid1_Click", hex.dataGrid1, EventArgs.Empty);
				Type(hex, "12345678");
				Type(hex, "ffffffff");
				Assert.Equal("12345678", dv[0]["i1"]);

				TrayHost.ToolButton(hex, 5);											// записать в ПЛК
				byte[] mem = new byte[12];
				ide.Main.hmonitor.PLCReadMemory(2048 + 4 * 4096, 12, ref mem);
				// The three double words sit in memory low byte first.
				Assert.Equal(new byte[] { 0xff, 0x0a, 0, 0, 0x78, 0x56, 0x34, 0x12, 0xff, 0xff, 0xff, 0xff }, mem);
				TrayHost.ToolButton(hex, 0);
				TrayHost.ToolButton(hex, 4);											// прочитать из ПЛК
				dv = (DataView)hex.dataGrid1.DataSource;
				Assert.Equal(new[] { "00000aff", "12345678" }, new[] { dv[0]["i0"], dv[0]["i1"] });

				string file = Path.Combine(tmp, "bank4.dataset");
				// Save and Open each ask for a path; the same file is used both ways.
				Answers.To(() => TrayHost.ToolButton(hex, 2), file);
				TrayHost.ToolButton(hex, 0);
				Answers.To(() => TrayHost.ToolButton(hex, 1), file);
				dv = (DataView)hex.dataGrid1.DataSource;
				Assert.Equal(new[] { "00000aff", "12345678" }, new[] { dv[0]["i0"], dv[0]["i1"] });
				((ComboBox)TrayHost.Field(hex, "combobase")).SelectedIndex = 1;	// 10: двойное слово от 2^31 - без знака
				// i2 holds 0xffffffff, shown unsigned as 4294967295.
				Assert.Equal("4294967295", dv[0]["i2"]);
				// Disconnecting leaves the next test without a monitor connection.
				ide.Main.hmonitor.DisconnectProc();
			}
		}
		finally
		{
			Directory.Delete(tmp, true);
		}
	}

	[Fact]
	public void MessageTablesSavedFromTheIdeAreTheGroupsMessagesAndDevicesTheServerLoads()
	{
		using(IdeHost ide = new IdeHost())
		{
			ide.Menu("Файл,Создать");
			ide.Menu("Вид,Таблицы сообщений HMI");
			Messages m = ide.Main.project.messages;
			// A unique folder, relative to the executable's folder, that the server later reads
			// through HmiLoad.
			string hmi = "hmi-" + Guid.NewGuid().ToString("N") + "/";	// папка HmiLoad сервера
			Directory.CreateDirectory(ExeDir.PathOf(hmi));
			ComboBox table = (ComboBox)TrayHost.Field(m, "comboBox1");
			// One row per table in the combo's order: a group, a message naming device T1, and
			// device T1.
			object[][] rows = { new object[] { 1, "Насосная" }, new object[] { 7, "Перегрев", "T1" }, new object[] { 3, "T1" } };
			string[] files = { "groups", "messages", "devices" };
			for(int i = 0; i < 3; i++)
			{
				table.SelectedIndex = i;
				DataRowView r = ((DataView)m.dataGrid1.DataSource).AddNew();
				for(int c = 0; c < rows[i].Length; c++)
					r[c] = rows[i][c];
				r.EndEdit();
				// Each table is saved to its own file through the save dialog.
				Answers.To(() => TrayHost.ToolButton(m, 2), ExeDir.PathOf(hmi + files[i] + ".datatable"));
			}
			TrayHost.ToolButton(m, 0);												// очистить
			Assert.Equal(0, ide.Main.project.dProject.Tables["Messages"].Rows.Count);
			// Opening the messages file brings back the row cleared above.
			Answers.To(() => TrayHost.ToolButton(m, 1), ExeDir.PathOf(hmi + "messages.datatable"));
			Assert.Equal("Перегрев", ((DataView)m.dataGrid1.DataSource)[0]["name"]);

			SrvSettings s = new SrvSettings();
			s.HmiLoad = hmi;
			// The settings file points HmiLoad at the folder, and creating a Trayserv then loads
			// the three files into MeasuringDevices' static tables.
			new Impex().ExportData(s.SerializeObject(), ExeDir.PathOf("config/Srvsettings.config"));
			Trayserv t = new Trayserv(true);
			try
			{
				Assert.Equal("Насосная", MeasuringDevices.Groups.Select("id = 1")[0]["name"]);
				Assert.Equal("T1", MeasuringDevices.Messages.Select("id = 7")[0]["device"]);
				Assert.Equal(new[] { "T1" }, MeasuringDevices.DeviceNames);
			}
			finally
			{
				// Disposed in finally so the server doesn't outlive a failing assertion.
				t.Dispose();
			}
		}
	}

	[Fact]
	public void ProfibusLinksAreSavedOpenedWrittenToThePlcAndReadBack()
	{
		using(IdeHost ide = new IdeHost())
		{
			Connect(ide.Main);
			ide.Menu("ПЛК,Сетевой обмен PROFIBUS");
			Netman n = (Netman)TrayHost.Field(ide.Main, "netman");
			DataView links = (DataView)n.dataGrid1.DataSource;
			Set(links[0], 64, 72, 1024, 3, 1);							// биты 0100..0117 (2 байта) узлу 3
			Set(links[1], 3000, 3004, 4000, 2, 2);						// слова 3000..3004
			TrayHost.ToolButton(n, 2);												// сохранить
			// Saving writes a fixed file beside the executable, with no dialog.
			Assert.True(File.Exists(ExeDir.PathOf("Profibus.datatable")));
			TrayHost.ToolButton(n, 0);
			// Cleared rows show 0; loading brings back count 72.
			Assert.Equal(0, ((DataView)n.dataGrid1.DataSource)[0]["src"]);
			TrayHost.ToolButton(n, 1);												// загрузить
			Assert.Equal(72, ((DataView)n.dataGrid1.DataSource)[0]["count"]);

			TrayHost.ToolButton(n, 5);												// в контроллер
			byte[] image = ide.Main.hmonitor.PLCReadLinks();
			// In the first link's 8 bytes, 64, 0 is src 64 low byte first, 0, 4 is dst 1024
			// (0x0400), and the last two are node 3 and dir 1.
			Assert.Equal(new byte[] { 64, 0, 0, 4, 2, 0, 3, 1 }, TrayHost.Slice(image, 0, 8));
			TrayHost.ToolButton(n, 0);
			TrayHost.ToolButton(n, 4);												// из контроллера
			links = (DataView)n.dataGrid1.DataSource;
			// Links read from the controller carry the comment "Из ПЛК".
			Assert.Equal(new object[] { 64, 72, 1024, 3, 1, "Из ПЛК" }, Row(links[0]));
			Assert.Equal(new object[] { 3000, 3004, 4000, 2, 2, "Из ПЛК" }, Row(links[1]));
			ide.Main.hmonitor.DisconnectProc();
		}
	}

	// --- helpers -------------------------------------------------------------------------------------------------

	/// <summary>The monitor's connection to the simulator inside the IDE, answering its question.</summary>
	static void Connect(Fregat f)
	{
		// ConnectProc shows a question, answered Yes, and the monitor must be connected
		// afterwards.
		f.fgtsettings.Autoserve = "Да";
		Answers.To(() => f.hmonitor.ConnectProc("local", "8989", "симулятор", 1, 0), "Yes");
		Assert.True(f.hmonitor.connected);
	}

	/// <summary>A click on the window's toolbar button number i.</summary>
	/// <summary>Text typed into the data editor's cell box and Enter.</summary>
	static void Type(HexEditor hex, string text)
	{
		hex.tbox.Text = text;
		// A '\r' through the KeyPress handler commits the text as Enter would.
		TrayHost.Call(hex, "tbox_KeyPress", hex.tbox, new KeyPressEventArgs('\r'));
	}

	/// <summary>The text that a drag from the catalogue's row carries (DragDropSupport).</summary>
	static string DragFromCatalogue(HardwareConfig hw, int row)
	{
		Rectangle c = hw.dataGrid1.GetCellBounds(row, 0);
		// A mouse-down 5 px into column 0 at the row's vertical middle starts the drag and leaves
		// its text in dragtext.
		TrayHost.Call(hw, "dragGrid_MouseDown", hw.dataGrid1, new MouseEventArgs(MouseButtons.Left, 1, c.X + 5, c.Y + c.Height / 2, 0));
		return (string)TrayHost.Field(hw, "dragtext");
	}

	static void Click(DataGrid grid, int row, int col)
	{
		Rectangle c = grid.GetCellBounds(row, col);
		// OnMouseDown is protected and is called by reflection, at a point 5 px inside the cell.
		TrayHost.Call(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, c.X + 5, c.Y + 5, 0));
	}

	/// <summary>A click on the cell, the text typed into its box and Return.</summary>
	static void Edit(DataGrid grid, int row, int col, string text)
	{
		Click(grid, row, col);
		// The column style's text box is the editor the click opens, so it must be visible before
		// typing.
		TextBox box = ((DataGridTextBoxColumn)grid.TableStyles[0].GridColumnStyles[col]).TextBox;
		Assert.True(box.Visible);
		StlIde.Keys(box, text);
		// 0x100 is WM_KEYDOWN; PreProcessMessage returns true when the box handles Return, which
		// ends the edit.
		Message enter = Message.Create(box.Handle, 0x100, (IntPtr)(int)Keys.Return, IntPtr.Zero);
		Assert.True(box.PreProcessMessage(ref enter));
	}

	/// <summary>A string dropped on the grid's cell.</summary>
	static void Drop(ServiceGrid w, DataGrid grid, int row, int col, string text)
	{
		Rectangle c = grid.GetCellBounds(row, col);
		// DragEventArgs carries screen coordinates, so the cell's centre is converted before the
		// drop.
		Point p = grid.PointToScreen(new Point(c.X + c.Width / 2, c.Y + c.Height / 2));
		TrayHost.Call(w, "dataGrid1_DragDrop", grid, new DragEventArgs(new DataObject(text), 0, p.X, p.Y, DragDropEffects.Copy, DragDropEffects.Copy));
		// Pumping lets work the drop posts run before the caller asserts.
		TrayHost.Pump(50);
	}

	static void Set(DataRowView r, int src, int count, int dst, int node, int dir)
	{
		// BeginEdit and EndEdit commit the five values as one change.
		r.BeginEdit();
		r["src"] = src;
		r["count"] = count;
		r["dst"] = dst;
		r["node"] = node;
		r["dir"] = dir;
		r.EndEdit();
	}

	static object[] Row(DataRowView r)
	{
		// Same order as the expected arrays, with the comment last.
		return new object[] { r["src"], r["count"], r["dst"], r["node"], r["dir"], r["comment"] };
	}
}
