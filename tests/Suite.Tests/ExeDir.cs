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
	// What the test host itself ships; anything else there was left by a program run and goes.
	static readonly HashSet<string> hostdirs = new HashSet<string>(new[] { "cs", "de", "es", "fr", "it", "ja", "ko", "pl", "pt-BR", "ru", "tr", "zh-Hans", "zh-Hant", "x64", "x86", "arm64" });

	static bool OfHost(string p)
	{
		string n = Path.GetFileName(p);
		if(Directory.Exists(p))
			return hostdirs.Contains(n);
		return n.EndsWith(".dll") || n.StartsWith("testhost") || n.StartsWith("datacollector");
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
			if(OfHost(p))
				continue;
			if(Directory.Exists(p))
				Directory.Delete(p, true);
			else
				File.Delete(p);
		}
	}
}
