/*
 * Starts the real server process and waits until its config file names FSim.rem. It then reaches
 * the simulator over HTTP remoting and checks that three bytes written with PlcWriteMem read back
 * unchanged while the process stays up.
 */
using System;
using System.IO;
using Xunit;

public class ServerTests
{
	[Fact]
	public void ServerStartsWritesItsConfigAndPublishesTheSimulatorOverHttpRemoting()
	{
		using(ServerProcess srv = new ServerProcess(null).Start())
		{
			Assert.True(ServerProcess.WaitFor(() => File.ReadAllText(srv.PathOf("FServer.exe.config")).Contains("FSim.rem"), 20000));
			FSim.FSimulator sim = (FSim.FSimulator)Activator.GetObject(typeof(FSim.FSimulator), "http://127.0.0.1:" + srv.Port + "/FSim.rem");
			// Early calls can throw while the server is still starting, so WaitFor keeps retrying
			// until GetScanTime answers.
			Assert.True(ServerProcess.WaitFor(() => sim.GetScanTime() >= 0, 20000));
			sim.SetNode = 3;
			Assert.True(sim.PlcWriteMem(new byte[] { 1, 2, 3 }, 3, 100));
			byte[] back = new byte[3];
			Assert.True(sim.PlcReadMem(ref back, 3, 100));
			Assert.Equal(new byte[] { 1, 2, 3 }, back);
			Assert.False(srv.Process.HasExited);
		}
	}
}
