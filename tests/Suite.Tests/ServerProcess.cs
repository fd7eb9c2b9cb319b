/*
 * Runs FServer.exe under mono as a separate process, inside a throwaway temp folder that holds
 * copies of the built files. The constructor fills the folder, picks the port and writes the
 * server settings. Start then launches the process and gathers what it prints. Dispose kills the
 * process and deletes the folder, and WaitFor is the polling helper tests use while the server
 * comes up.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using calrero;
using Compress;

/// <summary>FServer.exe started under Mono from a copy of the built files, as its users start it.</summary>
public sealed class ServerProcess : IDisposable
{
	public readonly string Dir;
	public readonly int Port;
	public Process Process;
	public readonly System.Text.StringBuilder Output = new System.Text.StringBuilder();	// what the server printed

	public ServerProcess(Action<SrvSettings> settings, int port = 0)
	{
		// A new GUID for each instance keeps each server's copies and config apart.
		Dir = Path.Combine(Path.GetTempPath(), "fserver-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Dir);
		string from = Path.GetDirectoryName(new Uri(typeof(ServerProcess).Assembly.CodeBase).LocalPath);
		foreach(string f in new string[] { "FServer.exe", "FSim.dll", "Channels.dll", "Compress.dll" })
			File.Copy(Path.Combine(from, f), Path.Combine(Dir, f));
		// Port 0 lets the OS choose a free loopback port. The listener is stopped again so that
		// the server can bind the number read back.
		TcpListener l = new TcpListener(IPAddress.Loopback, port);
		l.Start();
		Port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		SrvSettings s = new SrvSettings();
		s.Port = Port.ToString();
		// The callback runs after Port is filled in, so it sees that value and may replace it.
		if(settings != null)
			settings(s);
		new Impex().ExportData(s.SerializeObject(), Path.Combine(Dir, "config", "Srvsettings.config"));
	}

	public string PathOf(string name)
	{
		return Path.Combine(Dir, name);
	}

	public ServerProcess Start()
	{
		ProcessStartInfo psi = new ProcessStartInfo("mono", "FServer.exe");
		psi.WorkingDirectory = Dir;
		psi.UseShellExecute = false;
		psi.RedirectStandardOutput = true;
		psi.RedirectStandardError = true;
		Process = Process.Start(psi);
		// Both handlers run on threads of their own, hence the lock on the shared builder.
		Process.OutputDataReceived += (o, e) => { lock(Output) Output.AppendLine(e.Data); };
		Process.ErrorDataReceived += (o, e) => { lock(Output) Output.AppendLine(e.Data); };
		Process.BeginOutputReadLine();
		Process.BeginErrorReadLine();
		return this;
	}

	public static bool WaitFor(Func<bool> condition, int ms)
	{
		// Checks every 100 ms, so ms = 20000 allows 200 tries. A condition that throws counts as
		// not yet met.
		for(int t = 0; t < ms; t += 100)
		{
			try
			{
				if(condition())
					return true;
			}
			catch
			{
			}
			Thread.Sleep(100);
		}
		return false;
	}

	public void Dispose()
	{
		if(Process != null && !Process.HasExited)
		{
			Process.Kill();
			Process.WaitForExit(5000);
		}
		try
		{
			Directory.Delete(Dir, true);
		}
		catch
		{
		}
	}
}
