/*
 * Runs a hidden tray window that hosts a controller network and its simulator. It can also show
 * operator screens loaded from files. At startup it reads settings, the current day's log table
 * and optional controller images, then publishes an object over HTTP remoting. If a remote server
 * is configured and answers, it uses that server instead. Four self-restarting timers drive the
 * work: simulator stepping, network scanning with hourly log saving, screen animation, and a
 * slideshow. Each timer stops itself on entry and restarts on exit, so its ticks never overlap.
 * The tray icon opens a settings dialog; changes are saved and applied at once, and the dialog can
 * also shut the server down.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Compress;
using Channels;
using Microsoft.Win32;
using System.Data;
using System.Runtime.Serialization.Formatters.Binary;

namespace calrero
{
	public class Trayserv : System.Windows.Forms.Form
	{
		private System.Windows.Forms.NotifyIcon notifyIcon1;
		
		private System.ComponentModel.IContainer components;
		private SrvSettings srvsettings;
		private System.Windows.Forms.Timer timer1;
		/// <summary>
		/// Drives network scanning and hourly log rotation. Its interval is replaced by the
		/// NetSyncTime setting after every tick.
		/// </summary>
		public Timer timer2;
		/// <summary>
		/// Start of the hour whose log rows are still unsaved; its day names the file written at
		/// the next hour change.
		/// </summary>
		DateTime date;
		public Panel panel1;
		Controllers ctr = new Controllers();
		FDSimulator fds = new FDSimulator();
		private string settingsfile = Path.Combine("config", "Srvsettings.config");
		private string statefile = Path.Combine("config", "Srvstate.config");
		public ImageList imageList2;
		private int Hour;
		private int Day;
		private Timer timhmi;
		private ToolBar toolBar1;
		private ComboBox comboBox1;
		private Timer timer3;

		/// <summary>
		/// Panel most recently added or selected; SetSerializableObject loads into this one, so it
		/// must be set first.
		/// </summary>
		HMIPanel hmip;
		/// <summary>
		/// Starts as a local NetAccessServ and becomes a remoting proxy only when RemoteConfig
		/// reaches a remote server; failures fall back to local again.
		/// </summary>
		IPlc nas;
		public static string devicetype;

		/// <summary>
		/// Screen project handed over by RunHMI and consumed on the next timer2 tick.
		/// </summary>
		ArrayList mobject;
		/// <summary>
		/// Holds one panel per entry in comboBox1, in the same order, so a combo index is also a
		/// panel index.
		/// </summary>
		public ArrayList hmiforms = new ArrayList();
		/// <summary>
		/// Order matters here: ReadConfig creates srvsettings before RemoteConfig reads it. When
		/// local is true, remote setup is skipped and the dialog's stop option is disabled.
		/// </summary>
		public Trayserv(bool local)
		{
			InitializeComponent();
			timer1.Stop();
			timer2.Stop();
			nas = new NetAccessServ();
			// Static back-reference so the simulator can reach this form.
			FDSimulator.trs = this;
			fds.SetMode = false;
			ReadConfig();
			 DisableServerStop(local);
			if(!DisableStop)
				RemoteConfig();
			timer1.Start();
			timer2.Start();
			timhmi.Start();
			toolBar1.Controls.Add(comboBox1);
			comboBox1.Dock = DockStyle.Left;
			comboBox1.SelectedIndexChanged += new EventHandler(comboBox1_SelectedIndexChanged);
			this.Closing += new CancelEventHandler(Trayserv_Closing);
		}

		/// <summary>
		/// Builds default device, message and group tables first, then replaces each one that has a
		/// file in the screen folder.
		/// </summary>
		private void ReadDeviceTypes()
		{
			MeasuringDevices.CreateData();
			DataTable dt=this.ReadDataTableFromFile("devices.datatable");
			if(dt!=null)
				MeasuringDevices.DeviceTypes=dt;
			dt=this.ReadDataTableFromFile("messages.datatable");
			if(dt!=null)
				MeasuringDevices.Messages=dt;
			dt=this.ReadDataTableFromFile("groups.datatable");
			if(dt!=null)
				MeasuringDevices.Groups=dt;
		}

		/// <summary>
		/// Returns null when the file is absent; import errors are not caught here. HmiLoad is
		/// prefixed without a separator, so a value of "hmi/" gives "hmi/devices.datatable".
		/// </summary>
		private DataTable ReadDataTableFromFile(string file)
		{
			DataTable dt=null;
			string name=System.IO.Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), srvsettings.HmiLoad + file);
			if(File.Exists(name))
			{
				Impex imp=new Impex();
				dt=(DataTable)imp.ImportData(name);
				imp=null;
			}
			return dt;
		}
		
		
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Trayserv));
			this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.timer2 = new System.Windows.Forms.Timer(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.imageList2 = new System.Windows.Forms.ImageList(this.components);
			this.timhmi = new System.Windows.Forms.Timer(this.components);
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.timer3 = new System.Windows.Forms.Timer(this.components);
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// notifyIcon1
			// 
			this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
			this.notifyIcon1.Text = "Управление ФрегатСервер";
			this.notifyIcon1.Visible = true;
			this.notifyIcon1.Click += new System.EventHandler(this.notifyIcon1_Click);
			// 
			// timer1
			// 
			this.timer1.Interval = 200;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// timer2
			// 
			this.timer2.Interval = 1000;
			this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.comboBox1);
			this.panel1.Location = new System.Drawing.Point(0, 24);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(1024, 768);
			this.panel1.TabIndex = 0;
			// 
			// comboBox1
			// 
			this.comboBox1.Location = new System.Drawing.Point(392, 0);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(184, 21);
			this.comboBox1.TabIndex = 1;
			// 
			// imageList2
			// 
			this.imageList2.ImageSize = new System.Drawing.Size(48, 48);
			this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
			this.imageList2.TransparentColor = System.Drawing.Color.White;
			// 
			// timhmi
			// 
			this.timhmi.Interval = 333;
			this.timhmi.Tick += new System.EventHandler(this.timhmi_Tick);
			// 
			// toolBar1
			// 
			this.toolBar1.ButtonSize = new System.Drawing.Size(18, 18);
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.Location = new System.Drawing.Point(0, 0);
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.Size = new System.Drawing.Size(824, 24);
			this.toolBar1.TabIndex = 0;
			// 
			// timer3
			// 
			this.timer3.Interval = 10000;
			this.timer3.Tick += new System.EventHandler(this.timer3_Tick);
			// 
			// Trayserv
			// 
			this.AutoScale = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(824, 637);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.toolBar1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Trayserv";
			this.ShowInTaskbar = false;
			this.Text = "HMI";
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
    /// <summary>
    /// Set from the constructor's local flag; when true, no remoting is published and the server
    /// cannot be stopped from the dialog.
    /// </summary>
    private bool DisableStop = false;
    /// <summary>
    /// True until the first timer1 tick finishes its one-time setup.
    /// </summary>
    private bool init_stage = true;
    private bool initport = false;
    /// <summary>
    /// Set by RunHMI, cleared by timer2_Tick once the panel is built on the UI thread.
    /// </summary>
    private bool getmessage = false;
		/// <summary>
		/// Loads state in this order: today's log table, settings, optional simulator state,
		/// optional controller images, then the interface, device tables and screen mode.
		/// </summary>
		public void ReadConfig()
		{
			string path;

			// load a datatable
			DateTime dt=DateTime.Now;
			// File name follows the dd_MM_yyyy pattern, so each day gets its own log table.
			String file=String.Format("{0:dd_MM_yyyy}",dt) +".datatable";
			date=dt;
			Day=dt.Day;
			Hour=dt.Hour;
			path=Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), Path.Combine("log", file));
			Impex imp;
			if(File.Exists(path))
			{
				try
				{
					imp=new Impex();
					NetPlc.datatable=(System.Data.DataTable)imp.ImportData(path);
					imp=null;
					NetPlc.dataview=new System.Data.DataView(NetPlc.datatable);
				}
				catch
				{
				}
			}
			else
				NetPlc.NewData();
			path=Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),settingsfile);
			if(File.Exists(path))
			{
				try
				{
					imp=new Impex();
					srvsettings=new SrvSettings();
					// Errors are swallowed; settings keep whatever the new object already holds.
					srvsettings.DeserializeObject((object[])imp.ImportData(path));
					imp=null;
				}
				catch
				{
				}
				if(srvsettings.AutoSave)
				{
					ReadState();
				}
			}
			else
			{
				// First run: defaults are written to disk at once so later runs find a file.
				srvsettings=new SrvSettings();
				SaveConfig();
			}
			if(srvsettings.NetPlcLoad)
			{
				path=Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), srvsettings.HmiLoad + "PROGRAM.BIN");
				byte[] buffer;
				if(File.Exists(path))
				{
					FileStream fs=new FileStream(path,FileMode.Open);
					BinaryReader br=new BinaryReader(fs);
					buffer=new byte[256];
					// Clears region 0 with 256 zero bytes before the program image is loaded.
					NetPlc.PLCWriteBytes(0,buffer,256,0);
					buffer=new byte[16384];
					// A file shorter than 16384 bytes leaves the rest of the buffer zero; longer
					// files are cut to 16384.
					br.ReadBytes(16384).CopyTo(buffer,0);
					fs.Close();
					int i=0;
					// Scans for a fixed six-byte marker and keeps the 8 bytes that start at it. If
					// no marker is found, the loop ends with i at 16376, so that many bytes are
					// written.
					for(;i<(16384 - 8);i++)
						if(buffer[i]==0x0F && buffer[i+1]==0xf8 && buffer[i+2]==0x57 && buffer[i+3]==0xf8 && buffer[i+4]==0xC0 && buffer[i+5]==0x00)
						{
							i+=8;
							break;
						}
					NetPlc.PLCWriteBytes(2,buffer,i,0);
					// Bytes 16000 to 16383 are always written separately, whatever length the
					// marker search gave.
					byte[] tmp=new byte[384];
					for(i=0;i<384;i++)
						tmp[i]=buffer[16000+i];
					NetPlc.PLCWriteBytes(2,tmp,384,16000);
				}
				path=Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), srvsettings.HmiLoad + "DATA.BIN");
				if(File.Exists(path))
				{
					FileStream fs=new FileStream(path,FileMode.Open);
					BinaryReader br=new BinaryReader(fs);
					buffer=br.ReadBytes(16384);
					fs.Close();
					NetPlc.PLCWriteBytes(1,buffer,buffer.Length,0);
				}
			}
			SetInterface();
			ReadDeviceTypes();
			SetHmiMode(srvsettings.HmiLoad);
		}

		public void DisableServerStop(bool local)
		{
			this.DisableStop=local;
		}

		/// <summary>
		/// Converts seconds to milliseconds, so 15 gives 15000. Zero or negative leaves the
		/// slideshow timer as it is.
		/// </summary>
		private void SetSlideMode()
		{
			if(srvsettings.HmiSlideTime>0)
			{
				timer3.Interval=srvsettings.HmiSlideTime*1000;
				timer3.Start();
			}
		}

		/// <summary>
		/// A non-empty folder loads its screens and shows the window. An empty one hides the window
		/// back into the tray and stops the slideshow.
		/// </summary>
		private void SetHmiMode(string _hmiload)
		{
			Form frm=this;
			if(_hmiload!="")
			{
				LoadHmiFiles();
				frm.ShowInTaskbar=true;
				frm.WindowState=FormWindowState.Normal;
				this.SetSlideMode();
				frm.Visible=true;				
			}
			else
			{
				frm.Visible=false;
				frm.ShowInTaskbar=false;
				frm.WindowState=FormWindowState.Minimized;
				frm.TopMost=false;
				this.timer3.Stop();
			}
		}



		private void SaveConfig()
		{
			string path;
			path=Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),settingsfile);
			Impex imp=new Impex();
			imp.ExportData(srvsettings.SerializeObject(),path);
			imp=null;
		}


		/// <summary>
		/// For each of nodes 0 to 7 whose status is 255, copies I/O (256 bytes), memory (16384) and
		/// program (16384) into slots 0, 1 and 2 of ctr, then writes ctr to the state file.
		/// </summary>
		private void SaveState()
		{
			byte[] buf;
			string log="Сохранение состояния симулятора\n\r";
			for(int i=0;i<8;i++)
			{
				fds.SetNode=Convert.ToInt16(i);
				if(fds.GetStatus()==255)
				{
					log+=string.Format(" ctr {0}",i.ToString());
					buf=new byte[256];
					fds.PlcReadIO(ref buf,256,0);
					ctr.Write(i,0,buf);
					buf=new byte[16384];
					fds.PlcReadMem(ref buf,16384,0);
					ctr.Write(i,1,buf);
					log+=Convert.ToString(buf[0],16)+" "+Convert.ToString(buf[1],16);
					buf=new byte[16384];
					fds.PlcReadProgram(ref buf,16384,0);
					ctr.Write(i,2,buf);
				}
			}
			string path;
			path=Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),statefile);
			Impex imp=new Impex();
			imp.ExportData(ctr,path);
			imp=null;
		}
	
		/// <summary>
		/// Reverse of SaveState: restarts each node marked 255 and writes its three saved regions
		/// back. Any read error leaves the simulator as it was.
		/// </summary>
		private void ReadState()
		{
			byte[] buf;
			string log="Восстановление состояния симулятора\n\r";
			string path;
			path=Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),statefile);
			if(File.Exists(path))
			{
				try
				{
					Impex imp=new Impex();
					ctr=(Controllers)imp.ImportData(path);
					imp=null;
					for(int i=0;i<8;i++)
					{
						if(ctr.controllers[i]==255)
						{
							fds.SetNode=Convert.ToInt16(i);
							fds.Start(false);
							log+=string.Format(" ctr {0}",i.ToString());
							buf=ctr.Read(i,0);
							fds.PlcWriteIO(buf,256,0);
							buf=ctr.Read(i,1);
							fds.PlcWriteMem(buf,16384,0);
							log+=Convert.ToString(buf[0],16)+" "+Convert.ToString(buf[1],16);
							buf=ctr.Read(i,2);
							fds.PlcWriteProgram(buf,16384,0);
						}
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// A server string longer than 5 characters is tried as a remote host first. Success
		/// returns early and skips publishing the local object.
		/// </summary>
		private void RemoteConfig()
		{
			/* look for server to connect */
			if(srvsettings.HmiRemoteServer!=null)
			{
				if(srvsettings.HmiRemoteServer.Length>5)
				{
					int ip=srvsettings.HmiRemoteServer.IndexOf(":");
					// Text after the first colon is read as hexadecimal, so "host:1F90" gives port
					// 8080. Without a colon the whole string is parsed.
					string port=srvsettings.HmiRemoteServer.Substring(ip+1);
					HttpChannel chn =new HttpChannel(Convert.ToInt32(port,16));
					ChannelServices.RegisterChannel(chn,false);
					Type t=typeof(IPlc);
					try
					{
						t=Type.GetType("FSim.FSimulator,FSim",true);
						nas = (IPlc)Activator.GetObject(t,"http://"+srvsettings.HmiRemoteServer+"/FSim.rem");
						// Forces a round trip, so an unreachable server throws here and falls back
						// to local.
						nas.GetScanTime();
						System.Collections.IDictionary properties = ChannelServices.GetChannelSinkProperties(nas);
						try { properties["timeout"]=8000; } catch(NotSupportedException) { } // read-only under Mono
						foreach(HMIPanel p in hmiforms)
							p.Interface=nas;
						return;
					}
					catch
					{
						ChannelServices.UnregisterChannel(chn);
						nas = new NetAccessServ(); 
					}
				}
			}

			/* create local */
			string tempfile=Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "FServer.exe.config");
			// The remoting file is created only when it is missing, so a later Port change applies
			// only after the file is removed.
			if(!File.Exists(tempfile))
			{
				using(StreamWriter writer=new StreamWriter(tempfile))
				{
					writer.WriteLine("<configuration>");
					writer.WriteLine(" <system.runtime.remoting>");
					writer.WriteLine("  <application>");
					writer.WriteLine("   <service>");
					writer.WriteLine("    <wellknown ");
					writer.WriteLine("      mode=\"Singleton\" ");
					writer.WriteLine("      type=\"FSim.FSimulator,FSim\"");
					writer.WriteLine("      objectUri=\"FSim.rem\"");
					writer.WriteLine("   />");
					writer.WriteLine("  </service>");
					writer.WriteLine("  <channels>");
					writer.WriteLine("   <channel ref=\"http\" port=\"" + srvsettings.Port + "\">");
                    writer.WriteLine("   <serverProviders> ");
                    writer.WriteLine("     <provider ref=\"wsdl\" />");
                    writer.WriteLine("       <formatter ref=\"soap\" typeFilterLevel=\"Low\" />");
                    writer.WriteLine("       <formatter ref=\"binary\" typeFilterLevel=\"Low\" />");
                    writer.WriteLine("   </serverProviders>");
                    writer.WriteLine("   </channel>");
					writer.WriteLine("  </channels>");
					writer.WriteLine(" </application>");
					writer.WriteLine("</system.runtime.remoting>");
					writer.WriteLine("</configuration>");
				}
			}
			System.Runtime.Remoting.RemotingConfiguration.Configure(tempfile,false);
			SetInterface();
		}

		/// <summary>
		/// Adds or removes a value under the machine-wide Run key holding the quoted program path.
		/// Any error, such as lacking rights, is ignored.
		/// </summary>
		private void RegSetKey(bool auto)
        {
			try
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
				if (auto)
					key.SetValue("Fredorrezoserver", "\"" + Application.ExecutablePath + "\"");
				else
					key.DeleteValue("Fredorrezoserver", false);
				key.Close();
			}
			catch
			{ }
        }
		/// <summary>
		/// Maps the interface name to a driver code; an unknown name shows a message and uses code
		/// 0. The COM port is the first non-zero COMPORT in ascending order, so rows 0, 0, 3, 5
		/// select 3.
		/// </summary>
		public void SetInterface()
		{
			int v=-1;
			switch(srvsettings.InterfaceType)
			{
				case "RS232":
					v=0;
					break;
				case "RS485":
					v=1;
					break;
				case "TOYOPUC":
					v=7;
					break;
				case "CPUISA":
					v=8;
					break;
				default:
					v=-1;
					break;
			}
			if(v!=-1)
			{
				try
				{
					NetPlc.SetInterface(v);
				}
				catch
				{
					MessageBox.Show("Отказ установки интерфейса: " + srvsettings.InterfaceType);
				}
			}
			else
			{
				MessageBox.Show("Неизвестный тип интерфейса");
				NetPlc.SetInterface(0);
			}
			NetPlc.SetMode=srvsettings.NetWork;
			int nComPort=0;
			DataTable devices=srvsettings.PlcList;
			DataView dview=devices.DefaultView;
			dview.Sort="COMPORT";
			for(int i=0;i<dview.Count;i++)
			{
				nComPort=(int)dview[i]["COMPORT"];
				if(nComPort!=0)
				{
					break;
				}
			}
			if(nComPort!=0)
			{
				NetPlc.SetComPort((byte)nComPort);
				notifyIcon1.Text="Фрегат Сервер.\n\rСвязь по COM "+nComPort;
			}
			else
			{
				notifyIcon1.Text="Фрегат Сервер.\n\rНе задан COM-порт.";
			}

		}

		/// <summary>
		/// Order: hide, log a stop message, save the hour's data and optionally the simulator
		/// state. The tray icon is hidden last, which lets Trayserv_Closing allow the close.
		/// </summary>
		public void ServerStop()
		{
			this.Visible=false;
			nas.StoreMessage(100,4);
			SaveNetData(date);
			if(srvsettings.AutoSave)
				SaveState();
			notifyIcon1.Visible=false;
			timer1.Stop();
			timer2.Stop();
		}


		private void notifyIcon1_Click(object sender, System.EventArgs e)
		{
			// Settings are copied before the dialog so only the values that changed are applied
			// afterwards.
			FormWindowState frm=this.WindowState;
			this.WindowState=FormWindowState.Minimized;
			bool autorun=srvsettings.Autorun;
			bool exit;
			bool autosave=srvsettings.AutoSave;
			int autosync=srvsettings.AutoSyncTime;
			int netsync=srvsettings.NetSyncTime;
			bool data=srvsettings.NetWork;
			string port=srvsettings.Port;
			string hmiload=srvsettings.HmiLoad;
			bool plcload=srvsettings.NetPlcLoad;
			int hmislidetime=srvsettings.HmiSlideTime;
			string interfacetype=srvsettings.InterfaceType;
			NotifyDLG frmNotify = new NotifyDLG(this, srvsettings);
			frmNotify.SelectedObject = srvsettings;
			if(this.DisableStop) 
				frmNotify.DisableStop();
			srvsettings.Exit=false;
			DialogResult dr=frmNotify.ShowDialog();
			timer1.Stop();
			timer2.Stop();
			if(srvsettings.Changed)
			{
				SaveConfig();
			}
			exit=srvsettings.Exit;
			if(srvsettings.InterfaceType!=interfacetype || srvsettings.NetWork!=data)
			{
				this.SetInterface();
				NetPlc.SetMode=srvsettings.NetWork;
			}
			if(srvsettings.Autorun != autorun)
				this.RegSetKey(srvsettings.Autorun);
			// Exiting returns without restarting the timers.
			if(exit)
			{
				ServerStop();
				NetPlc.UnloadDLL();
				Application.Exit();
				return;
			}
			if(hmiload!=srvsettings.HmiLoad)
			{
				hmiload=srvsettings.HmiLoad;
				this.SetHmiMode(hmiload);
			}
			if(hmislidetime!=srvsettings.HmiSlideTime)
			{
				this.SetSlideMode();
			}
			this.WindowState=frm;
			timer1.Start();
			timer2.Start();
		}

		/// <summary>
		/// The first tick selects simulator interface 0 and logs start messages. Every tick steps
		/// the simulator once, then clamps AutoSyncTime to 1 to 10000 ms, so 0 becomes 1 and 20000
		/// becomes 10000.
		/// </summary>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			timer1.Stop();
			if(init_stage)
			{
				fds.SetInterface(0);
				try
				{
					nas.StoreMessage(0,0);
					nas.StoreMessage(100,5);
				}
				catch
				{
					nas = new NetAccessServ(); 
				}
				init_stage=false;
			}
			fds.StepAuto(1);
			int v=Math.Max(1,Math.Min(srvsettings.AutoSyncTime,10000));
			if(v!=timer1.Interval)
				timer1.Interval=v;
			srvsettings.AutoSyncTime=v;
			timer1.Start();
		}

		/// <summary>
		/// Runs only when NetPlcLoad is set. It writes region 1 to log/data.bin even if the table
		/// is empty, then exports the table under the date of dt. It holds the same lock as the
		/// midnight clear in timer2_Tick.
		/// </summary>
		private void SaveNetData(DateTime dt)
		{
			if(!srvsettings.NetPlcLoad) 
				return;
			lock(typeof(NetPlc))
			{
				string sfile="data.bin";
				string path=Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),@"log/" + sfile);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				FileStream fs=new FileStream(path,FileMode.Create);
				BinaryWriter bw=new BinaryWriter(fs);
				byte[] buffer;
				buffer=new byte[16384];
				NetPlc.PLCReadBytes(1,buffer,16384,0);
				bw.Write(buffer);
				bw.Close();
				fs.Close();
				
				NetPlc.datatable.AcceptChanges();
				if(NetPlc.datatable.Rows.Count==0) return;
				// save a datatable
				string file=String.Format("{0:dd_MM_yyyy}",dt)+".datatable";
				path=Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), @"log/" + file);
				Impex imp=new Impex();
				imp.ExportData(NetPlc.datatable,path);
				imp=null;
			}
		}

		/// <summary>
		/// On an hour change, the previous hour's data is saved under the stored date before that
		/// date moves on. A save just after midnight therefore still goes to the previous day's
		/// file, and only then is the table cleared.
		/// </summary>
		private void timer2_Tick(object sender, System.EventArgs e)
		{
			timer2.Stop();
			DateTime dt=DateTime.Now;
			int day=dt.Day;
			int hour=dt.Hour;
			if(hour!=Hour)
			{
				// save a datatable
				SaveNetData(date);
				Hour=hour;
				date=dt;
				Day=day;
				if(Hour==0)
				{
					lock(typeof(NetPlc))
					{
						NetPlc.datatable.Clear();
					}
				}
			}
			if(getmessage)
			{
				AddHmiPanel();
				hmip.SetSerializableObject(mobject);
				getmessage=false;
				this.WindowState=FormWindowState.Normal;
				comboBox1.Items.Add("Fregat HMI Editor");
				comboBox1.SelectedIndex=comboBox1.Items.Count-1;
			}
			int t1,t2,t3;
			t1=Environment.TickCount;
			// Passes the second within the hour, 0 to 3599; 12:34:56 gives 2096.
			NetPlc.Scan(dt.Minute*60+dt.Second);
			t2=Environment.TickCount;
			foreach(HMIPanel o in hmiforms)
				o.ShowControls();
			t3=Environment.TickCount;
			// Same clamping as timer1, applied to NetSyncTime.
			int v=Math.Max(1,Math.Min(srvsettings.NetSyncTime,10000));
			if(v!=timer2.Interval)
				timer2.Interval=v;
			srvsettings.NetSyncTime=v;
			timer2.Start();
		}

		private void timhmi_Tick(object sender, System.EventArgs e)
		{
			timhmi.Stop();
			foreach(HMIPanel panel in hmiforms)
			{
				panel.AnimateControls();
			}			
			timhmi.Start();
		}

		/// <summary>
		/// Only deserializes and sets a flag; the panel is built later by timer2_Tick on the UI
		/// thread. A failed load shows the error and leaves the flag unchanged.
		/// </summary>
		public void RunHMI(byte[] hmi)
		{
			MemoryStream stm = new MemoryStream(hmi);
			stm.Position = 0;
			BinaryFormatter bf=new BinaryFormatter();
			try
			{
				mobject = (ArrayList)bf.Deserialize(stm);
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message,"Ошибка загрузки проекта");
				return;
			}
			finally
			{
				stm.Close();
			}
			getmessage=true;
		}

		private void ReadHmiFile(string filename)
		{
			Impex imp=new Impex();
			try
			{
				ArrayList hmi=(ArrayList)imp.ImportData(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),filename));
				imp=null;
				SetSerializableObject(hmi);
			}
			catch
			{

			}
		}

		/// <summary>
		/// Disposes every existing panel, then adds one combo item and one panel per *.hmi file.
		/// AddHmiPanel must run before ReadHmiFile, because loading targets the newest panel. With
		/// no files, SelectedIndex is -1 and SelectHmi does nothing.
		/// </summary>
		private void LoadHmiFiles()
		{
			int i=0;
			for(;i<hmiforms.Count;i++)
			{
				HMIPanel cur=(HMIPanel)hmiforms[i];
				{
					this.Controls.Remove(cur.Panel);
					cur.Panel.Dispose();
				}
			}
			hmiforms.Clear();
			comboBox1.BeginUpdate();
			comboBox1.Items.Clear();
			string path=Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), srvsettings.HmiLoad);
			DirectoryInfo di=new DirectoryInfo(path);
			FileInfo[] files;
			try
			{
				files=di.GetFiles("*.hmi");
			}
			catch
			{
				comboBox1.EndUpdate();
				return;
			}
			foreach(FileInfo fi in files)
			{
				comboBox1.Items.Add(fi.Name);
				AddHmiPanel();
				ReadHmiFile(srvsettings.HmiLoad + fi.Name);
			}
			comboBox1.EndUpdate();
			comboBox1.SelectedIndex=comboBox1.Items.Count-1;
			this.SelectHmi(comboBox1.SelectedIndex);
			// Fires once after 5 s even when slideshow is off; timer3_Tick then only reselects the
			// current screen.
			this.timer3.Interval=5000;
			timer3.Start();
		}

		private void AddHmiPanel()
		{
			panel1=new Panel();
			this.Controls.Add(panel1);
			panel1.BringToFront();
			hmip=new HMIPanel(this);
			hmip.Panel=panel1;
			hmip.Timer=timhmi;
			hmip.PropertyGrid=null;
			hmip.Interface=this.nas;
			hmip.DesignMode=false;
			hmiforms.Add(hmip);
		}

		public void SelectHmi(int index)
		{
			if(hmiforms.Count>0)
			{
				hmip=(HMIPanel)hmiforms[index];
				panel1=hmip.Panel;
				panel1.Visible=true;
				panel1.BringToFront();
				panel1.Refresh();
				this.Text=hmip.CaptionText;
			}
		}
		/// <summary>
		/// Pauses animation while loading and hides the panel, so it appears only when selected.
		/// The result is always true.
		/// </summary>
		private bool SetSerializableObject(ArrayList so)
		{
			timhmi.Stop();
			panel1.Visible=false;
			hmip.SetSerializableObject(so);
			timhmi.Start();
			return true;
		}

		private void timer3_Tick(object sender, System.EventArgs e)
		{
			timer3.Stop();
			int count=this.comboBox1.Items.Count;
			if(count==0) return;
			int index=this.comboBox1.SelectedIndex;
			{
				if(srvsettings.HmiSlideTime>0)
				{
					// Wraps to the first screen, so with 3 screens index 2 becomes 0. Setting
					// SelectedIndex raises the change event, which calls SelectHmi.
					index++;
					if(index>=count) index=0;
					this.comboBox1.SelectedIndex=index;
					this.timer3.Interval=srvsettings.HmiSlideTime*1000;
					this.timer3.Start();
				}
				else
				{
					this.SelectHmi(comboBox1.SelectedIndex);
				}
			}
		}

		private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.SelectHmi(comboBox1.SelectedIndex);
		}

		/// <summary>
		/// While the tray icon is visible, closing only returns to tray mode. After ServerStop
		/// hides the icon, the close goes ahead.
		/// </summary>
		private void Trayserv_Closing(object sender, CancelEventArgs e)
		{
			if(!notifyIcon1.Visible)
				return;
			e.Cancel=true;
			srvsettings.HmiLoad="";
			SetHmiMode("");
		}

		private void notifyIcon1_MouseDown(object sender, MouseEventArgs e)
		{
		}
	}
}
