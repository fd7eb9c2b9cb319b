/*
 * Shows one watched simulator location as a movable panel: in bit mode, eight I/O bits drawn as a
 * column of lamps with their signal names; in memory mode, four text lines (memtext) decoded from
 * a data buffer. A host calls ReadData to refresh data and WriteData to push user edits, which are
 * flagged by dataready. Started gates refreshing, and in bit mode its changes register or release
 * the address with the HardwareMonitor. The address is edited in abox and checked by
 * ChangeAddress, while values are edited line by line in the textBox2 overlay and parsed back into
 * data by DataStopEditing. Serialize and Deserialize carry the mode, bases, range, position,
 * width, names, address and id in a 64-slot object array.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using FSim;

namespace calrero
{
	public partial class Memslot : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Address entry box, hidden until label2 is double-clicked; its text is in base abase.
		/// </summary>
		private System.Windows.Forms.TextBox abox;
		/// <summary>
		/// Overlay editor for one memtext line, positioned by StartEditing.
		/// </summary>
		private System.Windows.Forms.TextBox textBox2;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private int oldaddr;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItem7;
		/// <summary>
		/// Buffer from the previous ReadData, compared against the new one to detect changes.
		/// </summary>
		private byte[] olddata;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private HardwareMonitor hm;
		/// <summary>
		/// cbase is the base of displayed values; abase is the base of the address, octal by
		/// default.
		/// </summary>
		int cbase=10;
		int abase=8;
		/// <summary>
		/// Valid address window, set in InitCold and used by ChangeAddress, ReadData and
		/// label2_Paint.
		/// </summary>
		int minaddr=0;
		int maxaddr=0;
		/// <summary>
		/// A negative value means no address is set.
		/// </summary>
		int memaddr=00000;
		/// <summary>
		/// Length of data in bytes: 1 in bit mode, 16 in memory mode.
		/// </summary>
		int datasize = 2;
		public bool bintype=false;
		private byte[] data;
		/// <summary>
		/// Bytes per displayed value (1, 2 or 4), used when parsing edits.
		/// </summary>
		int Bytes=2;
		int startx;
		bool _started=false;
		/// <summary>
		/// Set by bit toggles and text edits; WriteData writes only while it is set, then clears
		/// it.
		/// </summary>
		bool dataready=false;
		Random	rnd=new Random();
		/// <summary>
		/// Eight bit names; an entry of "???" makes label2_Paint show that bit's octal address
		/// instead.
		/// </summary>
		public string[] signames=null;
		public string[] snames=null;
		private System.Windows.Forms.Panel panel1;
		Font	bigfont=new Font("Arial Narrow",20);
		private System.Windows.Forms.ImageList imageList1;

		/// <summary>
		/// An id above 127 selects memory mode with a 16-byte buffer; otherwise it is bit mode with
		/// one byte. For example, id 200 gives memory mode and id 5 gives bit mode.
		/// </summary>
		public Memslot(HardwareMonitor h,int id)
		{
			if(h.telsadex.project!=null)
				prjsettings=h.telsadex.project.prjprop;
			idx=id;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// blank placeholders for the three slot pictures when the resources have none
			for(int i=imageList1.Images.Count;i<3;i++)
				imageList1.Images.Add(new Bitmap(16,16));
			this.hm=h;
			int type=1;
			bool _bintype=true;
			if(id>127){
				_bintype=false;
				type=16;
			}

			if(prjsettings!=null){
				switch(prjsettings.СистемаСчисления){
					case "16":
						Cbase=16;
						break;
					case "8":
						Cbase=8;
						break;
					case "10":
						Cbase=10;
						break;
					default:
						Cbase=16;
						break;
				}

				// "Двойное слово" (double word) gives 4 bytes and "Байт" (byte) gives 1; anything
				// else gives 2.
				switch(prjsettings.РазмерДанных){
					case "Двойное слово":
						Bytes=4;
						break;
					case "Байт":
						Bytes=1;
						break;
					default:
						Bytes=2;
						break;
				}
			}


			// Runs after the settings are read because bit mode forces Bytes back to 1 here.
			InitCold(type,_bintype);

		}
		/// <summary>
		/// Gates dragging and resizing.
		/// </summary>
		bool CanEdit{
			get{
				return hm.watch.canedit;
			}
		}

		private bool resize=false;
		private System.Windows.Forms.Label resizer;
		private bool hmove=false;
		int editline=0;
		/// <summary>
		/// Four display lines; DataStopEditing joins them to parse the values.
		/// </summary>
		string[] memtext=new string[4];
		bool editing=false;
		/// <summary>
		/// Mouse point inside label2 at press time, used as the drag origin.
		/// </summary>
		Point	hpos=new Point();
		public int idx;

		/// <summary>
		/// One-time setup called from the constructor; it attaches the event handlers, so each call
		/// adds another set.
		/// </summary>
		private void InitCold(int size,bool type)
		{
			bintype=type;
			datasize=size;
			Address=-1;
			data=new byte[datasize];

			// инициализируем массивы имён сигналов
			signames=new string[8];
			snames=new string[8];
			for(int i=0;i<8;++i){
				signames[i]="";
				snames[i]="";
			}

			// Bit addresses lie in 0..0x7ff, and each value is one byte of eight bits.
			if(type){	// все адреса для дискретных переменных находятся в зоне базового контроллера
				minaddr=0;
				maxaddr=0x7ff;
				Bytes=1;
			}
			else{		// все адреса для 16-битовых переменных находятся в зоне расширений
				minaddr=0x800;
				maxaddr=0x7fff;
			}
			Address=-1;
			InitWarm();

			abox.Text=Convert.ToString(memaddr,abase);
			abox.Leave += new System.EventHandler(abox_Leave);
			abox.KeyDown += new System.Windows.Forms.KeyEventHandler(abox_KeyDown);

			textBox2.Enter += new EventHandler(textBox2_Enter);
			textBox2.Leave += new EventHandler(textBox2_Leave);
			textBox2.KeyDown += new System.Windows.Forms.KeyEventHandler(textBox2_KeyDown);

			label1.Paint += new PaintEventHandler(label1_Paint);
			label1.MouseDown+=new MouseEventHandler(label1_MouseDown);
			label1.MouseUp+=new MouseEventHandler(label1_MouseUp);

			label2.Paint +=new PaintEventHandler(label2_Paint);
			label2.DoubleClick +=new EventHandler(label2_DoubleClick);
			label2.MouseDown   +=new MouseEventHandler(hlabel_MouseDown);
			label2.MouseMove   +=new MouseEventHandler(hlabel_MouseMove);
			label2.MouseUp     +=new MouseEventHandler(hlabel_MouseUp);
			label2.MouseLeave  +=new EventHandler(hlabel_MouseLeave);

			resizer.MouseDown += new System.Windows.Forms.MouseEventHandler(resizer_MouseDown);
			resizer.MouseUp += new System.Windows.Forms.MouseEventHandler(resizer_MouseUp);
			resizer.MouseMove += new System.Windows.Forms.MouseEventHandler(resizer_MouseMove);
			resizer.MouseLeave += new System.EventHandler(resizer_MouseLeave);
		}

		/// <summary>
		/// Resets the visible state for the current mode and is reused by Deserialize. Image 1
		/// marks bit addresses below 1024, image 0 higher ones, and image 2 memory mode. Only
		/// memory mode gets the format menu.
		/// </summary>
		private void InitWarm()
		{
			label1.Text="";
			label2.Text="";

			ToolTip t=new ToolTip();
			t.SetToolTip(label2,"id: "+idx.ToString());
			if(bintype){
				Cbase=2;
				label3.Visible=false;
				label1.Visible=true;
				if(memaddr<1024)
					label2.ImageIndex=1;
				else
					label2.ImageIndex=0;
			}
			else{
				label3.Visible=true;
				label1.Visible=false;
				label2.ImageIndex=2;
			}
			textBox2.Visible=false;
			abox.Visible=false;
			if(!bintype){
				label2.ContextMenu=contextMenu1;
			}
			label2.Visible=true;
		}

		/// <summary>
		/// Returns null until the slot has a valid address; slots 0..11 match the reads in
		/// Deserialize.
		/// </summary>
		public object[] Serialize()
		{
			if(!Started)
				return null;
			object[] s=new object[64];
			// просто сложить в массив нижеследующие данные 
			s[0]=bintype;
			s[1]=cbase;
			s[2]=abase;
			s[3]=datasize;
			s[4]=minaddr;
			s[5]=maxaddr;
			s[6]=this.Location;
			s[7]=this.Size;
			s[8]=signames;
			s[9]=Address;
			s[10]=idx;
			s[11]=Bytes;
			return s;
		}

		/// <summary>
		/// A failed cast abandons the rest of the first block, but Bytes is read on its own, so an
		/// array whose slot 11 is missing or not an int keeps the current Bytes. Any failure in the
		/// final block leaves the slot stopped.
		/// </summary>
		public void Deserialize(object[] serialized)
		{
			try{
				bintype=(bool)serialized[0];
				Cbase=(int)serialized[1];
				abase=(int)serialized[2];
				datasize=(int)serialized[3];
				minaddr=(int)serialized[4];
				maxaddr=(int)serialized[5];
				Location=(Point)serialized[6];
				Width=((Size)serialized[7]).Width;
				// Only the width is restored; the height is fixed at the designer size.
				Height=97;
				signames=(string[])serialized[8];
				Address=(int)serialized[9];
				idx=(int)serialized[10];
			}catch{
				// empty
			}
			try{
				Bytes=(int)serialized[11];
			}catch{
			}
			try{
				InitWarm();
				Visible=true;
				Started=true;
				BringToFront();
				GenerateText();
				} catch {
				Started=false;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Memslot));
			this.abox = new System.Windows.Forms.TextBox();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.label2 = new System.Windows.Forms.Label();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.label3 = new System.Windows.Forms.Label();
			this.resizer = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// abox
			// 
			this.abox.BackColor = System.Drawing.SystemColors.Menu;
			this.abox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.abox.Dock = System.Windows.Forms.DockStyle.Right;
			this.abox.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.abox.ForeColor = System.Drawing.SystemColors.MenuText;
			this.abox.Location = new System.Drawing.Point(57, 0);
			this.abox.Name = "abox";
			this.abox.Size = new System.Drawing.Size(72, 38);
			this.abox.TabIndex = 0;
			this.abox.Text = "00000";
			// 
			// textBox2
			// 
			this.textBox2.BackColor = System.Drawing.SystemColors.HighlightText;
			this.textBox2.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox2.Font = new System.Drawing.Font("Lucida Console", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.textBox2.Location = new System.Drawing.Point(40, 56);
			this.textBox2.Multiline = true;
			this.textBox2.Name = "textBox2";
			this.textBox2.Size = new System.Drawing.Size(32, 14);
			this.textBox2.TabIndex = 1;
			this.textBox2.Text = "tb2";
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.SystemColors.ControlText;
			this.label1.ForeColor = System.Drawing.SystemColors.ControlLightLight;
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(16, 96);
			this.label1.TabIndex = 2;
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItem1,
																						 this.menuItem2,
																						 this.menuItem7,
																						 this.menuItem3,
																						 this.menuItem4,
																						 this.menuItem5,
																						 this.menuItem6});
			// 
			// menuItem1
			// 
			this.menuItem1.Checked = true;
			this.menuItem1.Index = 0;
			this.menuItem1.Text = "Байты";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.Text = "Слова";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 2;
			this.menuItem7.Text = "Двойные слова";
			this.menuItem7.Click += new System.EventHandler(this.menuItem7_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 3;
			this.menuItem3.Text = "-";
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 4;
			this.menuItem4.Text = "8";
			this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 5;
			this.menuItem5.Text = "10";
			this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Checked = true;
			this.menuItem6.Index = 6;
			this.menuItem6.Text = "16";
			this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.SystemColors.Control;
			this.label2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label2.Cursor = System.Windows.Forms.Cursors.Hand;
			this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.label2.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.label2.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label2.ImageIndex = 0;
			this.label2.ImageList = this.imageList1;
			this.label2.Location = new System.Drawing.Point(0, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(129, 97);
			this.label2.TabIndex = 3;
			this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Silver;
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.Control;
			this.panel1.Controls.Add(this.label3);
			this.panel1.Controls.Add(this.abox);
			this.panel1.Controls.Add(this.resizer);
			this.panel1.Controls.Add(this.textBox2);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.label2);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(129, 97);
			this.panel1.TabIndex = 4;
			// 
			// label3
			// 
			this.label3.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.label3.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.label3.Location = new System.Drawing.Point(88, 64);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(32, 16);
			this.label3.TabIndex = 5;
			this.label3.Text = "16";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// resizer
			// 
			this.resizer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.resizer.BackColor = System.Drawing.SystemColors.AppWorkspace;
			this.resizer.Cursor = System.Windows.Forms.Cursors.SizeWE;
			this.resizer.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.resizer.Image = ((System.Drawing.Image)(resources.GetObject("resizer.Image")));
			this.resizer.Location = new System.Drawing.Point(124, 0);
			this.resizer.Name = "resizer";
			this.resizer.Size = new System.Drawing.Size(5, 97);
			this.resizer.TabIndex = 4;
			// 
			// Memslot
			// 
			this.BackColor = System.Drawing.SystemColors.ControlDark;
			this.Controls.Add(this.panel1);
			this.Name = "Memslot";
			this.Size = new System.Drawing.Size(129, 97);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Started is cleared while the new address is applied and is set again only for a
		/// non-negative address. For example, 16 with abase 8 shows "00020"; -1 empties abox.
		/// </summary>
		public int Address{
			get{
				return memaddr;
			}
			set{
				if(memaddr==value)return;
				Started=false;		// освобождает прежний адрес, пока memaddr ещё его
				memaddr=value;
				if(memaddr>-1){
					abox.Text=Convert.ToString(memaddr,abase).PadLeft(5,'0');
					if(bintype){
						if(memaddr<1024)
							label2.ImageIndex=1;
						else
							label2.ImageIndex=0;
						hm.AddWatchNames(this);
					}
					Started=true;
				}else
					abox.Text="";
			}
		}
		public int minAddress{
			get{
				return minaddr;
			}
			set{
				minaddr=value;
			}
		}
		public int maxAddress{
			get{
				return maxaddr;
			}
			set{
				maxaddr=value;
			}
		}
		/// <summary>
		/// In bit mode, every real change is reported to hm through AddWatchAddress or
		/// ReleaseWatchAddress. Nothing is reported for an unchanged value or a negative address.
		/// </summary>
		public bool Started{
			get{
				return _started;
			}
			set{
				if(_started==value)return;
				_started=value;
				if(memaddr<0)return;
				if(bintype){
					if(Started)hm.AddWatchAddress(memaddr);
					else hm.ReleaseWatchAddress(memaddr);
				}
			}
		}
		public byte[] Data{
			get{
				return data;
			}
			set{
				data=value;
			}
		}
		ProjectSettings			prjsettings;
		/// <summary>
		/// Keeps the three base menu checks in step; any value other than 8, 10 or 16 becomes 10.
		/// label3 shows the base.
		/// </summary>
		public int Cbase{
			get{
				return cbase;
			}
			set{
				cbase=value;
				switch(cbase){
					case 8:
						menuItem4.Checked = true;
						menuItem5.Checked = false;
						menuItem6.Checked = false;
						break;
					case 10:
						menuItem4.Checked = false;
						menuItem5.Checked = true;
						menuItem6.Checked = false;
						break;
					case 16:
						menuItem4.Checked = false;
						menuItem5.Checked = false;
						menuItem6.Checked = true;
						break;
					default:
						cbase=10;
						menuItem4.Checked = false;
						menuItem5.Checked = true;
						menuItem6.Checked = false;
						break;
				}
				label3.Text=cbase.ToString();
			}
		}
		public int Abase{
			get{
				return abase;
			}
			set{
				abase=value;
				abox.Text=Convert.ToString(memaddr,abase).PadLeft(5,'0');
			}
		}
		// эти процедуры ориентированны на программную модель, которая совпадает со структурой FSimulator
		// при другой модели сделать адаптер между FSimulator и hardwaremonitor
		public bool WriteData(FSimulator fsim)
		{
			if(!dataready)return true;
			lock(this){
				dataready=false;
				olddata=data;
				try{
					if(bintype){
						fsim.PlcWriteIO(olddata,datasize,memaddr>>3);
						GenerateText();
					}else{
						int addrhi=(memaddr>>1)&0xF800;
						int addrlo=memaddr&0x7FF;
						int addr  =addrhi+addrlo;

						fsim.PlcWriteMem(olddata,datasize,addr);
					}
				}catch{
					Started=false;
					return false;
				}
			}
			// Установка Started=true приведёт к срабатыванию: хост->виджет, что есть неверно в случае записи
			// данных, так как они ещё не были считаны в этот проход
			Started=true;
			return true;
		}

		/// <summary>
		/// An address outside minaddr..maxaddr turns abox red (or blanks it for -1), stops
		/// refreshing, and still returns true. In bit mode one byte is taken from hm.iobuf, so
		/// memaddr 16 reads iobuf[2]. The text is rebuilt only when some byte differs from the
		/// previous read.
		/// </summary>
		public bool ReadData(FSimulator fsim)
		{
			if(!Started)
				return true;
			lock(this){
				olddata=data;
				data=new byte[datasize];
				int addr=0;
				if(memaddr<minaddr || memaddr>maxaddr){
					if(memaddr<0){
						abox.Text="";
						textBox2.Text="";
					}else{
						abox.ForeColor=Color.Red;
					}
					// блокировать прорисовку часнго обновления
					Started=false;

					return true;
				}
				if(!bintype){	// для переменных > ...ffffh читаем память
					int addrhi=(memaddr>>1)&0xF800;
					int addrlo=memaddr&0x7FF;
					addr  =addrhi+addrlo;
				}

				try{
					if(bintype){	// для переменных < ...ffffh читаем буфер вх/вых
						data[0]=hm.iobuf[memaddr>>3];
					}else{
						// у программной модели FSimulator размер слова - 2 байта
						// в буфер данных дочернего окна всегда можно записать 4 байта
						fsim.PlcReadMem(ref data,datasize,addr);
					}
				}catch{
					Started=false;
					return false;
				}
			}
			// неэффективный способ проверки модификации данных
			// следует проверять именно модификацию, а не различие
			for(int i=0;i<datasize;++i)
				if(olddata[i]!=data[i]){
					GenerateText();
					break;
				}
			return true;
		}

		/// <summary>
		/// Shows the address in label2 (base abase) and, in memory mode, splits data into the four
		/// memtext lines: Bytes bytes per value, low byte first, zero-padded in base cbase. Each
		/// value ends with a space, so DataStopEditing can join the lines and split them again.
		/// For example, 16 bytes 0x01,0x02,... with Bytes 2 and cbase 16 give "0201 0403 ".
		/// </summary>
		public void GenerateText()
		{
			if(memaddr<0)
				label2.Text="";
			else
				label2.Text=Convert.ToString(memaddr,abase).PadLeft(5,'0')+" ";
			if(!bintype){
				int digits=Convert.ToString((1L<<(8*Bytes))-1,cbase).Length;
				int perline=datasize/4;
				for(int i=0;i<4;i++){
					string s="";
					for(int p=i*perline;p<(i+1)*perline;p+=Bytes){
						long val=0;
						for(int k=Bytes-1;k>=0;--k)
							val=(val<<8)+data[p+k];
						s+=Convert.ToString(val,cbase).PadLeft(digits,'0')+" ";
					}
					memtext[i]=s;
				}
			}
			label1.Invalidate();
			label2.Invalidate();
		}

		/// <summary>
		/// Parses abox in base abase and clears the low three bits, so octal "00023" (19) becomes
		/// 16. The range check spans datasize bytes, times eight in bit mode. For example,
		/// 0x7f8+8-1 = 0x7ff still fits. A parse failure leaves adr at -1, which fails the check
		/// and shows "*** ".
		/// </summary>
		private void ChangeAddress()
		{
			int adr=-1;
			int len=datasize;
			if(bintype)len*=8;
			oldaddr=memaddr;
			try{
				adr=Convert.ToInt32(abox.Text.Replace("\r\n",""),abase)&~7;
				abox.ForeColor=Color.Blue;
				abox.Visible=false;
			}catch{
				abox.ForeColor=Color.Red;
			}
			if(adr<minaddr || adr+len-1>maxaddr){
				abox.ForeColor=Color.Red;
				Started=false;
				memaddr=-1;
				if(adr<0)
					textBox2.Text="";
				label2.Text="*** ";
			}else{
				Address=adr;
				abox.ForeColor=Color.Blue;
				abox.Text=Convert.ToString(memaddr,abase).PadLeft(5,'0');
				Started=true;
				GenerateText();
			}
		}

		private void abox_Leave(object sender, System.EventArgs e)
		{
			ChangeAddress();
		}

		/// <summary>
		/// Stops refreshing so ReadData cannot overwrite the text being typed.
		/// </summary>
		private void textBox2_Enter(object sender, EventArgs e)
		{

			Started=false;
		}

		/// <summary>
		/// Returns the next space-separated token starting at pos and leaves pos just past it. For
		/// example, "12 34" from pos 0 gives "12" with pos 2, and the next call gives "34" with pos
		/// 5. Only spaces left gives "".
		/// </summary>
		private string Parse(string txt,ref int pos)
		{
			int len=txt.Length;
			for(;pos<len;++pos)
				if(txt.Substring(pos,1)!=" ")
					break;
			if(pos>=len)return "";
			int oldpos=pos;
			for(;pos<len;++pos)
				if(txt.Substring(pos,1)==" ")
					break;
			int newpos=Math.Min(pos,len);
			return txt.Substring(oldpos,newpos-oldpos);
		}
		private void textBox2_Leave(object sender, System.EventArgs e)
		{
			DataStopEditing();
		}
		/// <summary>
		/// The edited line gets a trailing space so its last token stays apart from the next line's
		/// first. Each token fills Bytes bytes low byte first, so "1234" in base 16 with Bytes 2
		/// gives 0x34 then 0x12, and higher bytes are dropped. A token that fails to convert leaves
		/// its bytes unchanged. dataready queues the result for WriteData.
		/// </summary>
		private void DataStopEditing()
		{
			if(editing)
				memtext[editline]=textBox2.Text+" ";
			// разбирает текст и записывает в data;
			editing=false;
			string s=memtext[0]+memtext[1]+memtext[2]+memtext[3];
			if(s.Length>0){
				int pos=0;
				int p=0;
				for(;p<datasize;p+=Bytes){
					try{
						string part=Parse(s,ref pos);
						UInt32 val=Convert.ToUInt32(part,cbase);
						for(int k=0;k<Bytes;++k){
							data[p+k]=Convert.ToByte(val&0xff);
							val>>=8;	
						}
					}
					catch{
						// empty
					}
				}
				dataready=true;
				GenerateText();
			}
			textBox2.Visible=false;
			// это автоматически перезапишет текст
			Started=true;
		}

		/// <summary>
		/// Return commits the edit; Escape discards it and resumes refreshing.
		/// </summary>
		private void textBox2_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode==Keys.Return){
				DataStopEditing();
			}
			if(e.KeyCode==Keys.Escape){
				editing=false;
				Started=true;
				textBox2.Visible=false;
			}
		}

		/// <summary>
		/// Both Return and Escape commit the typed address.
		/// </summary>
		private void abox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode==Keys.Return){
				ChangeAddress();
			}
			if(e.KeyCode==Keys.Escape){
				ChangeAddress();
			}
		}

		private void abox_Click(object sender, System.EventArgs e)
		{
			abox.SelectAll();
			abox.Select();
			hm.watch.active=idx;
		}


		/// <summary>
		/// Draws eight stripes, each an eighth of the label height, with bit 0 at the top. For
		/// example, height 96 gives 12-pixel stripes. Set bits are orange below address 1024, lime
		/// otherwise, and clear bits are gray.
		/// </summary>
		private void label1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if(!bintype)return;
			int w=label1.Width;
			int h=label1.Height>>3;
			int a=data[0];
			int b=label1.Height;
			int c=0;
			Brush	sb=Brushes.Lime;
			if(Address<1024)
				sb=Brushes.DarkOrange;
			for(int i=0;i<8;++i){
				int bit=a&1;
				if(bit!=0)e.Graphics.FillRectangle(sb,1,(i*h)+1+c,w-2,h-2);
				else e.Graphics.FillRectangle(Brushes.DimGray,1,(i*h)+1+c,w-2,h-2);
				a>>=1;
				a&=0xffff;
			}
		}

		/// <summary>
		/// Each format change first parses pending text with the old format, then redraws with the
		/// new one.
		/// </summary>
		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			DataStopEditing();
			Bytes=1;
			menuItem1.Checked=true;
			menuItem2.Checked=false;
			menuItem7.Checked=false;
			GenerateText();
		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			DataStopEditing();
			Bytes=2;
			menuItem1.Checked=false;
			menuItem2.Checked=true;
			menuItem7.Checked=false;
			GenerateText();
		}
		private void menuItem7_Click(object sender, System.EventArgs e)
		{
			DataStopEditing();
			Bytes=4;
			menuItem1.Checked=false;
			menuItem2.Checked=false;
			menuItem7.Checked=true;
			GenerateText();
		}
		private void menuItem4_Click(object sender, System.EventArgs e)
		{
			DataStopEditing();
			Cbase=8;
			GenerateText();
		}
		private void menuItem5_Click(object sender, System.EventArgs e)
		{
			DataStopEditing();
			Cbase=10;
			GenerateText();
		}
		private void menuItem6_Click(object sender, System.EventArgs e)
		{
			DataStopEditing();
			Cbase=16;
			GenerateText();
		}

		/// <summary>
		/// In memory mode, draws the four memtext lines, each a quarter of label2's height. In bit
		/// mode, draws the names beside the stripes; for "???" it shows the bit's octal address, so
		/// memaddr 16 and i 3 give "00023".
		/// </summary>
		private void label2_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			StringFormat	sf=new StringFormat();
			sf.Alignment=StringAlignment.Far;
			int c=1;
			if(memaddr<minaddr || memaddr>maxaddr)return;
			int w=label1.Width;
			int h=label1.Height>>3;
			Rectangle	r=abox.Bounds;
			sf.Alignment=StringAlignment.Near;
			if(!bintype){
				r=label2.Bounds;
				r.Height /=4;
				r.Offset(0,r.Height/4);
				for(int i=0;i<4;i++){
					e.Graphics.DrawString(memtext[i],textBox2.Font,Brushes.Black,r,sf);
					r.Offset(0,r.Height);	
				}
			}else{
				for(int i=0;i<8;++i){
					if(signames[i]=="???"){
						e.Graphics.DrawString(Convert.ToString(memaddr+i,8).PadLeft(5,'0'),label1.Font,Brushes.DarkGray,new Point(w+2,(i*h)-2+c),sf);
					}else{
						e.Graphics.DrawString(signames[i],label1.Font,Brushes.Black,new Point(w+2,(i*h)-2+c),sf);
					}
				}
			}
		}

		/// <summary>
		/// Stops refreshing and places textBox2 over line idx with that line's text selected.
		/// </summary>
		private void StartEditing(int idx,Rectangle bounds)
		{
			Started=false;
			editline=idx;
			editing=true;
			textBox2.Bounds=	bounds;
			textBox2.Text=memtext[idx];
			textBox2.Visible=true;
			textBox2.SelectAll();
			textBox2.Focus();
		}

		/// <summary>
		/// The clicked stripe is Y/h; Y 30 with h 12 toggles bit 2 (xor 4). Started stays false
		/// until MouseUp so a read cannot overwrite the toggled byte before WriteData sends it.
		/// </summary>
		private void label1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(!Started)return;
			int w=label1.Width;
			int h=label1.Height>>3;
			int i=e.Y/h;
			// cначала положить соответствующие биты в буфер
			Started=false;
			lock(this){
				int a=data[0];
				a ^=(1<<i);
				data[0]=(byte)(a&0xff);
				dataready=true;
			}
			hm.watch.active=idx;

		}

		private void label1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Started=true;
		}

		private void resizer_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			startx=e.X;
			resize=true;
			BringToFront();
			hm.watch.active=idx;
		}

		private void resizer_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(!CanEdit)return;
			if(resize){
				// Width follows the mouse but never drops below 64.
				Width=Math.Max(64,Width+(e.X-startx));
			}
		}

		private void resizer_stop()
		{
			resize=false;
			if(!CanEdit)return;
			// Snaps the width to 8k+1 with a minimum of 65. For example, 100 becomes 96+1 = 97.
			Width=Math.Max(65,(Width&~7)+1);
		}

		private void resizer_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			resizer_stop();
		}

		private void resizer_MouseLeave(object sender, System.EventArgs e)
		{
			resizer_stop();
		}

		/// <summary>
		/// In memory mode, hit-tests four 108×12 line boxes spaced a quarter of label2's height
		/// apart. Only the left 80 pixels count as a hit, but the editor gets the full 108 width.
		/// Every press also starts a drag.
		/// </summary>
		private void hlabel_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			hpos=new Point(e.X,e.Y);
			// сначала вычислим в какой именно области был щелчок и запустим редактирование
			if(!bintype){
				if(!editing){
					if(Started){
						Point	p=new Point(e.X,e.Y);
						Rectangle	r=label2.Bounds;
						Rectangle	cur;
						int h=r.Height/4;
						r.Height=12;
						r.Width=108;
						r.Offset(2,h/4);
						cur=r;
						cur.Width=80;	// смещение текста
						for(int i=0;i<4;i++){
							if(cur.Contains(p)){
								StartEditing(i,r);
							}
							r.Offset(0,h);
							cur.Offset(0,h);
						}
					}
				}
			}
			hmove=true;
			BringToFront();
			hm.watch.active=idx;
		}

		private void hlabel_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(!CanEdit)return;
			if(hmove){
				BringToFront();
				// Clamps to non-negative and snaps to multiples of 8, so X 37 becomes 32.
				Location=new Point(Math.Max(0,Location.X+(e.X-hpos.X))&0xfff8,Math.Max(0,(Location.Y+(e.Y-hpos.Y)))&0xfff8);
			}
		}

		private void hlabel_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			hmove=false;
		}

		private void hlabel_MouseLeave(object sender, EventArgs e)
		{
			hmove=false;
		}


		/// <summary>
		/// Wired to double-click; it shows the address box and focuses it.
		/// </summary>
		private void label2_DoubleClick(object sender, EventArgs e)
		{
			abox.Visible=true;
			abox.SelectAll();
			abox.Focus();
			hm.watch.active=idx;
		}

		public void GetGraphics()
		{
			Graphics	g=CreateGraphics();
		}
	}
}
