/*
 * Runs Trayserv inside the test process against files prepared in ExeDir, then checks what it
 * saved, journalled and showed. Each test writes settings first (TrayHost.Settings also wipes the
 * folder), builds the server, pumps the message loop so timers run, asserts, and disposes it.
 * NetPlc is static and shared by every test, so tests that change its memory reset the bits or
 * words they later assert on. Client-mode tests start a second server process on a free port and
 * reach its FSimulator over an http remoting URL.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using calrero;
using Channels;
using Compress;
using Xunit;

/// <summary>
/// Dispose runs after every test and calls Clean, which empties ExeDir and unregisters the http
/// channel, so the next test's server can register that channel again.
/// </summary>
public class TrayservTests : IDisposable
{
	public void Dispose()
	{
		TrayHost.Clean();
	}

	static bool Journal(DataTable dt, int group, int msg)
	{
		foreach(DataRow r in dt.Rows)
		{
			ulong d = (ulong)r["DATA"];
			// The top 16 bits of DATA hold the group and the next 16 the message; for example
			// 0x0064000500000000 gives group 100 and message 5.
			if((int)(d >> 48) == group && (int)((d >> 32) & 0xFFFF) == msg)
				return true;
		}
		return false;
	}

	[Fact]
	public void SettingChangedInTheTrayDialogIsSavedAndApplied()
	{
		TrayHost.Settings(s => { });
		Trayserv t = new Trayserv(true);
		TrayHost.ClickTrayIcon(t, dlg =>
		{
			SrvSettings s = (SrvSettings)((NotifyDLG)dlg).SelectedObject;
			s.HmiSlideTime = 7;
			// For a server built with true, the test expects the stop button to be disabled.
			Assert.False(TrayHost.ButtonOf(dlg, "Остановить сервер").Enabled);
			TrayHost.ButtonOf(dlg, "OK").PerformClick();
		});
		// The value is read back from config/Srvsettings.config, so this passes only if OK wrote
		// the edited settings to disk.
		Assert.Equal(7, TrayHost.SavedSettings().HmiSlideTime);
		Assert.False(t.IsDisposed);
		t.Dispose();
	}

	[Fact]
	public void NetPlcRunsTheLoadedProgramAndJournalsStartAndStop()
	{
		TrayHost.Settings(s => { s.NetPlcLoad = true; s.HmiLoad = "plc/"; s.NetSyncTime = 100; });
		Directory.CreateDirectory(TrayHost.PathOf("plc"));
		// NC 0; SET 010: bit 010 follows the inverse of bit 0
		File.WriteAllBytes(TrayHost.PathOf("plc/PROGRAM.BIN"), TrayHost.Program(0x10, 0x00, 0x50, 0x08));
		File.WriteAllBytes(TrayHost.PathOf("plc/DATA.BIN"), new byte[] { 0x11, 0x22 });
		// Bit 8 is the octal 010 the program sets, cleared first so that finding it set proves a
		// scan ran.
		NetPlc.SetBit(8, false);
		Trayserv t = new Trayserv(true);
		// The test expects the first byte of DATA.BIN at address 2048 as soon as the constructor
		// returns.
		Assert.Equal(0x11, NetPlc.GetByte(2048));
		TrayHost.Pump(1500);
		Assert.True(NetPlc.GetBit(8));
		Assert.True(Journal(NetPlc.datatable, 100, 5));
		t.ServerStop();
		// The saved journal is named after the current day, as two-digit day, month and four-digit
		// year joined by underscores.
		string log = TrayHost.PathOf(Path.Combine("log", string.Format("{0:dd_MM_yyyy}", DateTime.Now) + ".datatable"));
		DataTable saved = (DataTable)new Impex().ImportData(log);
		Assert.True(Journal(saved, 100, 4));
		t.Dispose();
	}

	[Fact]
	public void AProgramFileShorterThanTheProgramMemoryLoadsAndRuns()
	{
		TrayHost.Settings(s => { s.NetPlcLoad = true; s.HmiLoad = "plc/"; s.NetSyncTime = 100; });
		Directory.CreateDirectory(TrayHost.PathOf("plc"));
		// The 12 bytes are the 4 code bytes plus the 8-byte end marker, so the file stops short of
		// the 16384-byte image.
		File.WriteAllBytes(TrayHost.PathOf("plc/PROGRAM.BIN"), TrayHost.Slice(TrayHost.Program(0x10, 0x00, 0x50, 0x08), 0, 12));
		NetPlc.SetBit(8, false);
		Trayserv t = new Trayserv(true);
		TrayHost.Pump(1500);
		Assert.True(NetPlc.GetBit(8));
		t.Dispose();
	}

	[Fact]
	public void NetPlcEndsItsScanAtTheEndInstruction()
	{
		// END; NC 0; SET 010: nothing after END runs
		byte[] program = TrayHost.Program(0x78, 0x00, 0x10, 0x00, 0x50, 0x08);
		NetPlc.PLCWriteBytes(2, program, program.Length, 0);
		NetPlc.SetBit(0, false);
		NetPlc.SetBit(8, false);
		NetPlc.Scan(0);
		bool set = NetPlc.GetBit(8);
		// Program memory is zeroed again before the assertion, so other tests sharing the static
		// NetPlc still see an empty program even if this one fails.
		NetPlc.PLCWriteBytes(2, new byte[16384], 16384, 0);
		Assert.False(set);
	}

	/// <summary>An editor's panel for the elements of a screen.</summary>
	static HMIPanel Editor()
	{
		HMIPanel editor = new HMIPanel(new Form());
		editor.Panel = new Panel();
		return editor;
	}

	/// <summary>Saves hmi/one.hmi, a frame and the elements, and settings that load it (HmiRemoteServer: remote, unless null);
	/// returns the screen.</summary>
	static ArrayList SaveScreen(HMIPanel editor, string remote, params IBase[] elements)
	{
		ArrayList screen = new ArrayList();
		// The frame goes first in the screen list and the elements follow it in the order they
		// were given.
		screen.Add(((IBase)new FBase(editor, false)).SerializeObject());
		foreach(IBase b in elements)
			screen.Add(b.SerializeObject());
		TrayHost.Settings(s => { s.HmiLoad = "hmi/"; s.NetSyncTime = 100; if(remote != null) s.HmiRemoteServer = remote; });
		new Impex().ExportData(screen, TrayHost.PathOf("hmi/one.hmi"));
		return screen;
	}

	[Fact]
	public void ScreensLoadFromTheHmiFolderAndAPushedScreenIsAdded()
	{
		MeasuringDevices.CreateData();
		HMIPanel editor = Editor();
		ArrayList screen = SaveScreen(editor, null, new ABase(editor, false));
		Trayserv t = new Trayserv(true);
		ComboBox combo = (ComboBox)TrayHost.Field(t, "comboBox1");
		Assert.Equal(new object[] { "one.hmi" }, new ArrayList(combo.Items).ToArray());

		MemoryStream ms = new MemoryStream();
		new BinaryFormatter().Serialize(ms, screen);
		// The screen is pushed as BinaryFormatter bytes, and after the pump the server holds two
		// screens: the loaded one and the pushed one.
		new FSim.FSimulator().RunHMI(ms.ToArray());
		TrayHost.Pump(2000);
		Assert.Equal("Fregat HMI Editor", combo.SelectedItem);
		Assert.Equal(2, t.hmiforms.Count);
		t.Dispose();
	}

	[Fact]
	public void AutoSaveKeepsTheControllersAcrossStopAndStart()
	{
		TrayHost.Settings(s => { s.AutoSave = true; });
		FDSimulator plc = new FDSimulator();
		plc.SetNode = 5;
		plc.PlcWriteMem(new byte[] { 7, 8, 9 }, 3, 10);
		Trayserv t = new Trayserv(true);
		t.ServerStop();
		t.Dispose();
		// Node 5 is selected again before each memory access, so each read and write targets the
		// same controller.
		plc.SetNode = 5;
		plc.PlcWriteMem(new byte[3], 3, 10);
		t = new Trayserv(true);
		byte[] back = new byte[3];
		plc.SetNode = 5;
		plc.PlcReadMem(ref back, 3, 10);
		Assert.Equal(new byte[] { 7, 8, 9 }, back);
		t.Dispose();
	}

	[Fact]
	public void ClientModeScreensReadTheRemotePlcAndStopEndsTheServer()
	{
		// The helper checks both the port and its digits read as hex; for example 9100 also needs
		// port 0x9100, which is 37120, to be free.
		int port = TrayHost.FreePortUnder10000();
		using(ServerProcess srv = new ServerProcess(s => { s.NetPlcLoad = true; s.HmiLoad = "plc/"; }, port))
		{
			Directory.CreateDirectory(srv.PathOf("plc"));
			File.WriteAllBytes(srv.PathOf("plc/PROGRAM.BIN"), TrayHost.Program());
			File.WriteAllBytes(srv.PathOf("plc/DATA.BIN"), new byte[] { 0, 0x40, 0, 0 });
			srv.Start();
			FSim.FSimulator remote = (FSim.FSimulator)Activator.GetObject(typeof(FSim.FSimulator), "http://127.0.0.1:" + port + "/FSim.rem");
			// DATA.BIN puts 0x40 in the word at 2048, so a nonzero read shows the server process
			// has loaded its files; the wait gives up after 20000 ms.
			Assert.True(ServerProcess.WaitFor(() => remote.GetWord(2048) != 0, 20000));

			MeasuringDevices.CreateData();
			HMIPanel editor = Editor();
			SaveScreen(editor, "127.0.0.1:" + port, new ABase(editor, false));
			// Zeroing the local word makes the next assertions show that the screen reads the
			// remote PLC and not NetPlc.
			NetPlc.SetWord(2048, 0);
			Trayserv t = new Trayserv(false);
			TrayHost.Pump(1500);
			HMIPanel shown = (HMIPanel)t.hmiforms[0];
			Assert.Same(TrayHost.Field(t, "nas"), shown.Interface);
			Assert.Equal(remote.GetWord(2048), shown.Interface.GetWord(2048));
			Assert.NotEqual(NetPlc.GetWord(2048), remote.GetWord(2048));

			TrayHost.ClickTrayIcon(t, dlg => TrayHost.ButtonOf(dlg, "Остановить сервер").PerformClick());
			Assert.True(t.IsDisposed || !t.Visible && !((NotifyIcon)TrayHost.Field(t, "notifyIcon1")).Visible);
			Assert.False(((Timer)TrayHost.Field(t, "timer2")).Enabled);
			Assert.DoesNotContain(t, new ArrayList(Application.OpenForms).ToArray());
		}
	}

	[Fact]
	public void ClientModeClickAndTypedValueReachTheRemotePlc()
	{
		int port = TrayHost.FreePortUnder10000();
		using(ServerProcess srv = new ServerProcess(null, port).Start())
		{
			FSim.FSimulator remote = (FSim.FSimulator)Activator.GetObject(typeof(FSim.FSimulator), "http://127.0.0.1:" + port + "/FSim.rem");
			Assert.True(ServerProcess.WaitFor(() => remote.GetScanTime() >= 0, 20000));
			HMIPanel editor = Editor();
			DBase start = new DBase(editor, false);
			start.Enabled = true;
			start.TextFalse = "Пуск";
			AWBase input = new AWBase(editor, false);
			input.Device.PhyMax = 65535;
			SaveScreen(editor, "127.0.0.1:" + port, start, input);
			Trayserv t = new Trayserv(false);
			TrayHost.Pump(1500);
			Panel shown = ((HMIPanel)t.hmiforms[0]).Panel;
			// OnClick is protected, so it is invoked by reflection through Call, which also
			// searches the base classes.
			TrayHost.Call(TrayHost.Find(shown, c => c.Text == "Пуск"), "OnClick", EventArgs.Empty);
			TextBox box = (TextBox)TrayHost.Find(shown, c => c is TextBox);
			box.Text = "42";
			// A Return key-up after setting the text sends the typed value, and PhyMax 65535
			// leaves room for 42.
			TrayHost.Call(box, "OnKeyUp", new KeyEventArgs(Keys.Return));
			Assert.True(remote.GetBit(2048));
			Assert.Equal(42, remote.GetWord(2048));
			t.Dispose();
		}
	}

	[Fact]
	public void AScreensDeviceTakesItsRowFromTheDevicesTableWhenItLoads()
	{
		MeasuringDevices.CreateData();
		HMIPanel editor = Editor();
		ABase gauge = new ABase(editor, false);
		gauge.Device.Name = "PT100";
		SaveScreen(editor, null, gauge);
		MeasuringDevices.DeviceTypes.Rows.Add(1, "PT100", 0, 4000, 0.0, 16.0, 2, "bar");
		new Impex().ExportData(MeasuringDevices.DeviceTypes, TrayHost.PathOf("hmi/devices.datatable"));
		// With a raw range of 0 to 4000 mapped to 0 to 16, the word 2050 gives 2050 / 4000 * 16 =
		// 8.2 bar.
		NetPlc.SetWord(2048, 2050);
		Trayserv t = new Trayserv(true);
		TrayHost.Pump(1500);
		// The pattern accepts a dot or a comma, because the decimal separator depends on the
		// current culture.
		Assert.Matches("^8[.,]2.* bar$", ((HMIPanel)t.hmiforms[0]).Panel.Controls[1].Text);
		t.Dispose();
	}
}
