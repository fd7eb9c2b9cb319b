/*
 * Keeps three byte buffers per controller slot, chosen by mtype (0 io, 1 data, 2 program), for up
 * to eight slots. Any Write marks its slot with 255, and Read returns buffers only for marked
 * slots.
 */
using System;

namespace calrero
{
	[Serializable]
	public class Controllers
	{
		public int[] controllers;
		
		private byte[][] io;
		private byte[][] data;
		private byte[][] program;

		int maxctr=8;

		public Controllers()
		{
			controllers = new int[maxctr];
			io = new byte[maxctr][];
			data = new byte[maxctr][];
			program = new byte[maxctr][];
		}

		public void Write(int ctr,int mtype,byte[] buff)
		{
			controllers[ctr]=255;
			switch (mtype)
			{
				case 0: io[ctr]=buff;
						break;
				case 1: data[ctr]=buff;
						break;
				case 2: program[ctr]=buff;
						break;
			}
		}

		public byte[] Read(int ctr,int mtype)
		{

			// A slot never written gives a one-byte zeroed array, and so does an unknown mtype. A
			// marked slot whose mtype buffer was never set returns null.
			if (controllers[ctr]!=255) return new byte [1];

			switch (mtype)
			{
				case 0:  	return io[ctr];
				case 1: 	return data[ctr];
				case 2: 	return program[ctr];
			}
			return new byte[1];
		}
	}
}
