using System;
using System.IO;

namespace Compress.Lzss
{
	/// <summary>
	/// LZSS packer of the project's files: a 4096-byte ring, matches of 3..18 bytes.
	/// Each group of eight items starts with a flag byte; a set bit is a literal byte,
	/// a clear bit a match of two bytes (ring position, 12 bits, and length-3, 4 bits).
	/// </summary>
	public class lzss
	{
		const int N = 4096;
		const int F = 18;
		const int THRESHOLD = 2;
		const int MAXCHAIN = 256;

		public lzss()
		{
		}

		/// <summary>Packs the stream from its current position to its end into the file.</summary>
		public void Encode(Stream input, string file)
		{
			MemoryStream src = new MemoryStream();
			input.CopyTo(src);
			byte[] data = src.ToArray();
			using(FileStream fs = new FileStream(file, FileMode.Create))
			{
				byte[] packed = Encode(data);
				fs.Write(packed, 0, packed.Length);
			}
		}

		/// <summary>Unpacks the file and writes the result into the stream.</summary>
		public void Decode(string file, Stream output)
		{
			byte[] data = File.ReadAllBytes(file);
			byte[] plain = Decode(data);
			output.Write(plain, 0, plain.Length);
		}

		public static byte[] Encode(byte[] data)
		{
			MemoryStream outs = new MemoryStream();
			int[] head = new int[1 << 16];
			int[] prev = new int[data.Length];
			for(int k = 0; k < head.Length; k++)
				head[k] = -1;
			byte[] group = new byte[1 + 2 * 8];
			int glen = 1, bit = 0;
			group[0] = 0;
			int i = 0;
			while(i < data.Length)
			{
				int bestlen = 0, bestpos = 0;
				if(i + THRESHOLD < data.Length)
				{
					int chain = 0;
					for(int j = head[Hash(data, i)]; j >= 0 && i - j < N - F && chain < MAXCHAIN; j = prev[j], chain++)
					{
						int len = 0;
						while(len < F && i + len < data.Length && data[j + len] == data[i + len])
							len++;
						if(len > bestlen)
						{
							bestlen = len;
							bestpos = j;
							if(len == F)
								break;
						}
					}
				}
				int step;
				if(bestlen > THRESHOLD)
				{
					int pos = (bestpos + N - F) & (N - 1);
					group[glen++] = (byte)(pos & 0xFF);
					group[glen++] = (byte)(((pos >> 4) & 0xF0) | (bestlen - THRESHOLD - 1));
					step = bestlen;
				}
				else
				{
					group[0] |= (byte)(1 << bit);
					group[glen++] = data[i];
					step = 1;
				}
				for(int k = 0; k < step; k++, i++)
				{
					if(i + THRESHOLD < data.Length)
					{
						int h = Hash(data, i);
						prev[i] = head[h];
						head[h] = i;
					}
				}
				if(++bit == 8)
				{
					outs.Write(group, 0, glen);
					group[0] = 0;
					glen = 1;
					bit = 0;
				}
			}
			if(bit > 0)
				outs.Write(group, 0, glen);
			return outs.ToArray();
		}

		public static byte[] Decode(byte[] data)
		{
			MemoryStream outs = new MemoryStream();
			byte[] ring = new byte[N];
			for(int k = 0; k < N - F; k++)
				ring[k] = 0x20;
			int r = N - F;
			int flags = 0, bits = 0;
			int i = 0;
			while(i < data.Length)
			{
				if(bits == 0)
				{
					flags = data[i++];
					bits = 8;
					continue;
				}
				if((flags & 1) != 0)
				{
					byte c = data[i++];
					outs.WriteByte(c);
					ring[r] = c;
					r = (r + 1) & (N - 1);
				}
				else
				{
					if(i + 1 >= data.Length)
						throw new InvalidDataException("Повреждённый архив");
					int pos = data[i] | ((data[i + 1] & 0xF0) << 4);
					int len = (data[i + 1] & 0x0F) + THRESHOLD + 1;
					i += 2;
					for(int k = 0; k < len; k++)
					{
						byte c = ring[(pos + k) & (N - 1)];
						outs.WriteByte(c);
						ring[r] = c;
						r = (r + 1) & (N - 1);
					}
				}
				flags >>= 1;
				bits--;
			}
			return outs.ToArray();
		}

		static int Hash(byte[] d, int i)
		{
			return ((d[i] << 8) ^ (d[i + 1] << 4) ^ d[i + 2]) & 0xFFFF;
		}
	}
}
