/*
 * An in-process PLC simulator. All of its state lives in three static byte banks: I/O bits, data
 * memory and the program. Scan interprets the program bank one opcode at a time. Contact and coil
 * helpers address bits in the I/O bank, and word and byte helpers address data memory through
 * AddrBanked. Network functions go through a static FDSimulator to other nodes, message records go
 * into a DataTable that NewData must create first, and SaveState and RestoreState copy the banks
 * to and from fsimstate.bin in the working directory. Scan and NREAD run under a lock on the
 * NetPlc type.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.IO;
using calrero;
using Compress;

namespace calrero
{ 
	/// <summary>
	/// Gives a property grid a drop-down with four interface names. GetStandardValuesExclusive is
	/// not overridden and defaults to false, so other text can still be typed in.
	/// </summary>
	public class InterfaceTypeConverter : StringConverter
	{
		// Sets the return value for the Standard Values picker.
		public override bool GetStandardValuesSupported( ITypeDescriptorContext context )
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues( ITypeDescriptorContext context )
		{
			return new StandardValuesCollection( new string[] {"RS232", "RS485", "TOYOPUC", "CPUISA"} );
		}
	}

	public class NetPlc
	{
		private static FDSimulator fds = new FDSimulator();
		public static DataSet channels;
		public static DataTable datatable;
		public static string[] msgtable;

		public static DataView dataview;

		private static string _ctrType = "NETPLC";
		/// <summary>
		/// The I/O bank has 257 bytes. Byte 256 holds the status (SetStatus, GetStatus), and Scan
		/// writes the scan counter into bytes 253 and 254.
		/// </summary>
		private static int _ctrIOSize=257;			//*** [0] ptr
		private static int _ctrMemorySize=16384;	//*** [1] ptr
		private static int _ctrProgramSize=16384;		   //**** [2] ptr

		private static string statefile="fsimstate.bin";
		/// <summary>
		/// Banks by index: 0 is I/O, 1 is data memory, 2 is the program. Init and RestoreState
		/// replace the whole array.
		/// </summary>
		private static byte[][] _Memory = { new byte[_ctrIOSize] , new byte[_ctrMemorySize], new byte[_ctrProgramSize]};

		
		private static int Seconds=0;
		/// <summary>
		/// Indexed by the result of COP; it gives the number of bytes IP moves after each opcode.
		/// For example lALT (COP 11) takes 10 bytes, matching its reads of IP+3 to IP+9.
		/// </summary>
		public static int[] OpLength={2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 10, 4, 4, 2, 2, 2, 0, 0, 0, 2, 0, 0, 0, 2, 0, 0, 0, 0, 2, 2, 0 };

		private static int Scans=0;

		/// <summary>
		/// Rung state used by DoCop. cresult is the AND of the contacts so far. orresult is -1
		/// while no OR block is open, and otherwise 0 or 1.
		/// </summary>
		private static int IP=0;
		private static bool cresult=true;
		private static int oplen;
		private static int orresult;

		/// <summary>
		/// Set by PSETNODE and used as the node for PREAD.T.
		/// </summary>
		private static int currnode=0;

		public static int GetScans()
		{
			return Scans;
		}

		public static bool SetMode
		{
			get	{return fds.SetMode; }
			set {fds.SetMode=value;	}
		}

		public NetPlc()
		{
		}

		public static bool UnloadDLL()
		{
			return fds.UploadDLL();
		}

		public static int SetComPort(byte port)
		{
			return fds.SetComPort(port);
		}

		public static int SetInterface(int num)
		{
			return fds.SetInterface(num);
		}

		public static DataTable GetMessages(string dt)
		{
			// "Сегодня" returns the live table. Any other value names a file dt + ".datatable" in
			// the working directory.
			if (dt=="Сегодня")
			{
				return datatable;
			}

			string fname=dt+".datatable";

			// Gives null when the file is missing or resolves outside the working directory, and
			// an empty table when it cannot be read.
			if (IsInWorkingFolder(fname) && File.Exists(fname))
			{
				DataTable tbl;
				try
				{
					Impex impex = new Impex();
					tbl=(DataTable)impex.ImportData(fname);
					impex=null;
				}
				catch
				{
					tbl=new DataTable();
				}
				return tbl;
			}
			else
				return null;

		}

		public static bool CheckMessages(string dt)
		{
			if (dt=="Сегодня")
			{
				return true;
			}

			string fname=dt+".datatable";

			if (IsInWorkingFolder(fname) && File.Exists(fname))
			{
				return true;
			}
			else
				return false;

		}

		private static bool IsInWorkingFolder(string fname)
		{
			try
			{
				// The separator is appended so that a directory "C:\work" does not match
				// "C:\work2\x". The comparison ignores case, and any path error gives false.
				string baseDir=Path.GetFullPath(".");
				if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
					baseDir+=Path.DirectorySeparatorChar;
				string full=Path.GetFullPath(fname);
				return full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
			}
			catch
			{
				return false;
			}
		}

		public static void Init()
		{
			byte[][] mem=
			{
				new byte[_ctrIOSize],					//0 - ctrIO
				new byte[_ctrMemorySize],				//1 - ctrData
				new byte[_ctrProgramSize]				//2 - ctrProg
			};
 
			// The banks are replaced by zeroed ones, so the loaded program and all memory are
			// lost.
			_Memory=mem;
		}

		

		public static void NewData()
		{
			DataColumn column;
			// Must run before AddRecord or AddRecordData, which add rows through dataview.
			datatable = new DataTable("DATAEVENTS");

			// Create new DataColumn, set DataType, ColumnName and add to DataTable.    
			column = new DataColumn("DATA", typeof(UInt64));
			datatable.Columns.Add(column);

			dataview = new DataView(datatable);
		}

		public static int GetPackedDT()
		{
			DateTime now=DateTime.Now;
			// Packs the time into 16 bits: seconds/2 in bits 0–4, minutes in bits 5–10, hours in
			// bits 11–15. For 13:45:30 this is 15 + 1440 + 26624 = 28079.
			return now.Second/2+now.Minute*32+now.Hour*2048;
		}

		public static void AddRecordData(int group,int mes,int addr)
		{
			DataRowView rw=dataview.AddNew();
			rw.BeginEdit();
			// Layout of the 64 bits: group from bit 48, message number in bits 32–47, packed time
			// in bits 16–31, and the data word read at addr in bits 0–15.
			rw["DATA"]=((UInt64)group<<48)+((UInt64)mes<<32)+((UInt64)GetPackedDT()<<16)+((UInt64)GetWord(addr));
			rw.EndEdit();

		}

		public static void AddRecord(int group,int mes)
		{
			DataRowView rw=dataview.AddNew();
			rw.BeginEdit();
			// Same layout as AddRecordData, with the low 16 bits left zero.
			rw["DATA"]=((UInt64)group<<48)+((UInt64)mes<<32)+((UInt64)GetPackedDT()<<16);
			rw.EndEdit();

		}

		public static string RestoreState()
		{
			string res="Состояние успешно восстановлено из "+statefile;
			// Opened outside the try block, so a missing file throws straight to the caller.
			Stream fileStream = new FileStream(statefile, FileMode.Open);
			try
			{	
				BinaryReader reader = new BinaryReader(fileStream);
				int count=reader.ReadInt32();
				byte[][] mem=new byte[count][];
				for (int i=0;i<count;i++)
				{
					int len=reader.ReadInt32();
					mem[i]=reader.ReadBytes(len);
				}
				// _Memory is replaced only after every bank has been read; a read error keeps the
				// old banks and rethrows once the file is closed.
				_Memory = mem;
			}
			catch(Exception ex)
			{
				res="Неудача при восстановлении. Причина:\n\r"+ex.Message;
				throw;
			}
			finally
			{
				fileStream.Close();
			}
			return res;
		}
		
		public static string SaveState()
		{
			Stream fileStream = null;
			string res="Состояние успешно сохранено в "+statefile;

			try
			{	
				// FileMode.Create truncates any existing file.
				fileStream = new FileStream(statefile, FileMode.Create, FileAccess.Write, FileShare.None);
				BinaryWriter writer = new BinaryWriter(fileStream);
				// File layout: an Int32 bank count, then for each bank an Int32 length followed by
				// its bytes, which is the order RestoreState reads.
				writer.Write(_Memory.Length);
				for (int i=0;i<_Memory.Length;i++)
				{
					writer.Write(_Memory[i].Length);
					writer.Write(_Memory[i]);
				}
				writer.Flush();
			}
			catch(Exception ex)
			{
				res="Неудача при сохранении. Причина:\n\r"+ex.Message;
				throw;
			}
			finally
			{
				if (fileStream!=null) fileStream.Close();
			}

			return res;

		}
	
		public static string GetControllerType()
		{
			return _ctrType;
		}

		public static bool SetStatus(byte b)
		{
			_Memory[0][256]=b;
			return true;
		}

		public static byte GetStatus()
		{
			return _Memory[0][256];
		}


		/// <summary>
		/// slot picks the bank from 0 to 2 and addr is a raw index, with no banking. An index out
		/// of range gives false, and the bytes copied before it stay copied.
		/// </summary>
		public static bool PLCReadBytes(int slot,byte[] buffer,int  size,int  addr)
		{
			bool res=true;
			try
			{	
				for (int i=0;i<size;i++)
				{
					buffer[i]=_Memory[slot][addr+i];
				}
			
			}
			catch
			{
				res=false;
			}
			
			return res;
		}

		//Writes size bytes from buffer to plc memory starting at addr
		public static bool PLCWriteBytes(int slot, byte[] buffer, int size, int addr)
		{
			bool res=true;
			try
			{
				for (int i=0;i<size;i++)
				{
					_Memory[slot][addr+i]=buffer[i];
				}
				
				
			}
			catch
			{
				res=false;
			}
			return res;
		}

		public static void Scan(int sec)
		{
			lock(typeof(NetPlc))
			{
				Seconds=sec;
				// Every scan starts at program byte 0 with a fresh rung. It stops at lEND, at a
				// jump to address 0, or when IP reaches the end of the program bank.
				IP=0;
				orresult=-1;
				cresult=true;
				int rescop;
				byte cop;
  
				while (IP<_ctrProgramSize)
				{
					cop=_Memory[2][IP];
					rescop=COP(cop);
					if (rescop!=-1)
						oplen=OpLength[rescop];
					else
						oplen=2;
					bool res=DoCop(rescop);
					if (!res) break;
					// Jumps set oplen to 0, so IP stays on the jump target.
					IP+=oplen;
				}		
				Scans++;
				// The low 16 bits of the scan counter are stored low byte first.
				_Memory[0][253]=(byte)(Scans&0xff);
				_Memory[0][254]=(byte)((Scans>>8)&0xff);
			}
		}

		private static void EndOfCircuit()
		{
			orresult=-1;
			cresult=true;
		}

		/// <summary>
		/// Returns false only for lEND or a jump to 0, which ends the scan.
		/// </summary>
		private static bool DoCop(int cop)
		{

			int param;
			int pos;
			switch (cop)
			{
				case 0x00:    //lEMPTY
					break;
				case 0x01:     //lNO
					cresult&=GetContact(GetIO(IP));
					break;
				case 0x02:    //lNC
					cresult&=!GetContact(GetIO(IP));
					break;
				case 0x03:    //lORNO
					// The first OR contact opens the block at 0. Each later OR contact sets it to
					// 1 when it conducts, and the closing ORENDNO or ORENDNC ANDs the block into
					// cresult. For A off (lORNO) and B on (lORENDNO), orresult is 1 and cresult
					// stays true.
					if (orresult==-1) orresult=0;
					if (GetContact(GetIO(IP))) orresult|=1;
					break;
				case 0x04:    //lORNC
					if (orresult==-1) orresult=0;
					if (!GetContact(GetIO(IP))) orresult|=1;
					break;
				case 0x05:    //lORENDNO
					if (GetContact(GetIO(IP))) orresult|=1;
					cresult&=(orresult==1);
					break;
				case 0x06:    //lORENDNC
					if (!GetContact(GetIO(IP))) orresult|=1;
					cresult&=(orresult==1);
					break;

				case 0x07:    //lLDBIT
					// Adds 2 on top of OpLength[7], so four bytes are skipped in all.
					IP+=2;
					break;
				case 0x08:    //lOUT 
					// Sets the coil whatever cresult is. lOUTNOT clears it the same way, and only
					// lSET copies cresult.
					SetContact(GetIO(IP),true);
					EndOfCircuit();
					break;
				case 0x09:    //lOUTNOT
					SetContact(GetIO(IP),false);
					EndOfCircuit();
					break;
				case 0x0A:    //lSET 
					SetContact(GetIO(IP),cresult);
					EndOfCircuit();
					break;
				case 0x0B:     //lALT
					int coil=GetIO(IP);
					// The function runs only on a rising edge: cresult is true while the coil
					// still holds false from the last scan. The coil then takes cresult, so the
					// function does not run again until the rung goes false and then true.
					if ((cresult)&&(!GetContact(coil)))
					{
						// The function number is one byte; source, destination and count are
						// big-endian words.
						param =GetByteDirect(IP+3);
						int src=(GetByteDirect(IP+4)*256+GetByteDirect(IP+5));
						int dst=(GetByteDirect(IP+6)*256+GetByteDirect(IP+7));
						int nbytes=(GetByteDirect(IP+8)*256+GetByteDirect(IP+9));
						RunFunc(coil,param,src,dst,nbytes);
					}
					SetContact(coil,cresult);
					EndOfCircuit();
					break;
				// The limit is at IP+2 and the count at IP+3, stored in the program bank itself.
				// With limit 3, the first two scans with cresult true set the coil, and the third
				// clears it and sets coil+1. Later scans change nothing until cresult goes false,
				// which resets the count and both bits.
				case 0x0C:     //lCNTN2
					coil=GetIO(IP);

					if (cresult)
					{
						param =GetByteDirect(IP+2);
						pos=GetByteDirect(IP+3);
						if (pos<param)
						{
							pos=pos+1;
							SetByteDirect(IP+3,pos);
							if (pos==param)
							{
								SetContact(coil,false);
								SetContact(coil+1,true);
							}
							else
							{
								SetContact(coil,true);
							}
						}
					}
					else
					{
						SetByteDirect(IP+3,0);
						SetContact(coil,false);
						SetContact(coil+1,false);
					}
					EndOfCircuit();
					break;
				case 0x0D:     //lCNTN1
					coil=GetIO(IP);
					// coil+1 resets the count and clears the done bit coil+2.
					if (GetContact(coil+1))
					{
						SetByteDirect(IP+3,0);   //bc max=0
						SetContact(coil+2,false);
					}

					if (cresult)
					{
						param =GetByteDirect(IP+2);
						pos=GetByteDirect(IP+3);
						if (pos<param)
						{
							// The coil holds last scan's cresult, so only rising edges are
							// counted; coil+2 is set when the count reaches the limit.
							if (!GetContact(coil))
							{
								pos=pos+1;
								SetByteDirect(IP+3,pos);
								if (pos==param)
								{
									SetContact(coil+2,true);
								}
							}
						}
					}
					SetContact(coil,cresult);
					EndOfCircuit();
					break;

				case 0x0E:     //lSTL
					break;

				case 0x0F:     //lEND
					return false;
				case 0x10:     //lJZC
					if (cresult)
					{
						// GetAddr decodes the target from the opcode and next byte.
						IP=GetAddr(IP);
						oplen=0;   //we just arrived here
					}
					EndOfCircuit();
					break;
				case 0x14:     //lJNC
					if (!cresult)
					{
						IP=GetAddr(IP);
						oplen=0;
					}
					EndOfCircuit();
					break;
				case 0x18:      //lJMP
					IP=GetAddr(IP);
					if (IP==0) return false;   //avoid cyclyngt to 0
					oplen=0;
					EndOfCircuit();
					break;
			}

			return true;
		}

		private static int AddrBanked(int memaddr)
		{
			// Addresses below 2048 are unchanged. Above that, bits 0–10 are kept and bits 12 and
			// up move down one place, so bit 11 is dropped. 4100 maps to 2052, and 4096 and 6144
			// both map to 2048.
			if (memaddr<2048) return memaddr;
			int bank=(memaddr>>1)& 0xF800;
			
			int addr=memaddr&0x7FF;
			return bank+addr;
		}

		private static int AddrPlc2Sim(int memaddr,ref int reg)
		{
			// Below 2048 the address is read as a bit address and gives byte addr>>3 in bank 0.
			// Otherwise it is mapped into bank 1 as AddrBanked maps it.
			if (memaddr<2048) 
			{
				reg=0;
				return memaddr>>3;
			}
			reg=1;
			
			int bank=(memaddr>>1)& 0xF800;
			
			int addr=memaddr&0x7FF;
			return bank+addr;
		}
		
		public static bool NREAD(int n,int s,int d,int r)
		{
			byte[] buff;
			bool result=true;
			int bufadr=0;

			// Scan calls this through RunFunc while it already holds this lock; Monitor locks are
			// reentrant, so the same thread is not blocked.
			lock(typeof(NetPlc))
			{ 
				fds.SetNode=(short)n;
				buff=new byte[r];

				if (s <2048)
				{
					result=fds.PlcReadIO(ref buff,r,s>>3); 
				}
				else
				{
					result=fds.PlcReadMem(ref buff,r,AddrBanked(s));
				}
				// Local memory changes only on a successful read.
				if (result)
				{
	
					if (d<2048) 
					{
						bufadr=d>>3;
						for (int i=0;i<r;i++) _Memory[0][bufadr+i]=buff[i];
					}
					else
					{
						bufadr=AddrBanked(d);
						for (int i=0;i<r;i++) _Memory[1][bufadr+i]=buff[i];
					}
				}

			}

			return result;
		}

		private static void RunFunc(int coil,int n,int s,int d,int r)
		{

			byte[] buff;
			bool result=true;
			int bufadr=0;
			int i;
			int _src,_dst;
			int pos;
			int end;

			// Most functions report their result on bit coil+1.
			switch (n)
			{
				case 44:		//PSETNODE
					currnode=fds.SetNode=(short)s;
					break;
					
				case 45:		//PREAD.T  
					result=NREAD(currnode,s,d,r);
					SetContact(coil+1,result);
					break;

				case 46:		//PWRITE.T
					buff=new byte[r];

					if (s<2048) 
					{
						bufadr=s>>3;
						for (i=0;i<r;i++) buff[i]=_Memory[0][bufadr+i];
					}
					else
					{
						bufadr=AddrBanked(s);
						for (i=0;i<r;i++) buff[i]=_Memory[1][bufadr+i];
					}
					// The remote destination always goes through AddrBanked, even when d is below
					// 2048.
					result=fds.PlcWriteMem(buff,r,AddrBanked(d));
					SetContact(coil+1,result);
					break;
				case 47:		//MSG
					AddRecord(s,d);
					break;
				case 48:		//MSGDATA
					AddRecordData(s,d,r);
					break;
					
				case 49:		//если - Скан			
					if (Scans%s==d) result=true; else result=false;
					SetContact(coil+1,result);
					break;
				case 50:		//если - Больше
					result=false;
					try
					{
						// Index errors from GetWord are caught and give false.
						if (GetWord(s)>GetWord(d)) result=true;
					}
					catch {}
					SetContact(coil+1,result);
					break;
				case 51:		//если - Меньше
					result=false;
					try
					{
						if (GetWord(s)<GetWord(d)) result=true;
					}
					catch {}
					SetContact(coil+1,result);
					break;
				case 52:		//если - Равно
					result=false;
					try
					{
						if (GetWord(s)==GetWord(d)) result=true;
					}
					catch {}
					SetContact(coil+1,result);
					break;
				case 53:		//если - Событие  t
					try
					{
					}
					catch {}
					break;
				case 54:		//t
					// A running average: d holds the average and d+2 the sample count. With
					// average 10, count 1 and a new value 16, the count becomes 2 and the average
					// 10 + (16-10)/2 = 13. While coil+1 is off, the average restarts at the
					// current value.
					int res=GetWord(d+2)+1;
					if (!GetContact(coil+1))
					{
						SetWord(d+2,1);   
						SetWord(d,(short)GetWord(s));
					}
					else
					{
						SetWord(d+2,(short)res);   
						int val1=GetWord(s);
						int val2=GetWord(d);		  
						int val=(int)(((double)val1-(double)val2)/res);
						SetWord(d,(short)(val2+val));
					}
					break;

				case 55:		//IMM
					SetWord(s,(short)d);
					break;
				case 56:		//MOVB
                    int bnk=0;
					_src=AddrPlc2Sim(s,ref bnk);
					int dbnk=0;
					_dst=AddrPlc2Sim(d,ref dbnk);
					// MOVB copies r bytes; MOVW below copies r two-byte words.
					for (i=0;i<r;i++) _Memory[dbnk][_dst+i]=_Memory[bnk][_src+i];
					break;
				case 57:		//MOVW
					bnk=0;
					_src=AddrPlc2Sim(s,ref bnk);
					dbnk=0;
					_dst=AddrPlc2Sim(d,ref dbnk);

					for (i=0;i<r;i++)
					{
						_Memory[dbnk][_dst+i*2]=_Memory[bnk][_src+i*2];
						_Memory[dbnk][_dst+1+i*2]=_Memory[bnk][_src+1+i*2];
					}

					break;
				case 58:		//IFMAX
					// While coil+1 is off, d is reset to 0; otherwise it keeps the larger of the
					// two words.
					if (!GetContact(coil+1)) 
					{
						SetWord(d,0);
					}
					else
						SetWord(d,(short)(System.Math.Max(GetWord(s),GetWord(d))));
					break;

				case 59:	//t----if less than constant
					result=false;
					try
					{
						if (GetWord(s)<d) result=true;
					}
					catch {}
					SetContact(coil+1,result);
					break;

				case 60:	//t----if GREATER than constant
					result=false;
		
					try
					{
						if (GetWord(s)>d) result=true;
					}
					catch {}
					SetContact(coil+1,result);
					break;

				case 61:	//WRM
					result=false;
					try
					{
						// The sum is cut to 16 bits by the cast to short.
						SetWord(r,(short)(GetWord(s)+GetWord(d)));
						result=true;
				
					}
					catch {}
					break;

				case 62:	//FFIFO
					result=false;
					try
					{
						// The table at s has 100 entries of 4 bytes, with the value at s+4+4i and
						// its counter at s+2+4i. While coil+1 is on, all counters and word r are
						// cleared. Otherwise r counts up and so does the counter of the first
						// entry whose value is at least GetWord(d).
						if (GetContact(coil+1))
						{
							for (i=0;i<100;i++)
							{
								SetWord(s+2+(i*4),0);
							}
							SetWord(r,0);
						}
						else
						{
							pos=s+4;
							end=GetWord(d);
							SetWord(r,(short)(GetWord(r)+1));
							for (i=0;i<100;i++)
							{
								int valtt=GetWord(pos);
								if (valtt>=end)
								{
									SetWord(pos-2,(short)(GetWord(pos-2)+1));
									break;
						
								}
								pos+=4;
							}
					
						}	 
						result=true;
				
					}
					catch {}
					
					break;
			}
		}

		public static void SetBit(int addr,bool value)
		{
			// Bit address split: the byte is addr>>3 and the bit is addr&7. Bytes below 256 are in
			// the I/O bank; higher ones go through AddrBanked into data memory. For example, 2051
			// is bit 3 of byte 256 in bank 1.
			int adr=addr>>3;
			int shift=1<<(addr&0x7);
			if (adr<256)
			{
				if (value) _Memory[0][adr]=(byte)(_Memory[0][adr]|shift);
				   else _Memory[0][adr]=(byte)(_Memory[0][adr]&(255^shift));
			}
			else
			{
				adr=AddrBanked(adr);
				if (value) _Memory[1][adr]=(byte)(_Memory[1][adr]|shift);
				else _Memory[1][adr]=(byte)(_Memory[1][adr]&(255^shift));
			}
		}

		public static bool GetBit(int addr)
		{
			int adr=addr>>3;
			int shift=1<<(addr&0x7);
			if (adr<256)
			{
				return ((_Memory[0][adr]&shift)!=0);
			}
			else
			{
				adr=AddrBanked(adr);
				return ((_Memory[1][adr]&shift)!=0);
			}
		}

		public static void SetWord(int adr,short v)
		{
			int i=AddrBanked(adr);
			// Little-endian: bytes 0x34, 0x12 read back through GetWord as 0x1234. GetWord returns
			// an unsigned value from 0 to 65535.
			_Memory[1][i]=(byte)(v&0xFF);
			_Memory[1][i+1]=(byte)((v>>8)&0xFF);
		}

		public static int GetWord(int adr)
		{
			int i=AddrBanked(adr);
			return (_Memory[1][i]+_Memory[1][i+1]*256);
		}

		public static void SetByte(int adr,int v)
		{
			int i=AddrBanked(adr);
			_Memory[1][i]=(byte)(v&0xFF);
		}

		public static int GetByte(int adr)
		{
			int i=AddrBanked(adr);
			return _Memory[1][i];
		}
	
		private static int GetAddr(int ip)
		{
			// Low 4 bits of the first byte times 512, plus the second byte times 2, so the target
			// is even and no more than 8190. Bytes 0x01, 0x10 give 544.
			int addr=(_Memory[2][ip]&0xF)<<9;
			addr+=_Memory[2][ip+1]<<1;
			return addr;
		}

		private static int GetIO(int ip)
		{
			// Low 3 bits of the first byte form bits 8–10, so the bit address runs from 0 to 2047
			// and its byte (addr>>3) fits the I/O bank.
			int addr=(_Memory[2][ip]&7)<<8;
			int chn=_Memory[2][ip+1];
			return addr+chn;
		}

		private static int GetByteDirect(int ip)
		{
			return _Memory[2][ip];
		}

		private static void SetByteDirect(int ip,int val)
		{
			_Memory[2][ip]=(byte)val;
		}


		public static void SetContact(int addr,bool value)
		{
			// Contacts always use the I/O bank directly, with no banking.
			int adr=addr>>3;
			int shift=1<<(addr&0x7);
			if (value) _Memory[0][adr]=(byte)(_Memory[0][adr]|shift);
			   else _Memory[0][adr]=(byte)(_Memory[0][adr]&(255^shift));
		}

		public static bool GetContact(int addr)
		{
			int adr=addr>>3;
			int shift=1<<(addr&0x7);
			int val=_Memory[0][adr];
			return ((val&shift)!=0);
		}

		public static int COP(byte opcode)
		{
			// The opcode is the top 5 bits of the byte. Other values are masked with 28 so that
			// jump opcodes can keep address bits in the low bits of the byte, bits GetAddr also
			// reads. For example 0x89 gives 17, which is masked to 16 (lJZC), and 0xA0 gives 20
			// (lJNC).
			int cop=opcode>>3;
			if (cop<=0xF||cop==29||cop==30)
			{
				return cop;
			}
			cop&=28;
			switch (cop)
			{
				case 0x10:
				case 0x14:
				case 0x18:
					break;
				default:
					return -1; 
			}
			return cop;
		}

	}
}
