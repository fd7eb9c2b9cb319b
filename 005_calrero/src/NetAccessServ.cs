/*
 * Implements Channels.IPlc by passing each call straight to the static NetPlc members, so this
 * class keeps no state of its own.
 */
using System.Data;
using Channels;

namespace calrero
{
	public class NetAccessServ:Channels.IPlc
	{

		public bool GetBit(int addr)
		{
			return NetPlc.GetBit(addr);
		}

		public void SetBit(int addr, bool bit)
		{
			NetPlc.SetBit(addr,bit);
		}

		public int GetWord(int addr)
		{
			return NetPlc.GetWord(addr);
		}

		public void SetWord(int addr, int w)
		{
			// The int is cast to short, so values outside -32768..32767 keep only their low 16
			// bits; for example, 70000 becomes 4464.
			NetPlc.SetWord(addr,(short)w);
		}

		public int GetByte(int addr)
		{
			return NetPlc.GetByte(addr);
		}

		public void SetByte(int addr, int w)
		{
			// The value is narrowed to short the same way before NetPlc.SetByte receives it.
			NetPlc.SetByte(addr,(short)w);
		}

		public int GetScanTime()
		{
			return NetPlc.GetScans();
		}

		public DataTable GetCurrentMessages(string dt)
		{
			return NetPlc.GetMessages(dt);
		}

		public bool CheckCurrentMessages(string dt)
		{
			return NetPlc.CheckMessages(dt);
		}

		public void StoreMessage(int group, int val)
		{
			NetPlc.AddRecord(group,val);
		}

	}
}
