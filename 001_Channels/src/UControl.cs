using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Timers;


namespace Channels
{
	public interface IPlc{
		bool GetBit(int addr);
		void SetBit(int addr, bool bit);
		int  GetWord(int addr);
		void SetWord(int addr,int w);
		int  GetByte(int addr);
		void SetByte(int addr,int w);
		void StoreMessage(int group,int val);
		int  GetScanTime();
		DataTable GetCurrentMessages(string dt);
		bool CheckCurrentMessages(string dt);
	}

	public interface ISerializable{
		object[] SerializeObject();
		void DeserializeObject(object[] so); 
	}
	public interface IBase{
		string    cName   { get;set;}
		string    cType   { get;set;}
		Point     cLocation { get;set;}
		Size      cSize { get;set;}
		UControl  cObject { get;}
		object[]  SerializeObject();
		void      DeserializeObject(object[] so);
		void      ShowProperty();
		void      ShowControl();
		void      ClickControl();
		void      AnimateControl();
		int       Value();
		int       Sync();
	}
}
