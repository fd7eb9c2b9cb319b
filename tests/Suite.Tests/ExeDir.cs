using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// The programs keep their files beside Application.ExecutablePath, which in the test process is the test host's
/// folder. Provision puts the IDE's shipped data files there; Clean removes whatever the tests added.
/// </summary>
public static class ExeDir
{
	public static readonly string Dir = Path.GetDirectoryName(Application.ExecutablePath);
	// One test run at a time uses the folder: the lock file holds the id of the test process that owns it.
	static readonly bool locked = Lock();
	static readonly HashSet<string> before = new HashSet<string>(Directory.GetFileSystemEntries(Dir));

	static bool Lock()
	{
		string file = Path.Combine(Path.GetTempPath(), "fregat-tests.lock");
		int me = System.Diagnostics.Process.GetCurrentProcess().Id;
		while(true)
		{
			try
			{
				File.WriteAllText(file + me, me.ToString());
				File.Move(file + me, file);
				EventHandler release = delegate { File.Delete(file); };
				AppDomain.CurrentDomain.DomainUnload += release;
				AppDomain.CurrentDomain.ProcessExit += release;
				return true;
			}
			catch(IOException)
			{
				File.Delete(file + me);
				try
				{
					System.Diagnostics.Process.GetProcessById(int.Parse(File.ReadAllText(file)));
				}
				catch(ArgumentException)
				{
					File.Delete(file);	// its owner has ended
					continue;
				}
				catch(IOException)
				{
				}
				System.Threading.Thread.Sleep(500);
			}
		}
	}

	public static string PathOf(string name)
	{
		return Path.Combine(Dir, name);
	}

	public static void Provision()
	{
		string from = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ExeDir).Assembly.CodeBase).LocalPath), "config");
		Directory.CreateDirectory(PathOf("config"));
		foreach(string f in Directory.GetFiles(from))
			File.Copy(f, Path.Combine(PathOf("config"), Path.GetFileName(f)), true);
	}

	public static void Clean()
	{
		foreach(string p in Directory.GetFileSystemEntries(Dir))
		{
			if(before.Contains(p))
				continue;
			if(Directory.Exists(p))
				Directory.Delete(p, true);
			else
				File.Delete(p);
		}
	}
}
