/*
 * Shows an open project as a dockable tree and owns the DataSet that every project window reads
 * and writes. Create builds a new DataSet, while Open and Save move the same DataSet through an
 * LZSS-compressed binary stream. In both cases the settings string array comes first, then the
 * DataSet. Import adds a program block and starts a timer, and its tick runs ImportThread.
 * ImportThread fills the shared labels, lcomms and comments tables from the symbol and comment
 * files, then decodes a binary program image into rows of the "Stl" table. MakeView records the
 * positions of the top-level tree nodes, and the double-click handler relies on those positions.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Text;
using System.Threading;
using System.Runtime.Serialization;

namespace calrero
{
	/// <summary>
	/// Panel explorer dla otwartego projektu. Nazwa pliku ma postac: nazwa.fgp
	/// </summary>
	public class ProjectExplorer : WeifenLuo.WinFormsUI.DockContent
	{
		private StatusBarPanel sbpanel;

		/// <summary>
		/// The program window is created only by Create or Open, so it stays null until one of them
		/// has run. The other child objects are built in the constructor.
		/// </summary>
		public Program program;
		public SymbolTable symtable;
		public HardwareTable hdwtable;
		public Properties prjsettings;
		public Fregat iFregat;

		/// <summary>
		/// Open deserializes the Settings array of this object before the DataSet, and Save writes
		/// it first.
		/// </summary>
		public ProjectSettings prjprop;
		/// <summary>
		/// Holds every project table ("Program", "SymbolTable", "XrefTable", "Stl", "Lad" and
		/// others) and is handed to the child windows through their SetData calls.
		/// </summary>
		public System.Data.DataSet dProject;

		public Messages messages = new Messages();
		#region Components
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ImageList imageList2;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		public System.Windows.Forms.TreeView treeView1;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		#endregion

		/// <summary>
		/// Each index is taken as the root's child count just before that node is added, so it
		/// equals the node's position. With the current order that gives 0, 1, 2, 3 and 4.
		/// </summary>
		private int hwNode;
		private int stNode;
		private int pbNode;
		private int dtNode;
		private int psNode;

		private WeifenLuo.WinFormsUI.DockPanel dockpanel;
		private System.Windows.Forms.StatusBarPanel panel;
		/// <summary>
		/// Import starts this timer and its first tick runs the import. A Windows Forms timer ticks
		/// on the UI thread.
		/// </summary>
		private System.Windows.Forms.Timer timer1;

		public FHMI fhmi;
		/// <summary>
		/// Import sets this, and ImportThread opens it as the program binary.
		/// </summary>
		private static string impfilename;

		// Imported program
		public byte[] bblock = new byte[16384];
		/// <summary>
		/// Next free block number. RefreshProgramNodes sets it to the highest Block plus one, and
		/// ImportThread takes cBlocks-1 as the block that Import just added.
		/// </summary>
		public int cBlocks = 0;
		/// <summary>
		/// ImportBinary and ImportStl set needsymb and needcomm. needsymb decides whether 2048
		/// symbol rows are written, and needcomm decides whether COMMENT.APL is read. ReadSymbols
		/// sets native from the file extension.
		/// </summary>
		bool needsymb = true;
		bool needcomm = true;
		bool native = true;
		/// <summary>
		/// labels and lcomms map a bit address (0..2047, or a raw address in the scanned format) to
		/// a name and a comment. comments maps a circuit index to its text.
		/// </summary>
		Hashtable labels = new Hashtable();
		Hashtable lcomms = new Hashtable();
		Hashtable comments = new Hashtable();

		// Проект изменен: окна ставят признак напрямую, и пункт "Сохранить" должен следовать за ним
		private bool modified = false;
		/// <summary>
		/// Setting true enables the save menu item, and setting false leaves it as it is.
		/// </summary>
		public bool IsModified
		{
			get { return modified; }
			set { modified = value; if (value) iFregat.Enable("Файл,Сохранить"); }
		}

		/// <summary>
		/// WinCallback removes entries from this list by their text.
		/// </summary>
		ArrayList WindowsList = new ArrayList(100);

		/// <summary>
		/// panel and sbpanel both refer to panel 1 of the parent's status bar. The symbol, hardware
		/// and HMI objects receive this explorer as their owner.
		/// </summary>
		public ProjectExplorer(Fregat parent, WeifenLuo.WinFormsUI.DockPanel dp)
		{
			InitializeComponent();
			iFregat = parent;
			panel = iFregat.GetSBar().Panels[1];
			dockpanel = dp;
			sbpanel	= iFregat.GetSBar().Panels[1];
			symtable = new SymbolTable(this);
			prjsettings = iFregat.settings;
			hdwtable = new HardwareTable(this);
			fhmi = new FHMI(this);
		}

		/// <summary>
		/// Needs prjprop, which only exists after Create or Open.
		/// </summary>
		public string Platform()
		{
			return prjprop.ТипПЛК;
		}

		/// <summary>
		/// The IsModified setter also enables the save item.
		/// </summary>
		public void Modified()
		{
			iFregat.Enable("Файл,Сохранить"); // Allow save option
			IsModified = true;
		}

		/// <summary>
		/// When the stored version differs from the running one, Program converts the project. The
		/// hardware window is not shown for the "NETPLC" type.
		/// </summary>
		public void Display()
		{
			// Check version
			if (prjprop.ФрегатВерсия != iFregat.fgtsettings.ФрегатВерсия)
			{
				program.ConvertProject(prjprop.ФрегатВерсия);
			}

			if (prjprop.ТипПЛК != "NETPLC")
				hdwtable.Show(dockpanel);
			
			iFregat.SetFregatText(prjprop.НаименованиеПроекта);
		}

		/// <summary>
		/// Clears the parent's project reference before the components are disposed.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			iFregat.project = null;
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ProjectExplorer));
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.imageList2 = new System.Windows.Forms.ImageList(this.components);
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			base.SuspendLayout();
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.White;
			this.imageList2.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
			this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
			this.openFileDialog1.DefaultExt = "fgp";
			this.openFileDialog1.Filter = "Projects|*.fgp|All files|*.*";
			this.treeView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView1.ImageList = this.imageList1;
			this.treeView1.Location = new System.Drawing.Point(0, 1);
			this.treeView1.Name = "treeView1";
			this.treeView1.Size = new System.Drawing.Size(292, 271);
			this.treeView1.TabIndex = 0;
			this.treeView1.DoubleClick += new System.EventHandler(this.treeView1_DoubleClick);
			this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
			this.saveFileDialog1.DefaultExt = "fgp";
			this.saveFileDialog1.Filter = "Projects|*.fgp|All files|*.*";
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			base.ClientSize = new System.Drawing.Size(292, 273);
			base.Controls.Add(this.treeView1);
			base.DockableAreas = ((WeifenLuo.WinFormsUI.DockAreas)(((((WeifenLuo.WinFormsUI.DockAreas.Float | WeifenLuo.WinFormsUI.DockAreas.DockLeft) 
				| WeifenLuo.WinFormsUI.DockAreas.DockRight) 
				| WeifenLuo.WinFormsUI.DockAreas.DockTop) 
				| WeifenLuo.WinFormsUI.DockAreas.DockBottom)));
			base.DockPadding.Bottom = 1;
			base.DockPadding.Top = 1;
			base.HideOnClose = true;
			base.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			base.Name = "ProjectExplorer";
			base.ShowHint = WeifenLuo.WinFormsUI.DockState.DockLeft;
			base.TabText = "Проект";
			this.Text = "Проект";
			base.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Rebuilds the children of the program node from "Program" sorted by Block, as "{block}
		/// label". It also resets cBlocks, so blocks 0, 1 and 4 give 5, and an empty table gives 0.
		/// It needs MakeView to have set pbNode.
		/// </summary>
		public void RefreshProgramNodes()
		{
			treeView1.BeginUpdate();
			treeView1.Nodes[0].Nodes[pbNode].Nodes.Clear();
			TreeNode tn;

			DataTable dtable = dProject.Tables["Program"];
			int blks;
			DataView dv = new DataView(dtable);
			dv.Sort = "Block";
			if (dv.Count > 0)
			{
				blks = (int)dv[dv.Count-1]["Block"]+1;
			} else	blks = 0;

			cBlocks = blks;

			for (int i=0;i<dv.Count;i++)
			{
				DataRowView dr = dv[i];
				tn = new TreeNode("{"+((int)dr["Block"]).ToString()+"} "+(string)dr["Label"],
					12, 12);
				treeView1.Nodes[0].Nodes[pbNode].Nodes.Add(tn);
			}
			treeView1.EndUpdate();
		}

		/// <summary>
		/// Appends each node's text, then "\n\r" and "-sub-", recursing into children and adding
		/// two extra line breaks after each subtree.
		/// </summary>
		void GetNodes(TreeNode tn, ref string s)
		{
			foreach (TreeNode t in tn.Nodes)
			{
				s += t.Text;
				s += "\n\r";
				s += "-sub-";
				if (t.Nodes.Count > 0)
				{
					GetNodes(t, ref s);
					s += "\n\r\n\r";
				}
			}
		}

		public Fregat GetParent()
		{
			return iFregat;
		}

		/// <summary>
		/// Order is the row count before the add. For example, with cBlocks 3 and three rows, the
		/// new row gets Block 3 and Order 3. RefreshProgramNodes then recomputes cBlocks as 4.
		/// </summary>
		public void AddProgramBlock(string label, string type, string comment)
		{

			DataTable dt = dProject.Tables["Program"];
			DataRow dr;
			dr = dt.NewRow();
			dr["Block"] = cBlocks++;
			dr["Label"] = label;
			dr["Type"] = type;
			dr["Comment"] = comment;
			dr["Order"] = dt.Rows.Count;
			dt.Rows.Add(dr);
			RefreshProgramNodes();
		}

		/// <summary>
		/// Builds the fixed tree: project root, hardware, symbol table, program, data and settings.
		/// RefreshProgramNodes runs right after the program node is added, because it looks that
		/// node up by pbNode.
		/// </summary>
		void MakeView()
		{
			treeView1.Nodes.Clear();
			treeView1.BeginUpdate();
			// Project root node
			TreeNode tn = new TreeNode(prjprop.НаименованиеПроекта,
				1, 1);
			treeView1.Nodes.Add(tn);

			hwNode = treeView1.Nodes[0].Nodes.Count;

			// Hardware node
			tn = new TreeNode("Аппаратура",
				13, 13);
			treeView1.Nodes[0].Nodes.Add(tn);

			stNode = treeView1.Nodes[0].Nodes.Count;
			// Symbol table node
			tn = new TreeNode("Таблица символов",
				2, 2);
			treeView1.Nodes[0].Nodes.Add(tn);

			pbNode = treeView1.Nodes[0].Nodes.Count;
			// Program blocks node
			tn = new TreeNode("Программа",
				3, 3);
			treeView1.Nodes[0].Nodes.Add(tn);
			RefreshProgramNodes();

			dtNode = treeView1.Nodes[0].Nodes.Count;
			// Data blocks node
			tn = new TreeNode("Данные",
				16, 16);
			// Adds eight fixed data banks, numbered 0..7. The double-click handler has no case for
			// them.
			tn.Nodes.Add(new TreeNode("Банк 0",
				15, 15));
			tn.Nodes.Add(new TreeNode("Банк 1",
				15, 15));
			tn.Nodes.Add(new TreeNode("Банк 2",
				15, 15));
			tn.Nodes.Add(new TreeNode("Банк 3",
				15, 15));
			tn.Nodes.Add(new TreeNode("Банк 4",
				15, 15));
			tn.Nodes.Add(new TreeNode("Банк 5",
				15, 15));
			tn.Nodes.Add(new TreeNode("Банк 6",
				15, 15));
			tn.Nodes.Add(new TreeNode("Банк 7",
				15, 15));
			treeView1.Nodes[0].Nodes.Add(tn);

			psNode = treeView1.Nodes[0].Nodes.Count;
			tn = new TreeNode("Настройки",
				5, 5);
			treeView1.Nodes[0].Nodes.Add(tn);


			treeView1.Nodes[0].Expand();
			treeView1.EndUpdate();
			symtable.SetData(dProject);

		}

		/// <summary>
		/// Creates a new project in this order: hardware tables, the missing tables from
		/// CheckDataSet, messages, symbols, program tables, then the "Fns", "Version" and "Lad"
		/// tables, and finally the tree.
		/// </summary>
		public void Create()
		{
			prjprop = new ProjectSettings(this);
			dProject = new DataSet("ProjectSettings");
			hdwtable.CreateTables(dProject, iFregat.dHardware);
			hdwtable.SetData(dProject, iFregat.dHardware);
			CheckDataSet(dProject);
			messages.SetData(dProject);

			symtable.CreateTables(dProject);

			// Create LAD table

			DataColumn col;
			program = new Program(this);
			program.CreateTables(dProject);

			program.SetParent(iFregat);
			program.SetData(dProject);
			program.Show(dockpanel);

			// FUN names

			DataTable dtFuns = new DataTable("Fns");
			// AutoIncrement starts at 0 by default. The empty first row gets ID 0, so
			// "Fun_1".."Fun_50" get IDs 1..50, matching their numbers.
			col = new DataColumn("ID", typeof(int));
			col.AutoIncrement = true;
			dtFuns.Columns.Add(col);
			col = new DataColumn("Name", typeof(string));
			dtFuns.Columns.Add(col);

			DataRow drFuns = dtFuns.NewRow();
			drFuns["Name"] = "";
			dtFuns.Rows.Add(drFuns);

			// To allow set value 1-50
			for (int i=1;i<=50;i++)
			{
				drFuns = dtFuns.NewRow();
				drFuns["Name"] = "Fun_"+i.ToString();
				dtFuns.Rows.Add(drFuns);
			}

			dProject.Tables.Add(dtFuns);

			// One row of defaults. Date is fixed to the time the column is created.
			DataTable dtv = new DataTable("Version");
			col = new DataColumn("Name", typeof(string));
			col.DefaultValue="";
			dtv.Columns.Add(col);
			col = new DataColumn("File", typeof(string));
			col.DefaultValue = "";
			dtv.Columns.Add(col);
			col = new DataColumn("Autor", typeof(string));
			col.DefaultValue="";
			dtv.Columns.Add(col);
			col = new DataColumn("AutorF", typeof(string));
			col.DefaultValue = "";
			dtv.Columns.Add(col);
			col = new DataColumn("AutorO", typeof(string));
			col.DefaultValue = "";
			dtv.Columns.Add(col);
			col = new DataColumn("Date", typeof(string));
			col.DefaultValue = DateTime.Now.ToString();
			dtv.Columns.Add(col);
			col = new DataColumn("Version", typeof(string));
			col.DefaultValue = "0.0.0";
			dtv.Columns.Add(col);
			DataRow row = dtv.NewRow();
			dtv.Rows.Add(row);

			dProject.Tables.Add(dtv);
			DataColumn col1, col2;
			// The loop runs with <=, so range 64 gives 65 columns, "i0".."i64".
			DataTable dtLadId = new DataTable("Lad");
			int range = 64;
			for (int i = 0; i <= range; i++)
			{
				col = new DataColumn("i" + i.ToString(), typeof(string));
				col.DefaultValue = "%00      ";
				dtLadId.Columns.Add(col);
			}
			col = new DataColumn("Comment", typeof(string));
			dtLadId.Columns.Add(col);
			col = new DataColumn("Block", typeof(int));
			dtLadId.Columns.Add(col);
			col1 = new DataColumn("Circuit", typeof(int));
			dtLadId.Columns.Add(col1);
			col2 = new DataColumn("Number", typeof(int));
			dtLadId.Columns.Add(col2);
			// At this point col still refers to "Block", so the key is Block, Circuit and Number.
			dtLadId.PrimaryKey = new DataColumn[] { col, col1, col2 };
			col = new DataColumn("Data", typeof(string));
			dtLadId.Columns.Add(col);
			dProject.Tables.Add(dtLadId);



			MakeView();
		} // CreateProject(...)

		/// <summary>
		/// Declared with new, so only calls through a ProjectExplorer reference close the child
		/// windows and clear the watch slots.
		/// </summary>
		public new void Close()
		{
			program.Close();
			symtable.Close();
			hdwtable.Close();
			messages.Close();
			iFregat.hmonitor.watch.ClearSlots();
			base.Close();
		}

		/// <summary>
		/// The file is LZSS-decoded into memory and then deserialized with the restricted
		/// DataSetBinder. Only a SerializationException is caught, reported and answered with
		/// false.
		/// </summary>
		public bool Open(string file)
		{

			MemoryStream ms = new MemoryStream();

			Compress.Lzss.lzss lzss = new Compress.Lzss.lzss();
			try
			{
				lzss.Decode(file, ms);
				ms.Position = 0;

				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				bf.Binder = new DataSetBinder();
				prjprop = new ProjectSettings(this);
				try
				{
					// If the stream does not start with a settings array, the catch rewinds it,
					// and the DataSet is read from offset 0 while prjprop keeps its defaults.
					prjprop.Settings = (string[])bf.Deserialize(ms);
				}
				catch
				{
					ms.Position = 0;
				}
				dProject = (DataSet)bf.Deserialize(ms);
				ms.Close();

				// The modification date and file path are overwritten with the current date and
				// the path just opened.
				prjprop.ДатаКорректировки = DateTime.Now.ToLongDateString();
				prjprop.ФайлПроекта = file;
			}
			catch (SerializationException ser)
			{
				MessageBox.Show(" Причина: "+ser.Message, "Невозможно открыть проект");
				return false;
			}
			finally
			{
				ms.Close();
			}

			// Adds tables that older files lack before any window binds to the DataSet.
			CheckDataSet(dProject);

			program = new Program(this);

			program.SetParent(iFregat);
			program.SetData(dProject);

			hdwtable.SetData(dProject, iFregat.dHardware);

			messages.SetData(dProject);
			messages.BindData("Groups");

			program.Show(dockpanel);
			iFregat.settings.SelectedObject = prjprop;

			MakeView();
			iFregat.hmonitor.LoadSettings(System.IO.Path.GetDirectoryName(prjprop.ФайлПроекта));
			return true;
		}

		/// <summary>
		/// With no stored path, the save dialog is shown, and cancelling returns without writing.
		/// The directory is created if it is missing.
		/// </summary>
		public void Save()
		{

			// Save...
			string file = prjprop.ФайлПроекта;

			if (file == "")
			{
				if (saveFileDialog1.ShowDialog() != DialogResult.OK)
					return;
				prjprop.ФайлПроекта = file = saveFileDialog1.FileName;
				if (file == "")
					return;
			}
			string dir = System.IO.Path.GetDirectoryName(file);
			if (!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}
			// ---

			this.Text = "Project: "+prjprop.НаименованиеПроекта;
			treeView1.Nodes[0].Text = prjprop.НаименованиеПроекта;

			// Mark project settings accroding to last version
			prjprop.FregatVersion = iFregat.fgtsettings.ФрегатВерсия;
			// ---
			IsModified = false;
			// Writes the settings first and the DataSet second, the order Open reads them in, then
			// LZSS-encodes the result to the file.
			System.Runtime.Serialization.IFormatter ser = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			MemoryStream ms = new MemoryStream();
			Compress.Lzss.lzss lzss = new Compress.Lzss.lzss();
			ser.Serialize(ms, prjprop.Settings);
			ser.Serialize(ms, dProject);
			ms.Position = 0;
			lzss.Encode(ms, file);
			ms.Close();
			iFregat.AddProject();

			iFregat.hmonitor.SaveSettings(System.IO.Path.GetDirectoryName(prjprop.ФайлПроекта));
			program.ChangesSaved();

			program.CreateUndo();
		} // Save project

		// Check for new tables in dataset (when project version changed)
		public void CheckDataSet(DataSet dataset)
		{
			DataTable dtf;
			DataColumn col;

			// Each table is added only when absent, so repeated calls leave existing tables and
			// rows untouched.
			if (!dataset.Tables.Contains("FindHistory"))
			{
				dtf = new DataTable("FindHistory");
				col = new DataColumn("Text", typeof(string));
				dtf.Columns.Add(col);
				dataset.Tables.Add(dtf);
			}

			if (!dataset.Tables.Contains("ReplaceHistory"))
			{
				dtf = new DataTable("ReplaceHistory");
				col = new DataColumn("Text", typeof(string));
				dtf.Columns.Add(col);
				dataset.Tables.Add(dtf);
			}
			if (!dataset.Tables.Contains("Opcodes"))
			{
				Opcodes op = new Opcodes();
				dtf = op.CreateTables();
				dataset.Tables.Add(dtf);
			}
			if (!dataset.Tables.Contains("Timers"))
			{
				dtf = new DataTable("Timers");
				col = new DataColumn("Var", typeof(string));
				col.DefaultValue = "";
				dtf.Columns.Add(col);
				col = new DataColumn("Offset", typeof(int));
				col.DefaultValue = -1; // No offset
				dtf.Columns.Add(col);
				dataset.Tables.Add(dtf);
			}
		}

		/// <summary>
		/// COMMENT.APL is skipped. needsymb false means no symbol rows are written, unless
		/// ReadSymbols sets it back to true when its dialog is cancelled.
		/// </summary>
		public void ImportBinary(string file)
		{
			needsymb = false;
			needcomm = false;
			Import(file);
		}

		public void ImportStl(string file)
		{
			needsymb = true;
			needcomm = true;
			Import(file);
		}

		/// <summary>
		/// Names the new block after the last folder of the file's directory. For
		/// "C:\\a\\line1\\PROGRAM.BIN", s is "C:\\a\\line1", and the label is "line1".
		/// </summary>
		public void Import(string file)
		{
			impfilename = file;
			string s = System.IO.Path.GetDirectoryName(file);
			string sobj = "Импорт проекта";
			int psl = s.LastIndexOf(System.IO.Path.DirectorySeparatorChar, s.Length-1, s.Length-1);
			if (psl >0)
				sobj = s.Substring(psl+1, s.Length-psl-1);
			else
				sobj = s;

			// AddProgramBlock advances cBlocks, which ImportThread later reads as cBlocks-1.
			AddProgramBlock(sobj, "Stl", "Импорт проекта APL");

			// Start timer for importing in thread
			timer1.Start();
		}

		// Расчет контрольной суммы для всех байт буфера (для сравнения со значениями в PROGRAM.BIN)
		private int CalculateCRCRaw(int addr)
		{
			int cs = 0; // Checksum

			// Adds the bytes 0..addr-1 as unsigned values. Bytes 1, 2 and 255 with addr 3 give
			// 258.
			for (int i=0;i<addr;i++)
			{
				cs+=bblock[i];	
			}
			return cs;
		}

		/// <summary>
		/// Returns without reading when needcomm is false or the file cannot be opened.
		/// </summary>
		void ReadComments(string path)
		{
			byte[] bbb;
			FileStream fs;
			BinaryReader br;

			bool needcomm2 = needcomm;
			try
			{
				fs = new FileStream(System.IO.Path.Combine(path, "COMMENT.APL"), FileMode.Open);
				br = new BinaryReader(fs);
			}
			catch
			{
				fs = null;
				br = null;
				needcomm2 = false;
			}

			if (!needcomm2)
				return;
			
			Encoding Cp866 = Encoding.GetEncoding(866);
			Encoding Utf16 = Encoding.Unicode; 
			// Reads 8192 fixed 81-byte records. Each text ends at the first zero byte and is
			// converted from code page 866. Empty records are skipped, and the others are stored
			// under the record index, which ImportThread uses as the circuit number.
			for (int i = 0; i<8192;i++)
			{
				bbb = br.ReadBytes(81);
				int l;
				for (l=0;l<81;l++)
				{
					if (bbb[l]==0x00)
					{
						break;
					}
				}
				if (l>0)
				{
					byte[] utff = Encoding.Convert(Cp866, Utf16, bbb, 0, l);
					string s = Utf16.GetString(utff);
					comments.Add(i, s);
				}
			}
			fs.Close();
		}


		/// <summary>
		/// Names every address "$" plus five octal digits, so 10 becomes "$00012" and 2047 becomes
		/// "$03777". Hashtable.Add rejects an existing key, so the tables must be empty first, as
		/// ImportThread makes them.
		/// </summary>
		void DummyNames()
		{
			for (int i = 0; i < 2048; i++)
			{
				labels.Add(i, "$" + Convert.ToString(i, 8).PadLeft(5, '0'));
				lcomms.Add(i, "");
			}
		
		}


		/// <summary>
		/// Asks for a symbol file. An ".apl" extension selects fixed records, and any other
		/// extension selects the scanned format.
		/// </summary>
		void ReadSymbols(string impfilename)
		{
			byte[] bbb;
			int[] labchk = new int[2048];

			openFileDialog1.Title = "Укажите файл комментариев SYMBOLIC.APL или *.CPS";
			openFileDialog1.FilterIndex = 2;
			// On cancel every address gets a "$" octal name, and symbol rows are still written.
			if (openFileDialog1.ShowDialog() != DialogResult.OK)
			{
				needsymb = true;		// имена $ooooo и в таблицу символов, как при импорте с символами
				DummyNames();
				return;
			}
			string TheFile = openFileDialog1.FileName;

			String fe = System.IO.Path.GetExtension(TheFile).ToLower();
			native = fe == ".apl";

			FileStream fs;
			BinaryReader br;
			bool needsymb2 = needsymb;
			if (File.Exists(TheFile))
			{
				fs = new FileStream(TheFile, FileMode.Open);
				br = new BinaryReader(fs);
			}
			else
			{
				fs = null;
				br = null;
				needsymb2 = false;
			}
			// The scanned format fills only the addresses it finds, so dummy names are loaded
			// first to cover the rest.
			if (!native || !needsymb2)
				DummyNames();
			if (!needsymb2)
				return;
			byte[] chlen;

			Encoding Cp866 = Encoding.GetEncoding(866);
			Encoding Utf16 = Encoding.Unicode;
			string label="", comment="";
			char[] wechar2 = " ".ToCharArray();

			// Reads 2048 records, each a 6-byte name and an 81-byte comment, both ending at the
			// first zero byte. An empty name becomes "$" plus the octal address.
			if (native)
				for (int i = 0; i < 2048; i++)
				{
					bbb = br.ReadBytes(6);
					int l;
					for (l = 0; l < 6; l++)
					{
						if (bbb[l] == 0x00)
						{
							break;
						}
					}
					if (l > 0)
					{
						byte[] utff = Encoding.Convert(Cp866, Utf16, bbb, 0, l);
						string s = Utf16.GetString(utff).TrimEnd(wechar2);
						// Trailing spaces are trimmed, an empty result becomes "Unk", and ". \\ :
						// ;" and spaces become underscores. A name starting with a digit gets "$",
						// so "1A.B" becomes "$1A_B".
						if (s.Length == 0) s = "Unk";
						s = s.Replace('.', '_');
						s = s.Replace(' ', '_');
						s = s.Replace('\\', '_');
						s = s.Replace(':', '_');
						s = s.Replace(';', '_');
						string v = s.Substring(0, 1);
						int bal = -1;
						try
						{
							bal = Convert.ToInt32(v);
							if (i < 1024)
								v = "$" + s;
							else
								v = "$" + s;
						}
						catch
						{
							v = s;
						}
						s = v;
						// If the name is already in labels, "_" and the octal value of a labchk
						// counter are appended. For example, a repeated "PUMP" becomes "PUMP_1" at
						// the first repeat.
						IDictionaryEnumerator enumerator = labels.GetEnumerator();
						int ix = 1;
						while (enumerator.MoveNext())
						{
							if ((string)enumerator.Value == s)
							{
								labchk[ix]++;
								s += "_"+Convert.ToString(labchk[ix], 8);
								break;
							}
						}
						labels[i] = s;
						label = s;
					}
					else
					{
						label = "$" + Convert.ToString(i, 8).PadLeft(5, '0');
						labels[i] = label;
					}


					int j = 0;
					bbb = br.ReadBytes(81);
					for (j = 0; j < 81; j++)
					{
						if (bbb[j] == 0x00)
						{
							break;
						}
					}
					if (j > 0)
					{

						byte[] utff = Encoding.Convert(Cp866, Utf16, bbb, 0, j);
						string s = Utf16.GetString(utff);
						lcomms[i] = s;
						comment = s;
					}
					else
					{
						comment = "";
						lcomms[i] = "";
					}
				}
			else
			{
				 // Scan native format
				System.IO.FileInfo fi;
				// Loads the whole file and looks for a fixed seven-byte marker ending in three
				// zero bytes. Reading resumes 17 bytes past the marker's start. If the marker is
				// not found near the start of the data, the method returns.
				fi = new System.IO.FileInfo(TheFile);
				long fsize = fi.Length;
				bbb = br.ReadBytes((int)fsize);
				int k = 0;
				while (k<bbb.Length-6)
				{
					if (bbb[k]=='B'&&bbb[1+k]=='M'&&bbb[2+k]=='8'&&bbb[3+k]=='5'&&
						bbb[4+k]==0&&bbb[5+k]==0&&bbb[6+k]==0)
					{
						fs.Position = k+6+11;
						break;
					}
					k++;
				}
				if (k>bbb.Length-10)
					return;

				// Each record is a 2-byte address, a 1-byte name length, 5 name bytes, a 1-byte
				// comment length and 40 comment bytes. The loop stops when fewer than two address
				// bytes remain.
				while (true)
				{
					chlen = br.ReadBytes(2);
					if (chlen.Length != 2) break;

					// Little-endian, so bytes 0x10 and 0x04 give 0x0410, which is 1040.
					int adr = chlen[0]+(chlen[1]<<8);
					chlen = br.ReadBytes(1);
					int llen = chlen[0];
					chlen = br.ReadBytes(5);
					// A length of 1 or less gives the "$" octal name. A length above 5 makes
					// Convert throw, and the catch falls back to the octal address without "$".
					if (llen>1)
					{
						string s="";
						try
						{
							byte[] utf = Encoding.Convert(Cp866, Utf16, chlen, 0, llen);
							s = Utf16.GetString(utf).TrimEnd(wechar2);
						}
						catch
						{
							s = Convert.ToString(adr, 8).PadLeft(5, '0');
						}
						s = s.Replace('.', '_');
						s = s.Replace(' ', '_');
						s = s.Replace('\\', '_');
						s = s.Replace(':', '_');
						s = s.Replace(';', '_');
						string tmps = s.Substring(0, 1);
						int bal = -1;
						try
						{
							bal = Convert.ToInt32(tmps);
							if (adr < 1024)
								tmps = "$" + s;
							else
								tmps = "$" + s;
						}
						catch
						{
							tmps = s;
						}
						s = tmps;
						IDictionaryEnumerator enumerator = labels.GetEnumerator();
						int ix = 1;
						while (enumerator.MoveNext())
						{
							if ((string)enumerator.Value == s)
							{
								labchk[ix]++;
								s += "_"+Convert.ToString(labchk[ix], 8);
								break;
							}
						}
						labels[adr] = s;
						label = s;
					}
					else
					{
						label = "$" + Convert.ToString(adr, 8).PadLeft(5, '0');
						labels[adr] = label;
					}

					int llenc=0;
					chlen = br.ReadBytes(1);
					llenc = chlen[0];
					chlen = br.ReadBytes(40);
					if (llenc>0)
					{

						byte[] utf = Encoding.Convert(Cp866, Utf16, chlen, 0, llenc);
						string s = "";
						try
						{
							s = Utf16.GetString(utf);
							lcomms[adr] = s;
							comment = s;
						}
						catch
						{
						}
					}
				}
			}
			fs.Close();
		}

		/// <summary>
		/// Runs from the timer tick, so the whole import blocks the UI. Symbols are read before the
		/// symbol rows are written, and comments are read before decoding, because the decoder
		/// looks both up.
		/// </summary>
		private void ImportThread()
		{
			int i, k, l;
			string path = impfilename;

			panel.Text = "Импорт проекта ";

			labels.Clear();
			lcomms.Clear();
			comments.Clear();

			FileStream fs = new FileStream(path, FileMode.Open);
			DataTable dt, ds;
			DataView foundRows;
			DataRow dr;

			// Определяем кодировку. Этот шаг необходим при переносе данных в БД,
			// которая не поддерживает Cp866, а также при подстановке текстов контактов из БД
			Encoding Cp866 = Encoding.GetEncoding(866);
			Encoding Utf16 = Encoding.Unicode;

			// The view is sorted by Name so that Find can match decoded operand names to symbol
			// IDs for cross-references.
			dt = dProject.Tables["SymbolTable"];
			foundRows = dt.DefaultView;
			foundRows.Sort = "Name";
			ds = dProject.Tables["XrefTable"];

			string dir = System.IO.Path.GetDirectoryName(path);

			ReadSymbols(impfilename);


			panel.Text = "Обработка SYMBOLIC.APL ";

			// Writes one row per address 0..2047: "I" below 1024 and "F" from 1024 up, all of them
			// Bit size and global.
			if (needsymb)
				for (i = 0; i < 2048; i++)
				{
					string label = (string)labels[i];
					string comment = (string)lcomms[i];
					dr = dt.NewRow();
					dr["Name"] = label;
					dr["Comment"] = comment;
					dr["Size"] = "Bit";
					if (i < 1024)
					{
						dr["Type"] = "I";
					}
					else
					{
						dr["Type"] = "F";
					}
					dr["Def"] = "M";
					dr["Scope"] = "Global";
					dr["Address"] = i;
					dt.Rows.Add(dr);
				}

			panel.Text = "Process COMMENT.APL ";
			ReadComments(dir);

			int progbegin = 0;

			panel.Text = "Reading PROGRAM.BIN ";

			// Чтение программы
			BinaryReader br = new BinaryReader(fs);
			// Reads up to 16384 bytes. Decoding stops at the first offset of the six-byte end
			// sequence. If none is found, or it sits at offset 0, a message is shown and the whole
			// buffer is decoded.
			bblock = br.ReadBytes(16384);
			fs.Close();
			// Поиск окончания программы. Критерий - шестибайтовый фрагмент
			for (i = 0; i < (16376); i++)
			{
				if (bblock[i] == 0x0F && bblock[i + 1] == 0xF8
					 && bblock[i + 2] == 0x57 && bblock[i + 3] == 0xF8
					 && bblock[i + 4] == 0xC0 && bblock[i + 5] == 0x00)
				{
					progbegin = i;
					break;
				}
			}
			if (progbegin == 0)
			{
				MessageBox.Show("Не найден концевой фрагмент.");
				progbegin = bblock.Length;
			}

			Opcodes iCop = new Opcodes();
			// Creates the "Stl" table through the StlEditor constructor when the project has none
			// yet.
			if (!dProject.Tables.Contains("Stl"))
			{
				new StlEditor(program, dProject, "Stl", cBlocks-1, "", this);
			}
			dt = dProject.Tables["Stl"];
			// cb is the block added by Import. circ starts at -1, so the first header is circuit
			// 0, and cir true makes the first instruction open it.
			int cb = cBlocks-1, circ=-1;
			bool cir = true;
			int cN=0;
			iFregat.WaitState(true);
			DataRow drName = null;
			// Opcodes.COP maps the first byte to an opcode index, and a negative index stops
			// decoding. OpLength advances k to the next instruction.
			for (k = 0; k < progbegin; k += l)
			{
				panel.Text = "Импорт цепи "+circ.ToString();
				// Определяем код операции
				i = Opcodes.COP(bblock[k]);
				if (i<0) {
					break;
				}
				// Определяем длину команды
				l = iCop.OpLength[i];

				string s="";
				// Any opcode except 7 and 9 opens a new circuit when cir is set. It adds a header
				// row with Number -999 and the label "[n]." or "[n], text". In the scanned format
				// the previous header is relabelled first, because output instructions may have
				// added its comment meanwhile.
				if (cir && (i!=7 && i!=9))
				{
					if (!native)
					{
						if (circ > -1)
						{
							try
							{
								s = (string)comments[circ];
							}
							catch
							{
							}
							if (s!="")
							{
								drName["Label"] = "["+circ.ToString()+"], "+(string)comments[circ];
							}
							else
							{
								drName["Label"] = "["+circ.ToString()+"].";
							}
						}
					}
					circ++;
					drName = dt.NewRow();
					drName["Address"] = "";
					drName["Block"] = cb;
					drName["Circuit"] = circ;
					drName["Number"] = -999;
					try
					{
						s = (string)comments[circ];
					}
					catch
					{
					}
					if (s!="")
					{
						drName["Label"] = "["+circ.ToString()+"], "+(string)comments[circ];
					}
					else
					{
						drName["Label"] = "["+circ.ToString()+"].";
					}
					dt.Rows.Add(drName);
					cir = false;
					cN = 0;
				}
				// Добавляем команду в таблицу Данных
				dr = dt.NewRow();
				// Label and Address are the octal byte offset, and COP is the index in hex. For
				// example, k=10 and i=16 give "M00012", "00012" and "10".
				dr["Label"] = "M" + Convert.ToString(k, 8).PadLeft(5, '0');
				dr["Address"] = Convert.ToString(k, 8).PadLeft(5, '0');
				dr["COP"] = Convert.ToString(i, 16).PadLeft(2, '0');
				string oper = iCop.OpMnemonic[i];
				dr["Mnemonic"] = oper;
				int operand;
				// Opcodes 16, 20 and 24 take 13 bits and double them into an "M" address. Bytes
				// 0x01 and 0x02 give 258, doubled to 516, named "M01004".
				switch (i)
				{
					case 16:
					case 20:
					case 24:
						operand = (((bblock[k] & 0x1F) << 8) + bblock[k + 1]) << 1;
						dr["Comment"] = "";
						dr["Symb"] = "M" + Convert.ToString(operand, 8).PadLeft(5, '0');
						s = "M" + Convert.ToString(operand, 8).PadLeft(5, '0');
						break;
					default:
						// Other opcodes take an 11-bit bit address 0..2047. For example, bytes
						// 0x05 and 0x10 give 1296.
						operand = ((bblock[k] & 0x07) << 8) + bblock[k + 1];
						dr["Comment"] = "";
						s = (string)labels[operand];
						// An empty label becomes "io_" below 1024 and "ff_" from 1024 up. A named
						// operand found in the symbol table adds an "R" cross-reference row for
						// this block and circuit.
						if ((string)labels[operand] == "")
						{
							s = (operand<1024?"io_":"ff_")+Convert.ToString(operand, 8).PadLeft(5, '0');
							dr["Symb"] = s;
						}
						else
						{
							string lab = (string)labels[operand];
							dr["Symb"] = labels[operand];
							int rowIndex = foundRows.Find(lab);
							if (rowIndex >= 0)
							{
								int id = (int)foundRows[rowIndex]["ID"];
								DataRow drx = ds.NewRow();
								drx["ID"] = id;
								drx["Type"] = "R";
								drx["Block"] = cb;
								drx["Circuit"] = circ;
								drx["Count"] = 1;
								ds.Rows.Add(drx);
							}
						}
						break;
				}
				// Contact holds "C:name;" followed by the parameters. TIM and CTR take a
				// three-digit decimal number from the third byte, so 7 gives "N:007;".
				string d = "C:"+s+";";
				// Add parameters
				int parval;
				int param1, param2, param3, fonnum;
				switch (oper)
				{
					case "TIM":
						parval = bblock[k + 2];
						d += "N:"+Convert.ToString(parval, 10).PadLeft(3, '0')+";";
						break;
					case "CTR":
						parval = bblock[k + 2];
						d += "N:"+Convert.ToString(parval, 10).PadLeft(3, '0')+";";
						break;
					// FON reads its number from byte 3 and three big-endian 16-bit parameters from
					// bytes 4..9. Data stores the number and the parameters in 6-digit octal, so
					// 256 becomes "000400".
					case "FON":
						fonnum = bblock[k + 3];
						param1 = bblock[k + 4]*256 + bblock[k+5];
						param2 = bblock[k + 6]*256 + bblock[k+7];
						param3 = bblock[k + 8]*256 + bblock[k+9];
						d += "N:"+Convert.ToString(fonnum, 10).PadLeft(3, '0')+";";
						d += GetParamString("S", param1, program.ParamDescription("S", fonnum));
						d += GetParamString("D", param2, program.ParamDescription("D", fonnum));
						d += GetParamString("R",  param3, program.ParamDescription("R", fonnum));
						dr["Data"] = Convert.ToString(fonnum, 10).PadLeft(3, '0')+","
							+Convert.ToString(param1, 8).PadLeft(6, '0')+","
							+Convert.ToString(param2, 8).PadLeft(6, '0')+","
							+Convert.ToString(param3, 8).PadLeft(6, '0');
						break;
				}

				// Если команда вывода из файла native имен, то и добавляем комментарии
				// в таблицу из this.comments.
				// Поскольку код является верхним в цепи (label), то и назначаем цепи.
				if (!native)
				{
					// In the scanned format these mnemonics set the circuit comment. An existing
					// entry is replaced by the bare label, and a new one becomes "[label]
					// comment".
					if (oper=="YON"||oper=="TIM"||oper=="CTR"||oper=="FON"||oper=="SON"||oper=="SOF")
					{
					if (comments.ContainsKey(circ))
					{
							comments[circ] = labels[operand];
					}
					else
					{
						comments.Add(circ, "["+(string)labels[operand]+"] "+(string)lcomms[operand]);
					}
					}
				}

				dr["Contact"] = d;
				dr["Block"] = cb;
				dr["Circuit"] = circ;
				dr["Number"] = cN;
				cN++;

				dt.Rows.Add(dr);
				// Opcodes 10..14 close the circuit, so the next instruction other than 7 or 9
				// starts a new header.
				if (i>9 && i<15)
				{
					cir = true; // Последующий код будет началом новой цепи
				}
			}
			panel.Text = "Импорт завершен. ";
			iFregat.WaitState(false);
		}

		/// <summary>
		/// Formats a "par:value;" pair by description code. "O" gives 5 octal digits, "B" 4
		/// lowercase hex digits ("B", 255 gives "B:00ff;"), and "D" 5 decimal digits. An unknown
		/// code gives "par:;".
		/// </summary>
		private string GetParamString(string par, int val, string pd)
		{
			string s = par+":";
			switch (pd)
			{
				// Below 2048 the value is a bit address, added to the symbol table as size 1 with
				// "I" or "F". From 2048 up it gets a size-2 "M" entry named from labels or "mm_"
				// plus octal.
				case "M":
					string label;
					if (val<2048)
					{
					   if (labels.ContainsKey(val))
						{
							label = (string) labels[val];
						}
						else
						{
							label = (val<1024?"io_":"ff_")+Convert.ToString(val, 8).PadLeft(5, '0');
						}
						if (symtable.FindVariable(label) == -1)
						{
							symtable.AddToSymbolTable(label, "M", (val<1024?"I":"F"), val, 1);
						}
					}
					else
					{
						if (labels.ContainsKey(val))
						{
							label = (string) labels[val];
							if (symtable.FindVariable(label) == -1)
							{
								symtable.AddToSymbolTable(label, "M", "M", val, 2);
							}
						}
						else
						{
							label = "mm_"+Convert.ToString(val, 8).PadLeft(5, '0');
							if (symtable.FindVariable(label) == -1)
							{
								symtable.AddToSymbolTable(label, "M", "M", val, 2);
							}
						}
					}
					// Covers an empty name taken from labels, so the contact text always carries a
					// name.
					if (label == "")
					{
						label = (val<1024?"io_":"ff_")+Convert.ToString(val, 8).PadLeft(5, '0');
					}
					s += label;
					break;
				case "O":
					s += Convert.ToString(val, 8).PadLeft(5, '0');
					break;
				case "B":
					s += Convert.ToString(val, 16).PadLeft(4, '0');
					break;
				case "D":
					s += Convert.ToString(val, 10).PadLeft(5, '0');
					break;
			}
			s += ";";
			return s;
		}



		/// <summary>
		/// Shows the text in status bar panel 1.
		/// </summary>
		public void LADCallback(string text)
		{
			sbpanel.Text = text;
			if (text.Length < 5)
			{
			}
		}

		/// <summary>
		/// Removes only the first entry equal to the text.
		/// </summary>
		public void WinCallback(string text)
		{
			int windex = WindowsList.IndexOf(text);
			if (windex >= 0)
				WindowsList.RemoveAt(windex);
			sbpanel.Text = "Window disposed:"+text;
		}

		public void ShowProgram()
		{
			program.Show(dockpanel);
		}

		public void ShowCode(DataTable dt)
		{
		}

		// Вызов окна отображения набора данных - для отладки
		public void ShowDataSet()
		{
			// Lists the table names separated by "\n\r" in a message box.
			string st = "";
			for (int i = 0; i < dProject.Tables.Count; i++)
			{
				st += dProject.Tables[i].TableName;
				st += "\n\r";
			}
			MessageBox.Show(st);
		}

		public void ShowSymbols()
		{
			symtable.Show(dockpanel);
		}

		/// <summary>
		/// Follows the same "NETPLC" rule as Display.
		/// </summary>
		private void HardwareSetup()
		{
			if (prjprop.ТипПЛК != "NETPLC")
				hdwtable.Show(dockpanel);
		}

		/// <summary>
		/// Points the shared property window at this project's settings object.
		/// </summary>
		public void ShowSettings()
		{
			prjsettings.WindowCaptionText = "Настройки проекта";
			prjsettings.SelectedObject = prjprop;
			prjsettings.Show(dockpanel);

		}

		/// <summary>
		/// Compares the selected node with the nodes at the indexes MakeView recorded. The root,
		/// data banks and block nodes have no action.
		/// </summary>
		private void treeView1_DoubleClick(object sender, System.EventArgs e)
		{
			if (treeView1.SelectedNode == treeView1.Nodes[0].Nodes[hwNode]) // Hardware
			{
				HardwareSetup();
			}
			else if (treeView1.SelectedNode == treeView1.Nodes[0].Nodes[stNode]) // Symbol table
			{
				ShowSymbols();
			}
			else if (treeView1.SelectedNode == treeView1.Nodes[0].Nodes[pbNode]) // Program blocks
			{
				ShowProgram(); 
			}
			else if (treeView1.SelectedNode == treeView1.Nodes[0].Nodes[psNode]) // Settings
			{
				ShowSettings();
			}
		}

		private void treeView1_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
		}

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			// Stop timer to start workerthread only once
			timer1.Stop();

			ImportThread();
		}

		// Допустимые типы при чтении проекта и блока из файла
		internal sealed class DataSetBinder : SerializationBinder
		{
			/// <summary>
			/// Only four types are allowed, matched by full name with the assembly ignored. Any
			/// other type throws. When that happens while the settings array is being read, the
			/// catch in Open rewinds the stream instead.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(DataSet).FullName) return typeof(DataSet);
				if (typeName == typeof(string[]).FullName) return typeof(string[]);
				if (typeName == typeof(Version).FullName) return typeof(Version);
				if (typeName == typeof(SerializationFormat).FullName) return typeof(SerializationFormat);
				throw new SerializationException("Недопустимый тип в файле: " + typeName);
			}
		}

	}
}
