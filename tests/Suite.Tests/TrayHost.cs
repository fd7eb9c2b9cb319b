using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Threading;
using System.Windows.Forms;
using calrero;
using Compress;

/// <summary>
/// Runs the tray server in the test process, with its files in ExeDir; and the small helpers the test classes share.
/// </summary>
public static class TrayHost
{
	public static string PathOf(string name)
	{
		return ExeDir.PathOf(name);
	}

	public static void Settings(Action<SrvSettings> change)
	{
		Clean();
		SrvSettings s = new SrvSettings();
		change(s);
		new Impex().ExportData(s.SerializeObject(), PathOf("config/Srvsettings.config"));
	}

	public static SrvSettings SavedSettings()
	{
		SrvSettings s = new SrvSettings();
		s.DeserializeObject((object[])new Impex().ImportData(PathOf("config/Srvsettings.config")));
		return s;
	}

	public static void Clean()
	{
		ExeDir.Clean();
		foreach(IChannel c in ChannelServices.RegisteredChannels)
			if(c.ChannelName == "http")
				ChannelServices.UnregisterChannel(c);
	}

	public static void Pump(int ms)
	{
		DateTime end = DateTime.Now.AddMilliseconds(ms);
		while(DateTime.Now < end)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
	}

	/// <summary>A click on the tray icon; the settings dialog that it opens is handed to the action.</summary>
	public static void ClickTrayIcon(Trayserv t, Action<Form> onDialog)
	{
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		timer.Interval = 200;
		timer.Tick += delegate
		{
			foreach(Form f in Application.OpenForms)
				if(f is NotifyDLG && f.Visible)
				{
					timer.Stop();
					onDialog(f);
					return;
				}
		};
		timer.Start();
		typeof(Trayserv).GetMethod("notifyIcon1_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(t, new object[] { null, EventArgs.Empty });
		timer.Dispose();
	}

	public static Button ButtonOf(Control form, string text)
	{
		return (Button)Find(form, c => c is Button && c.Text == text);
	}

	/// <summary>The first control under the parent, at any depth, that matches.</summary>
	public static Control Find(Control parent, Predicate<Control> match)
	{
		foreach(Control c in parent.Controls)
		{
			if(match(c))
				return c;
			Control r = Find(c, match);
			if(r != null)
				return r;
		}
		return null;
	}

	/// <summary>A click on a button of the window's toolbar (toolBar1), raised through the toolbar's own ButtonClick.</summary>
	public static void ToolButton(Control window, int index)
	{
		ToolBar tb = (ToolBar)Field(window, "toolBar1");
		Call(tb, "OnButtonClick", new ToolBarButtonClickEventArgs(tb.Buttons[index]));
		Pump(150);
	}

	public static System.Collections.Generic.IEnumerable<Form> OpenForms()
	{
		foreach(Form f in Application.OpenForms)
			yield return f;
	}

	const BindingFlags Declared = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;

	/// <summary>A field of the object, private ones of its base classes too.</summary>
	public static object Field(object o, string name)
	{
		for(Type t = o.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(name, Declared);
			if(f != null)
				return f.GetValue(o);
		}
		throw new MissingFieldException(name);
	}

	/// <summary>Calls a method of the object, private ones of its base classes too.</summary>
	public static object Call(object o, string method, params object[] args)
	{
		for(Type t = o.GetType(); t != null; t = t.BaseType)
		{
			MethodInfo m = t.GetMethod(method, Declared);
			if(m != null)
				return m.Invoke(o, args);
		}
		throw new MissingMethodException(method);
	}

	/// <summary>A new empty folder under the temp path.</summary>
	public static string TempDir(string prefix)
	{
		string d = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(d);
		return d;
	}

	/// <summary>The values of one column of the view, as text.</summary>
	public static string[] Column(System.Data.DataView dv, string column)
	{
		string[] t = new string[dv.Count];
		for(int i = 0; i < t.Length; i++)
			t[i] = dv[i][column].ToString();
		return t;
	}

	public static byte[] Slice(byte[] b, int from, int n)
	{
		byte[] r = new byte[n];
		Array.Copy(b, from, r, 0, n);
		return r;
	}

	/// <summary>A program as the IDE's build writes it: code, the end marker, two CRC bytes, 16384 bytes in all.</summary>
	public static byte[] Program(params byte[] code)
	{
		byte[] image = new byte[16384];
		code.CopyTo(image, 0);
		new byte[] { 0x0F, 0xF8, 0x57, 0xF8, 0xC0, 0x00, 0x12, 0x34 }.CopyTo(image, code.Length);
		return image;
	}

	public static int FreePortUnder10000()
	{
		for(int p = 9100; p < 9999; p++)
		{
			try
			{
				System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Any, p);
				l.Start();
				l.Stop();
				l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Any, Convert.ToInt32(p.ToString(), 16));
				l.Start();
				l.Stop();
				return p;
			}
			catch
			{
			}
		}
		throw new Exception("no free port");
	}
}
