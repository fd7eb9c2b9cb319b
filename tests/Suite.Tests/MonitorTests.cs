using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Remoting;
using System.Windows.Forms;
using calrero;
using Xunit;

/// <summary>
/// The PLC monitor jobs: connections, the monitor panel, program load and read-back, watch slots and the LAD editor's
/// online monitoring, against the in-process simulator (host "local") and against a separately started FServer.
/// </summary>
public class MonitorTests
{
	static FSim.FSimulator Server(ServerProcess srv)
	{
		FSim.FSimulator sim = (FSim.FSimulator)Activator.GetObject(typeof(FSim.FSimulator), "http://127.0.0.1:" + srv.Port + "/FSim.rem");
		Assert.True(ServerProcess.WaitFor(() => sim.GetScanTime() >= 0, 60000), "FServer did not answer: exited " + srv.Process.HasExited + "\n" + srv.Output);
		return sim;
	}

	static void Connect(Fregat f, string host, string port)
	{
		f.fgtsettings.Autoserve = "Да";
		using(new Answers("Yes"))
			f.hmonitor.ConnectProc(host, port, "симулятор", 1, 0);
		Assert.True(f.hmonitor.connected);
	}

	static string Shown(HardwareMonitor hm)
	{
		return ((Label)TrayHost.Field(hm, "connectpicture")).Text;
	}

	/// <summary>
	/// A project made for these jobs in the folder dir: lamp START AND NOT STOP, timer T1 on LAMP, counter C1 on START,
	/// the data word W1 = 0x1234. It is written as STL and opened as LAD, as "Открыть как - LAD" does.
	/// </summary>
	static ProjectExplorer Demo(IdeHost ide, string dir)
	{
		ide.Menu("Файл,Создать");
		ProjectExplorer p = ide.Main.project;
		TrayHost.Call(p.program, "menuItem3_Click", null, EventArgs.Empty);		// новый блок STL
		DataSet ds = p.dProject;
		DataTable st = ds.Tables["Stl"];
		foreach(DataRow r in st.Select("Block=0"))
			r.Delete();
		string[][] code = {
			new[] { "0", "-999", "Лампа", "", "" }, new[] { "0", "0", "", "TNA", "C:START;" }, new[] { "0", "1", "", "TFA", "C:STOP;" }, new[] { "0", "2", "", "YON", "C:LAMP;" },
			new[] { "1", "-999", "Таймер", "", "" }, new[] { "1", "0", "", "TNA", "C:LAMP;" }, new[] { "1", "1", "", "TIM", "C:T1;N:50;" },
			new[] { "2", "-999", "Счетчик", "", "" }, new[] { "2", "0", "", "TNA", "C:START;" }, new[] { "2", "1", "", "CTR", "C:C1;N:10;" } };
		foreach(string[] c in code)
		{
			DataRow r = st.NewRow();
			r["Block"] = 0; r["Circuit"] = int.Parse(c[0]); r["Number"] = int.Parse(c[1]);
			r["Label"] = c[2]; r["Mnemonic"] = c[3]; r["Contact"] = c[4]; r["Comment"] = "";
			st.Rows.Add(r);
		}
		DataTable sy = ds.Tables["SymbolTable"];
		foreach(string[] s in new[] { new[] { "START", "I" }, new[] { "STOP", "I" }, new[] { "LAMP", "I" }, new[] { "T1", "F" }, new[] { "C1", "F" }, new[] { "W1", "M" } })
		{
			DataRow r = sy.NewRow();
			r["Name"] = s[0]; r["Type"] = s[1];
			if(s[0] == "W1") { r["DataSize"] = 2; r["Value"] = 0x1234; }
			sy.Rows.Add(r);
		}
		ds.AcceptChanges();
		TrayHost.Call(p.program, "menuItem16_Click", null, EventArgs.Empty);		// открыть как LAD
		p.prjprop.ФайлПроекта = Path.Combine(dir, "demo.fgp");
		p.prjprop.ЗагрузкаДанных = "Да";
		TrayHost.Pump(200);
		return p;
	}

	static int Row(DataView dv, string host, string port)
	{
		int row = 0;
		while((string)dv[row]["host"] != host || (string)dv[row]["port"] != port)
			row++;
		return row;
	}

	[Fact]
	public void ConnectionAddedEditedAndSavedConnectsToTheLocalSimulatorAndToFServer()
	{
		using(ServerProcess srv = new ServerProcess(null).Start())
		using(IdeHost ide = new IdeHost())
		{
			Server(srv);
			Fregat f = ide.Main;
			f.fgtsettings.Autoserve = "Да";
			ide.Menu("ПЛК,Соединения");
			DataView dv = (DataView)f.connman.dataGrid1.DataSource;
			DataRowView added = null;
			foreach(string host in new[] { "local", "127.0.0.1" })
			{
				added = dv.AddNew();
				added["host"] = host;
				added.EndEdit();
			}
			added["port"] = srv.Port.ToString();		// правка: порт сервера
			MenuItem[] menu = new MenuItem[f.connman.dataGrid1.ContextMenu.MenuItems.Count];
			f.connman.dataGrid1.ContextMenu.MenuItems.CopyTo(menu, 0);
			Array.Find(menu, m => m.Text == "Сохранить изменения").PerformClick();
			string saved = File.ReadAllText(ExeDir.PathOf("Connections.datatable"));
			Assert.Contains("<host>local</host>", saved);
			Assert.Contains("<port>" + srv.Port + "</port>", saved);

			foreach(string host in new[] { "local", "127.0.0.1" })
			{
				int row = Row(dv, host, host == "local" ? "8989" : srv.Port.ToString());
				f.connman.dataGrid1.Select(row);
				using(new Answers("Yes"))
					Array.Find(menu, m => m.Text == "Подключиться").PerformClick();
				Assert.True(f.hmonitor.connected);
				Assert.Equal(host != "local", RemotingServices.IsTransparentProxy(f.hmonitor.remSim));
				Assert.StartsWith("CPU165", f.hmonitor.remSim.GetControllerType());
				f.connman.dataGrid1.UnSelect(row);
			}
			// the connection used last is saved first
			using(Connman again = new Connman(f))
				Assert.Equal("127.0.0.1", again.ReadConfig().Select("order = 1")[0]["host"]);
		}
	}

	[Fact]
	public void RightClickedConnectionConnectsFromTheRowMenu()
	{
		using(IdeHost ide = new IdeHost())
		{
			Fregat f = ide.Main;
			f.fgtsettings.Autoserve = "Да";
			ide.Menu("ПЛК,Соединения");
			DataGrid g = f.connman.dataGrid1;
			DataRowView added = ((DataView)g.DataSource).AddNew();
			added["host"] = "local";
			added.EndEdit();
			System.Drawing.Rectangle r = g.GetCellBounds(Row((DataView)g.DataSource, "local", "8989"), 0);
			TrayHost.Call(g, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, r.X + 5, r.Y + 5, 0));
			using(new Answers("Yes"))
				Array.Find(g.ContextMenu.MenuItems.Cast(), m => m.Text == "Подключиться").PerformClick();
			Assert.True(f.hmonitor.connected);
			Assert.False(RemotingServices.IsTransparentProxy(f.hmonitor.remSim));
		}
	}

	[Fact]
	public void MonitorRunsStopsDebugsAndStepsThePlcAndShowsItsState()
	{
		using(ServerProcess srv = new ServerProcess(null).Start())
		using(IdeHost ide = new IdeHost())
		{
			FSim.FSimulator plc = Server(srv);
			HardwareMonitor hm = ide.Main.hmonitor;
			ide.Menu("ПЛК,Монитор");
			foreach(string[] conn in new[] { new[] { "local", "8989" }, new[] { "127.0.0.1", srv.Port.ToString() } })
			{
				Connect(ide.Main, conn[0], conn[1]);
				Assert.StartsWith("CPU165", Shown(hm));
				foreach(string[] step in new[] { new[] { "Пуск", "РАБОТА" }, new[] { "Стоп", "СТОП" }, new[] { "Отладка", "ОТЛАДКА" }, new[] { "Шаг", "ОТЛАДКА" }, new[] { "Пуск", "РАБОТА" } })
				{
					TrayHost.ButtonOf(hm, step[0]).PerformClick();
					Assert.Contains(step[1], Shown(hm).Split(':')[0]);
					Assert.Contains(step[1], hm.remSim.GetControllerType());
				}
			}
			Assert.Contains("РАБОТА", plc.GetControllerType());
			hm.DisconnectProc();
			Assert.False(hm.connected);
			Assert.Null(hm.remSim);
		}
	}

	[Fact]
	public void BuiltProgramIsLoadedIntoFServerReadBackAndComparedWithTheProjectImage()
	{
		string dir = TrayHost.TempDir("monitor-");
		try
		{
			using(ServerProcess srv = new ServerProcess(null).Start())
			using(IdeHost ide = new IdeHost())
			{
				FSim.FSimulator plc = Server(srv);
				ProjectExplorer p = Demo(ide, dir);
				using(new Answers())
					p.program.BuildCode(false);
				byte[] image = File.ReadAllBytes(Path.Combine(dir, "PROGRAM.BIN"));
				Assert.True(File.Exists(Path.Combine(dir, "DATA.BIN")));
				Connect(ide.Main, "127.0.0.1", srv.Port.ToString());
				HardwareMonitor hm = ide.Main.hmonitor;
				using(Answers boxes = new Answers())
				{
					hm.PLCLoad(false, false);
					Assert.Empty(boxes.Seen);
				}
				byte[] loaded = new byte[64], head = new byte[64];
				Array.Copy(image, head, 64);
				Assert.True(plc.PlcReadProgram(ref loaded, 64, 0));
				Assert.Equal(head, loaded);
				byte[] data = new byte[2];
				plc.PlcReadMem(ref data, 2, 0);
				Assert.Equal(new byte[] { 0x34, 0x12 }, data);
				Assert.Contains("РАБОТА", Shown(hm));
				Assert.Contains(p.prjprop.НаименованиеПроекта, Shown(hm));

				using(Answers boxes = new Answers())
				{
					hm.CompareProgram();
					plc.PlcWriteProgram(new byte[] { 0x09 }, 1, 1);		// в ПЛК другая программа
					hm.CompareProgram();
					Assert.Equal(new[] { "Совпадают", "Отличаются" }, boxes.Seen.ToArray());
				}
			}
		}
		finally
		{
			Directory.Delete(dir, true);
		}
	}

	[Fact]
	public void ProgramReadIntoAFileEqualsTheLoadedImageWhenItsCrcDecodesAsATimer()
	{
		string dir = TrayHost.TempDir("monitor-"), file = Path.Combine(dir, "read.bin");
		using(IdeHost ide = new IdeHost())
		{
			// Stop1 NC, Start1 NO -> Motor1; Motor1 -> Tim1 N=50; CRC 68 04 (CTR), the name "Пуск" from 0x14
			byte[] image = TrayHost.Program(0x10, 0x00, 0x08, 0x0A, 0x50, 0x14, 0x08, 0x14, 0x60, 0x1E, 0x32, 0x00);
			image[0x12] = 0x68; image[0x13] = 0x04;
			System.Text.Encoding.Unicode.GetBytes("Пуск").CopyTo(image, 0x14);
			ide.Menu("ПЛК,Монитор");
			Connect(ide.Main, "local", "8989");
			Assert.True(ide.Main.hmonitor.remSim.PlcWriteProgram(image, 0x14 + 384, 0));
			Answers.To(TrayHost.ButtonOf(ide.Main.hmonitor, "Чтение").PerformClick, file, "OK");
			Assert.Equal(TrayHost.Slice(image, 0, 0x14 + 384), TrayHost.Slice(File.ReadAllBytes(file), 0, 0x14 + 384));
		}
		Directory.Delete(dir, true);
	}

	[Fact]
	public void WatchSlotsFollowTheProjectSettingsWriteToThePlcAndComeBackFromHmonitorIni()
	{
		string dir = TrayHost.TempDir("monitor-");
		try
		{
			using(IdeHost ide = new IdeHost())
			{
				ProjectExplorer p = Demo(ide, dir);
				Connect(ide.Main, "local", "8989");
				HardwareMonitor hm = ide.Main.hmonitor;
				Watch w = hm.watch;
				w.Show(ide.Main.dockPanel);
				ToolBar tb = (ToolBar)TrayHost.Field(w, "toolBar1");
				Memslot[] slots = new Memslot[2];
				string[] address = { "0", "4000" };		// бит 0 и слово W1 (восьмеричные)
				for(int i = 0; i < 2; i++)
				{
					TrayHost.Call(w, "toolBar1_ButtonClick", tb, new ToolBarButtonClickEventArgs(tb.Buttons[i]));
					slots[i] = (Memslot)w.ioslots[w.active];
					((TextBox)TrayHost.Field(slots[i], "abox")).Text = address[i];
					TrayHost.Call(slots[i], "abox_KeyDown", null, new KeyEventArgs(Keys.Return));
				}
				Memslot bits = slots[0], mem = slots[1];
				Assert.Equal(0, bits.Address);
				Assert.Equal(2048, mem.Address);
				Assert.Equal(16, mem.Cbase);
				hm.remSim.PlcWriteIO(new byte[] { 0 }, 1, 0);
				hm.remSim.PlcWriteMem(new byte[] { 0x34, 0x12, 0, 0 }, 4, 0);
				TrayHost.Pump(500);
				Assert.Equal("1234 0000 ", ((string[])TrayHost.Field(mem, "memtext"))[0]);

				TrayHost.Call(bits, "label1_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 4, 2, 0));	// верхняя полоса - бит 0
				TrayHost.Call(bits, "label1_MouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, 4, 2, 0));
				TrayHost.Call(mem, "hlabel_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
				((TextBox)TrayHost.Field(mem, "textBox2")).Text = "abcd 0042";
				TrayHost.Call(mem, "textBox2_KeyDown", null, new KeyEventArgs(Keys.Return));
				TrayHost.Pump(500);
				byte[] io = new byte[1], data = new byte[4];
				hm.remSim.PlcReadIO(ref io, 1, 0);
				hm.remSim.PlcReadMem(ref data, 4, 0);
				Assert.Equal(1, io[0]);
				Assert.Equal(new byte[] { 0xcd, 0xab, 0x42, 0 }, data);
				Assert.Equal(1, bits.Data[0]);

				p.Save();
				Assert.True(File.Exists(Path.Combine(dir, "Hmonitor.ini")));
				using(Answers boxes = new Answers())
				{
					ide.Main.OpenProject(p.prjprop.ФайлПроекта);
					TrayHost.Pump(500);
					Assert.Empty(boxes.Seen);
				}
				Memslot back = (Memslot)w.ioslots[mem.idx];
				Assert.Equal(2048, back.Address);
				Assert.Equal(16, back.Cbase);
				Assert.Equal("abcd 0042 ", ((string[])TrayHost.Field(back, "memtext"))[0]);
				Assert.Equal(0, ((Memslot)w.ioslots[bits.idx]).Address);
				Assert.True(((Memslot)w.ioslots[bits.idx]).Started);

				// the bit slot moved to 010 stops polling byte 0 and polls byte 1
				Memslot moved = (Memslot)w.ioslots[bits.idx];
				Assert.Equal(1, hm.ioexc[0]);
				((TextBox)TrayHost.Field(moved, "abox")).Text = "10";
				TrayHost.Call(moved, "abox_KeyDown", null, new KeyEventArgs(Keys.Return));
				Assert.Equal(new[] { 0, 1 }, new[] { hm.ioexc[0], hm.ioexc[1] });
			}
		}
		finally
		{
			Directory.Delete(dir, true);
		}
	}

	[Fact]
	public void LadMonitorDrawsContactsAndCoilsOfSetBitsEnergisedAndShowsTimerAndCounterValues()
	{
		string dir = TrayHost.TempDir("monitor-");
		try
		{
			using(IdeHost ide = new IdeHost())
			{
				ProjectExplorer p = Demo(ide, dir);
				Connect(ide.Main, "local", "8989");
				using(new Answers())
					p.program.BuildCode(true);		// сборка и загрузка в ПЛК
				HardwareMonitor hm = ide.Main.hmonitor;
				SymbolTable sy = p.symtable;
				int lamp = sy.FindVariableAddressByName("LAMP");
				hm.remSim.PlcWriteIO(new byte[] { (byte)(1 | 1 << lamp) }, 1, 0);		// START и LAMP; STOP = 0
				hm.remSim.PlcWriteProgram(new byte[] { 23 }, 1, (int)p.program.timers["T1"]);
				hm.remSim.PlcWriteProgram(new byte[] { 7 }, 1, (int)p.program.timers["C1"]);
				LadEditor led = null;
				foreach(Form f in Application.OpenForms)
					if(f is LadEditor && TrayHost.Field(f, "project") == p)
						led = (LadEditor)f;
				led.DebugStart();
				TrayHost.Pump(1500);
				DataTable lad = p.dProject.Tables["Lad"];
				DataRow[] c0 = lad.Select("Block=0 AND Circuit=0 AND Number=0");
				DataRow[] c1 = lad.Select("Block=0 AND Circuit=1 AND Number=0");
				DataRow[] c2 = lad.Select("Block=0 AND Circuit=2 AND Number=0");
				Assert.StartsWith("%20!C:START;", (string)c0[0]["i1"]);
				Assert.StartsWith("%21!C:STOP;", (string)c0[0]["i3"]);		// размыкающий контакт бита 0
				Assert.StartsWith("%30!C:LAMP;", (string)c0[0]["i64"]);
				Assert.Contains("O:23", (string)c1[0]["i64"]);
				Assert.Contains("O:7", (string)c2[0]["i64"]);

				hm.remSim.PlcWriteIO(new byte[] { 2 }, 1, 0);		// только STOP
				TrayHost.Pump(1000);
				Assert.StartsWith("%20 C:START;", (string)c0[0]["i1"]);
				Assert.StartsWith("%21 C:STOP;", (string)c0[0]["i3"]);
				led.DebugStop();
			}
		}
		finally
		{
			Directory.Delete(dir, true);
		}
	}
}
