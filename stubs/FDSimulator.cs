/*
 * Plain stand-in for the PLC driver (the CPU165 simulator and the COM/RS485 link to real controllers).
 * The PLC is a device: this stand-in only keeps, for each of 8 nodes, the IO (256 bytes), memory
 * (16384 bytes), program (16384 bytes) and link (256 bytes) buffers, so that what is written reads back,
 * and a run state that Start, Stop and Step change. It runs no program. The state is shared by every
 * instance in the process, as the server, NETPLC and the remoted facade each create their own.
 */
using System;

namespace calrero
{
	public class FDSimulator
	{
		public static Trayserv trs;

		const int NODES = 8;
		static byte[][] io = NewBuffers(256);
		static byte[][] mem = NewBuffers(16384);
		static byte[][] program = NewBuffers(16384);
		static byte[][] links = NewBuffers(256);
		static bool[] present = new bool[NODES];
		static bool[] running = new bool[NODES];
		static bool[] stepmode = new bool[NODES];
		static int[] steps = new int[NODES];
		static bool mode;
		static int node;
		static int itype;
		static byte comport;

		static byte[][] NewBuffers(int size)
		{
			byte[][] b = new byte[NODES][];
			for(int i = 0; i < NODES; i++)
				b[i] = new byte[size];
			return b;
		}

		public bool SetMode
		{
			get { return mode; }
			set { mode = value; }
		}

		public int SetNode
		{
			get { return node; }
			set { node = value & (NODES - 1); }
		}

		public int SetInterface(int type)
		{
			itype = type;
			return 0;
		}

		public int SetComPort(byte port)
		{
			comport = port;
			return 0;
		}

		public void RunHMI(byte[] hmi)
		{
			if(trs != null)
				trs.RunHMI(hmi);
		}

		public int FlashWrite()
		{
			return 0;
		}

		public string GetControllerType()
		{
			string state = running[node] ? (stepmode[node] ? "ОТЛАДКА" : "РАБОТА") : "СТОП";
			return "CPU165 (стенд) узел " + node + ", " + state;
		}

		/// <summary>255 when the node holds data or was started, 0 otherwise</summary>
		public int GetStatus()
		{
			return present[node] ? 255 : 0;
		}

		public void Start(bool step)
		{
			present[node] = true;
			running[node] = true;
			stepmode[node] = step;
		}

		public void Stop(bool step)
		{
			running[node] = false;
			stepmode[node] = step;
		}

		public void Step(int n)
		{
			if(running[node] && stepmode[node])
				steps[node] += n;
		}

		public void StepAuto(int n)
		{
			for(int i = 0; i < NODES; i++)
				if(running[i] && !stepmode[i])
					steps[i] += n;
		}

		static bool Write(byte[][] area, byte[] buffer, int size, int plcaddr)
		{
			byte[] a = area[node];
			if(buffer == null || plcaddr < 0 || size < 0 || plcaddr + size > a.Length || size > buffer.Length)
				return false;
			Array.Copy(buffer, 0, a, plcaddr, size);
			present[node] = true;
			return true;
		}

		static bool Read(byte[][] area, ref byte[] buffer, int size, int plcaddr)
		{
			byte[] a = area[node];
			if(plcaddr < 0 || size < 0 || plcaddr + size > a.Length)
				return false;
			if(buffer == null || buffer.Length < size)
				buffer = new byte[size];
			Array.Copy(a, plcaddr, buffer, 0, size);
			return true;
		}

		public bool PlcWriteLinks(byte[] buffer, int size, int plcaddr)
		{
			return Write(links, buffer, size, plcaddr);
		}

		public bool PlcReadLinks(ref byte[] buffer, int size, int plcaddr)
		{
			return Read(links, ref buffer, size, plcaddr);
		}

		public bool PlcWriteIO(byte[] buffer, int size, int plcaddr)
		{
			return Write(io, buffer, size, plcaddr);
		}

		public bool PlcReadIO(ref byte[] buffer, int size, int plcaddr)
		{
			return Read(io, ref buffer, size, plcaddr);
		}

		public bool PlcWriteMem(byte[] buffer, int size, int plcaddr)
		{
			return Write(mem, buffer, size, plcaddr);
		}

		public bool PlcReadMem(ref byte[] buffer, int size, int plcaddr)
		{
			return Read(mem, ref buffer, size, plcaddr);
		}

		public bool PlcReadProgram(ref byte[] buffer, int size, int plcaddr)
		{
			return Read(program, ref buffer, size, plcaddr);
		}

		public bool PlcWriteProgram(byte[] buffer, int size, int plcaddr)
		{
			return Write(program, buffer, size, plcaddr);
		}

		public bool PlcWriteProject(byte[] buffer, int size, int plcaddr)
		{
			return Write(program, buffer, size, plcaddr);
		}

		/// <summary>Unloads the driver: nothing to unload here</summary>
		public bool UploadDLL()
		{
			return true;
		}
	}
}
