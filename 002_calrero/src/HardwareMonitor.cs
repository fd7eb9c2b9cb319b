/*
 * Provides a dockable control panel that connects to a PLC or its simulator through an FSimulator
 * object, either created in-process or reached as an HTTP remoting proxy, then polls it on a UI
 * timer and offers run, stop, step, program read, write, flash and compare commands. Watched
 * variables are reference-counted per I/O byte in ioexc and by name in watchtab. PLCRead uses
 * those counts to decide which bytes to fetch into iobuf, and ReadWatch answers from that buffer.
 * Program images end with a six-byte marker that CheckEOF finds, followed by a fixed block holding
 * the project name. ConnectProc must succeed before polling or any command, since they all call
 * remSim, which DisconnectProc sets to null.
 */
namespace calrero {
  using System;
  using System.Drawing;
  using System.Drawing.Imaging;
  using System.Collections;
  using System.ComponentModel;
  using System.IO;
  using System.Text;
  using System.Windows.Forms;
  using System.Runtime.Remoting;
  using System.Runtime.Remoting.Channels;
  using System.Runtime.Remoting.Channels.Http;
  using System.Runtime.Serialization;
  using System.Runtime.Serialization.Formatters.Binary;
  using WeifenLuo.WinFormsUI;
  using FSim;

  using System.Threading;
  
  
  
  public class HardwareMonitor : DockContent {
    //----------------------------------------
    // Методы упраления консолью
    //----------------------------------------
    public string lastpath;
    void Log(string msg){
    }

    string connectname="";
    public FSimulator remSim=null;      //Фактическая реализация логики ПЛК
    public bool connected=false;        //Флаг наличия связи с устройством
    string regport="8989";              //Текущий номер порта регистрации связи
    bool registered=false;              //Процесс клиента регистрации связи

    bool devicemode=false;              //Флаг вызова эмулятора ПЛК (симулятора)
    int devicetype=0;                   //Тип связи ПЛК-ПК
    int interfacetype=0;                //Тип интерфейса RS-232 (0) или Ethernet(1)
    /// <summary>
    /// Indexed in step with devices: entry k is the interface code sent to the controller for
    /// device k, so "CPU-ISA" (index 3) sends 8 and "TOYOPUC" (index 4) sends 7. ChangeDeviceMode
    /// repeats the same mapping case by case.
    /// </summary>
    int[] interf_type=new int[]{0,0,1,8,7};    //Параметр, передаваемый в ПЛК для выбора интерфейса
    string[] devices=new string[]{"симулятор","CPU165/232","CPU165/485","CPU-ISA","TOYOPUC"};
    string devicename="симулятор";      //Тип ПЛК

    //----------------------------------------
    // Работа с портами связи в реальном масштабе времени
    //----------------------------------------
    public byte[] iobuf=new byte[256];   //Буфер, в котором содержится передаваемые между ПЛК и ПК данные
    /// <summary>
    /// Reference count per I/O byte, raised by AddWatchAddress and lowered by ReleaseWatchAddress,
    /// which never takes it below zero. A non-zero entry makes PLCRead fetch that byte and
    /// CreateSlots give it a watch slot.
    /// </summary>
    public int[] ioexc=new int[256];     //Учет контролируемых байт ввода-вывода, сколько переменных используется в каждом из них
    int ioslots=256;                      //Сколько отображается со стороны ПЛК в буфере (ввод-вывод)
    int rtime=0;                          //Время цикла обмена данными
    int rrefresh=0;                       //Скорость обновления индикации
    System.Text.StringBuilder lgr=new System.Text.StringBuilder();
    int lgrlines=0;

    /// <summary>
    /// Sets the size of data, the number of watch slots PLCRead scans and the size of the block
    /// DbgDumpWatch writes.
    /// </summary>
    const int maxvd=256;                  //Максимальное количество "наблюдаемых" переменных при новом подходе
    int maxv=256;                         //Максимальное количество "наблюдаемых" переменных
    int[] watchslots=new int[256];        //Слоты содержат номера адресов в буфере ввода-вывода
    /// <summary>
    /// Maps a variable name to object[]{bit address, reference count}. SetWatch adds an entry or
    /// increments it, and SetWatches with set=false decrements it and removes it at one.
    /// </summary>
    Hashtable watchtab = new Hashtable(); //Таблица номеров наблюдаемых переменных
    
    //Информация о значениях таймеров системы
    public Hashtable TimerValues=new Hashtable();
    
    //----------------------------------------
    //  Конструкторы, деструкторы, (де)сериализация
    //----------------------------------------
    private ImageList imageList1;
    private Label label2;
    private Label label1;
    private Panel panel1;
    private ToolBar toolBar1;
    private ToolBarButton toolBarButton1;
    private ToolBarButton toolBarButton2;
    private TextBox portname;
    private TextBox hostname;
    private System.Windows.Forms.Timer timer1;
    private System.ComponentModel.IContainer components;
    private Label connectpicture;
    private Splitter splitter1;
    private ToolBarButton toolBarButton3;
    private Panel panel2;
    private ComboBox comboBox1;
    private ToolBarButton toolBarButton8;
    private HttpChannel channel=null;
    public Telsadex telsadex=null;        //Зарезервировано для обратной связи
    private Label ReadTime;
    
    /// <summary>
    /// The main form is stored before InitializeComponent because ShowOffline is called on it right
    /// after. watch is created last, so LoadSettings, which passes data to watch, can only run once
    /// construction has finished.
    /// </summary>
    public HardwareMonitor(Telsadex f,DockPanel dp){
      Log("---------starting..");
      telsadex=f;                       //Наблюдать связь с главной формой
      dockPanel = dp;
      InitializeComponent();          //Инициализация компонентов формы
      // Setting the index raises SelectedIndexChanged, so the timer interval is taken from item 4
      // of the list, the text "70".
      comboBox1.SelectedIndex=4;      //Время обновления = 100 мс
      panel2.Enabled=false;            //Отключить кнопки
      telsadex.ShowOffline();

      Log("set default connection");
      watch=new Watch(this);          //Отображение хранилища переменных
    }
    /// <summary>
    /// Scratch buffer reused by PLCRead for timer and I/O reads; its 256 bytes bound the longest
    /// grouped I/O read.
    /// </summary>
    byte[] data=new byte[maxvd];      //Доступ к содержимому памяти

    /// <summary>
    /// Uses the folder of the running executable.
    /// </summary>
    public void LoadSettings(){
      string path=System.IO.Path.GetDirectoryName(Application.ExecutablePath);
      LoadSettings(path);
    }
    /// <summary>
    /// Reads Hmonitor.ini from the given folder as one BinaryFormatter-serialized ArrayList and
    /// hands it to watch. A missing file is skipped without a message, a bad one is reported in a
    /// message box, and the stream is closed in either case. The folder is kept in lastpath.
    /// </summary>
    public void LoadSettings(String path){
      lastpath=path;
      string str=System.IO.Path.Combine(path,"Hmonitor.ini");
      if (System.IO.File.Exists(str)){
        System.IO.FileStream fs=new System.IO.FileStream(str,System.IO.FileMode.Open);
        try{
          BinaryFormatter formatter =new BinaryFormatter();
          ArrayList al=(ArrayList)formatter.Deserialize(fs);
          watch.Deserialize(al);
        }
        catch(Exception wexp){
          MessageBox.Show("Настройка модуля связи не загружена.\n\r Причина: "+wexp.Message);
          Log("Настройка модуля связи не загружена.\n\r Причина: "+wexp.Message);
        }
        finally{
          fs.Close();
        }
      }
      Log("end loading settings");
    }
    /// <summary>
    /// Saves next to the project file named in the project properties, so a project must be loaded.
    /// </summary>
    public void SaveSettings() {
      SaveSettings(System.IO.Path.GetDirectoryName(telsadex.project.prjprop.ФайлПроекта));
    }
    /// <summary>
    /// Writes watch's ArrayList to Hmonitor.ini with FileMode.Create, replacing any earlier file,
    /// in the format LoadSettings reads back.
    /// </summary>
    public void SaveSettings(string path) {
      ArrayList al=watch.Serialize();
      IFormatter formatter = new BinaryFormatter();
      Stream stream = new System.IO.FileStream(System.IO.Path.Combine(path,"Hmonitor.ini"),
                                                System.IO.FileMode.Create,System.IO.FileAccess.Write, System.IO.FileShare.None);
      formatter.Serialize(stream,al);
      stream.Close();
    }
    /// <summary>
    /// Hands this monitor to the main form's connection manager, which decides what to connect to.
    /// </summary>
    public void DefConn() {
      telsadex.connman.AutoConnect(this);
    }
    /// <summary>
    /// Components owned by the container, timer1 among them, are disposed only when disposing is
    /// true.
    /// </summary>
    protected override void Dispose(bool disposing){
      if (disposing){
        if (components != null){
          components.Dispose();
        }
      }
      base.Dispose(disposing);
	    timer1.Stop();
    }

    private System.Windows.Forms.Label label4;

    private System.Windows.Forms.NumericUpDown nodeNumber;
    private System.Windows.Forms.NumericUpDown comNumber;
    private System.Windows.Forms.Label nodeLabel;
    private System.Windows.Forms.Label comLabel;
    private Memslot ms;
    private System.Windows.Forms.SaveFileDialog saveFileDialog1;
    private System.Windows.Forms.OpenFileDialog openFileDialog1;
    private System.Windows.Forms.ToolBarButton toolBarButton14;
    public Watch watch;
    private System.Windows.Forms.Button bFlash;
    private System.Windows.Forms.Button bWrite;
    private System.Windows.Forms.Button bStop;
    private System.Windows.Forms.Button bStep;
    private System.Windows.Forms.Button bRead;
    private System.Windows.Forms.Button bPusk;
    private System.Windows.Forms.NumericUpDown lStep1;
    private System.Windows.Forms.NumericUpDown lStep10;
    private System.Windows.Forms.NumericUpDown lStep100;
    private System.Windows.Forms.ImageList imageList2;
    private DockPanel dockPanel;
    private System.Windows.Forms.Button button1;
    private System.Windows.Forms.Button bCompare;
    
    private void InitializeComponent(){
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HardwareMonitor));
      this.imageList1 = new System.Windows.Forms.ImageList(this.components);
      this.label2 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.portname = new System.Windows.Forms.TextBox();
      this.hostname = new System.Windows.Forms.TextBox();
      this.panel1 = new System.Windows.Forms.Panel();
      this.label4 = new System.Windows.Forms.Label();
      this.imageList2 = new System.Windows.Forms.ImageList(this.components);
      this.nodeNumber = new System.Windows.Forms.NumericUpDown();
      this.comNumber = new System.Windows.Forms.NumericUpDown();
      this.nodeLabel = new System.Windows.Forms.Label();
      this.comLabel = new System.Windows.Forms.Label();
      this.comboBox1 = new System.Windows.Forms.ComboBox();
      this.ReadTime = new System.Windows.Forms.Label();
      this.connectpicture = new System.Windows.Forms.Label();
      this.toolBar1 = new System.Windows.Forms.ToolBar();
      this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
      this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
      this.toolBarButton3 = new System.Windows.Forms.ToolBarButton();
      this.toolBarButton8 = new System.Windows.Forms.ToolBarButton();
      this.toolBarButton14 = new System.Windows.Forms.ToolBarButton();
      this.timer1 = new System.Windows.Forms.Timer(this.components);
      this.splitter1 = new System.Windows.Forms.Splitter();
      this.panel2 = new System.Windows.Forms.Panel();
      this.bCompare = new System.Windows.Forms.Button();
      this.lStep100 = new System.Windows.Forms.NumericUpDown();
      this.lStep10 = new System.Windows.Forms.NumericUpDown();
      this.lStep1 = new System.Windows.Forms.NumericUpDown();
      this.bFlash = new System.Windows.Forms.Button();
      this.bWrite = new System.Windows.Forms.Button();
      this.bStop = new System.Windows.Forms.Button();
      this.bStep = new System.Windows.Forms.Button();
      this.bRead = new System.Windows.Forms.Button();
      this.bPusk = new System.Windows.Forms.Button();
      this.button1 = new System.Windows.Forms.Button();
      this.panel1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nodeNumber)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.comNumber)).BeginInit();
      this.panel2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.lStep100)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.lStep10)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.lStep1)).BeginInit();
      this.SuspendLayout();
      // 
      // imageList1
      // 
      this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
      for(int i = this.imageList1.Images.Count; i < 14; i++) this.imageList1.Images.Add(new System.Drawing.Bitmap(16, 16)); // blank placeholders
      this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
      this.imageList1.Images.SetKeyName(0, "");
      this.imageList1.Images.SetKeyName(1, "");
      this.imageList1.Images.SetKeyName(2, "");
      this.imageList1.Images.SetKeyName(3, "");
      this.imageList1.Images.SetKeyName(4, "");
      this.imageList1.Images.SetKeyName(5, "");
      this.imageList1.Images.SetKeyName(6, "");
      this.imageList1.Images.SetKeyName(7, "");
      this.imageList1.Images.SetKeyName(8, "");
      this.imageList1.Images.SetKeyName(9, "");
      this.imageList1.Images.SetKeyName(10, "");
      this.imageList1.Images.SetKeyName(11, "");
      this.imageList1.Images.SetKeyName(12, "");
      this.imageList1.Images.SetKeyName(13, "");
      // 
      // label2
      // 
      this.label2.BackColor = System.Drawing.Color.Transparent;
      this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
      this.label2.Location = new System.Drawing.Point(8, 40);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(40, 16);
      this.label2.TabIndex = 8;
      this.label2.Text = "PORT";
      this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // label1
      // 
      this.label1.BackColor = System.Drawing.Color.Transparent;
      this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
      this.label1.Location = new System.Drawing.Point(8, 8);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(32, 16);
      this.label1.TabIndex = 7;
      this.label1.Text = "URL";
      this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // portname
      // 
      this.portname.BackColor = System.Drawing.SystemColors.Control;
      this.portname.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.portname.ForeColor = System.Drawing.Color.Black;
      this.portname.Location = new System.Drawing.Point(48, 40);
      this.portname.Name = "portname";
      this.portname.Size = new System.Drawing.Size(72, 20);
      this.portname.TabIndex = 6;
      this.portname.Text = "8989";
      // 
      // hostname
      // 
      this.hostname.BackColor = System.Drawing.SystemColors.Control;
      this.hostname.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.hostname.ForeColor = System.Drawing.Color.Black;
      this.hostname.Location = new System.Drawing.Point(47, 8);
      this.hostname.Name = "hostname";
      this.hostname.Size = new System.Drawing.Size(72, 20);
      this.hostname.TabIndex = 5;
      this.hostname.Text = "local";
      // 
      // panel1
      // 
      this.panel1.BackColor = System.Drawing.Color.Transparent;
      this.panel1.Controls.Add(this.label4);
      this.panel1.Controls.Add(this.nodeNumber);
      this.panel1.Controls.Add(this.comNumber);
      this.panel1.Controls.Add(this.label1);
      this.panel1.Controls.Add(this.label2);
      this.panel1.Controls.Add(this.portname);
      this.panel1.Controls.Add(this.hostname);
      this.panel1.Controls.Add(this.nodeLabel);
      this.panel1.Controls.Add(this.comLabel);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel1.ForeColor = System.Drawing.SystemColors.Control;
      this.panel1.Location = new System.Drawing.Point(0, 26);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(229, 123);
      this.panel1.TabIndex = 9;
      // 
      // label4
      // 
      this.label4.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.label4.Cursor = System.Windows.Forms.Cursors.Hand;
      this.label4.ImageIndex = 1;
      this.label4.ImageList = this.imageList2;
      this.label4.Location = new System.Drawing.Point(128, 8);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(80, 101);
      this.label4.TabIndex = 17;
      this.label4.Click += new System.EventHandler(this.label4_Click);
      // 
      // imageList2
      // 
      this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
      for(int i = this.imageList2.Images.Count; i < 5; i++) this.imageList2.Images.Add(new System.Drawing.Bitmap(16, 16)); // blank placeholders
      this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
      this.imageList2.Images.SetKeyName(0, "");
      this.imageList2.Images.SetKeyName(1, "");
      this.imageList2.Images.SetKeyName(2, "");
      this.imageList2.Images.SetKeyName(3, "");
      this.imageList2.Images.SetKeyName(4, "");
      // 
      // nodeNumber
      // 
      this.nodeNumber.Location = new System.Drawing.Point(48, 64);
      this.nodeNumber.Maximum = new decimal(new int[] {
                                                        257,
                                                        0,
                                                        0,
                                                        0});
      this.nodeNumber.Name = "nodeNumber";
      this.nodeNumber.Size = new System.Drawing.Size(72, 20);
      this.nodeNumber.TabIndex = 15;
      // 
      // comNumber
      // 
      this.comNumber.Location = new System.Drawing.Point(47, 88);
      this.comNumber.Maximum = new decimal(new int[] {
                                                       99,
                                                       0,
                                                       0,
                                                       0});
      this.comNumber.Minimum = new decimal(new int[] {
                                                       1,
                                                       0,
                                                       0,
                                                       0});
      this.comNumber.Name = "comNumber";
      this.comNumber.Size = new System.Drawing.Size(72, 20);
      this.comNumber.TabIndex = 14;
      this.comNumber.Value = new decimal(new int[] {
                                                     1,
                                                     0,
                                                     0,
                                                     0});
      // 
      // nodeLabel
      // 
      this.nodeLabel.ForeColor = System.Drawing.SystemColors.ControlText;
      this.nodeLabel.Location = new System.Drawing.Point(8, 64);
      this.nodeLabel.Name = "nodeLabel";
      this.nodeLabel.Size = new System.Drawing.Size(40, 24);
      this.nodeLabel.TabIndex = 16;
      this.nodeLabel.Text = "NODE";
      this.nodeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // comLabel
      // 
      this.comLabel.ForeColor = System.Drawing.SystemColors.ControlText;
      this.comLabel.Location = new System.Drawing.Point(8, 88);
      this.comLabel.Name = "comLabel";
      this.comLabel.Size = new System.Drawing.Size(40, 24);
      this.comLabel.TabIndex = 15;
      this.comLabel.Text = "COM";
      this.comLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // comboBox1
      // 
      this.comboBox1.Items.AddRange(new object[] {
                                                   "30",
                                                   "40",
                                                   "50",
                                                   "60",
                                                   "70",
                                                   "80",
                                                   "90",
                                                   "100",
                                                   "200",
                                                   "300",
                                                   "400",
                                                   "500",
                                                   "600",
                                                   "700",
                                                   "800",
                                                   "900",
                                                   "1000",
                                                   "1100",
                                                   "1200",
                                                   "1300",
                                                   "1400",
                                                   "1500",
                                                   "2000",
                                                   "2500",
                                                   "3000"});
      this.comboBox1.Location = new System.Drawing.Point(128, 11);
      this.comboBox1.Name = "comboBox1";
      this.comboBox1.Size = new System.Drawing.Size(70, 21);
      this.comboBox1.TabIndex = 1;
      this.comboBox1.Text = "Tim";
      this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
      // 
      // ReadTime
      // 
      this.ReadTime.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
      this.ReadTime.Location = new System.Drawing.Point(31, 12);
      this.ReadTime.Name = "ReadTime";
      this.ReadTime.Size = new System.Drawing.Size(88, 16);
      this.ReadTime.TabIndex = 5;
      this.ReadTime.Text = "time";
      this.ReadTime.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // connectpicture
      // 
      this.connectpicture.BackColor = System.Drawing.SystemColors.Control;
      this.connectpicture.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.connectpicture.ForeColor = System.Drawing.SystemColors.Desktop;
      this.connectpicture.ImageAlign = System.Drawing.ContentAlignment.BottomRight;
      this.connectpicture.ImageIndex = 0;
      this.connectpicture.ImageList = this.imageList1;
      this.connectpicture.Location = new System.Drawing.Point(16, 40);
      this.connectpicture.Name = "connectpicture";
      this.connectpicture.Size = new System.Drawing.Size(184, 168);
      this.connectpicture.TabIndex = 12;
      this.connectpicture.Text = "Off";
      this.connectpicture.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // toolBar1
      // 
      this.toolBar1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
      this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
                                                                                this.toolBarButton1,
                                                                                this.toolBarButton2,
                                                                                this.toolBarButton3,
                                                                                this.toolBarButton8,
                                                                                this.toolBarButton14});
      this.toolBar1.ButtonSize = new System.Drawing.Size(18, 18);
      this.toolBar1.Divider = false;
      this.toolBar1.DropDownArrows = true;
      this.toolBar1.ImageList = this.imageList1;
      this.toolBar1.Location = new System.Drawing.Point(0, 0);
      this.toolBar1.Name = "toolBar1";
      this.toolBar1.ShowToolTips = true;
      this.toolBar1.Size = new System.Drawing.Size(229, 26);
      this.toolBar1.TabIndex = 10;
      this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
      // 
      // toolBarButton1
      // 
      this.toolBarButton1.ImageIndex = 1;
      this.toolBarButton1.Name = "toolBarButton1";
      this.toolBarButton1.ToolTipText = "Подключить ";
      // 
      // toolBarButton2
      // 
      this.toolBarButton2.Enabled = false;
      this.toolBarButton2.ImageIndex = 0;
      this.toolBarButton2.Name = "toolBarButton2";
      this.toolBarButton2.ToolTipText = "Отключить";
      // 
      // toolBarButton3
      // 
      this.toolBarButton3.ImageIndex = 9;
      this.toolBarButton3.Name = "toolBarButton3";
      this.toolBarButton3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
      this.toolBarButton3.ToolTipText = "Параметры соединения";
      // 
      // toolBarButton8
      // 
      this.toolBarButton8.ImageIndex = 2;
      this.toolBarButton8.Name = "toolBarButton8";
      this.toolBarButton8.ToolTipText = "Выбор ПЛК/Симулятор";
      // 
      // toolBarButton14
      // 
      this.toolBarButton14.ImageIndex = 13;
      this.toolBarButton14.Name = "toolBarButton14";
      this.toolBarButton14.ToolTipText = "Визуализация";
      // 
      // timer1
      // 
      this.timer1.Enabled = true;
      this.timer1.Interval = 500;
      this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
      // 
      // splitter1
      // 
      this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
      this.splitter1.Location = new System.Drawing.Point(0, 149);
      this.splitter1.Name = "splitter1";
      this.splitter1.Size = new System.Drawing.Size(229, 8);
      this.splitter1.TabIndex = 12;
      this.splitter1.TabStop = false;
      // 
      // panel2
      // 
      this.panel2.BackColor = System.Drawing.SystemColors.ControlDark;
      this.panel2.Controls.Add(this.button1);
      this.panel2.Controls.Add(this.bCompare);
      this.panel2.Controls.Add(this.lStep100);
      this.panel2.Controls.Add(this.lStep10);
      this.panel2.Controls.Add(this.lStep1);
      this.panel2.Controls.Add(this.bFlash);
      this.panel2.Controls.Add(this.bWrite);
      this.panel2.Controls.Add(this.bStop);
      this.panel2.Controls.Add(this.bStep);
      this.panel2.Controls.Add(this.bRead);
      this.panel2.Controls.Add(this.bPusk);
      this.panel2.Controls.Add(this.connectpicture);
      this.panel2.Controls.Add(this.comboBox1);
      this.panel2.Controls.Add(this.ReadTime);
      this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panel2.Location = new System.Drawing.Point(0, 157);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(229, 400);
      this.panel2.TabIndex = 13;
      // 
      // bCompare
      // 
      this.bCompare.BackColor = System.Drawing.Color.YellowGreen;
      this.bCompare.Location = new System.Drawing.Point(135, 356);
      this.bCompare.Name = "bCompare";
      this.bCompare.Size = new System.Drawing.Size(79, 32);
      this.bCompare.TabIndex = 25;
      this.bCompare.Text = "Сравнение";
      this.bCompare.UseVisualStyleBackColor = false;
      this.bCompare.Click += new System.EventHandler(this.bCompare_Click);
      // 
      // lStep100
      // 
      this.lStep100.Font = new System.Drawing.Font("Arial Black", 12.75F);
      this.lStep100.Location = new System.Drawing.Point(80, 273);
      this.lStep100.Maximum = new decimal(new int[] {
                                                      9,
                                                      0,
                                                      0,
                                                      0});
      this.lStep100.Name = "lStep100";
      this.lStep100.Size = new System.Drawing.Size(35, 31);
      this.lStep100.TabIndex = 24;
      // 
      // lStep10
      // 
      this.lStep10.Font = new System.Drawing.Font("Arial Black", 12.75F);
      this.lStep10.Location = new System.Drawing.Point(116, 273);
      this.lStep10.Maximum = new decimal(new int[] {
                                                     9,
                                                     0,
                                                     0,
                                                     0});
      this.lStep10.Name = "lStep10";
      this.lStep10.Size = new System.Drawing.Size(35, 31);
      this.lStep10.TabIndex = 23;
      // 
      // lStep1
      // 
      this.lStep1.Font = new System.Drawing.Font("Arial Black", 12.75F);
      this.lStep1.Location = new System.Drawing.Point(152, 273);
      this.lStep1.Maximum = new decimal(new int[] {
                                                    9,
                                                    0,
                                                    0,
                                                    0});
      this.lStep1.Name = "lStep1";
      this.lStep1.Size = new System.Drawing.Size(35, 31);
      this.lStep1.TabIndex = 22;
      // 
      // bFlash
      // 
      this.bFlash.BackColor = System.Drawing.Color.Gold;
      this.bFlash.Location = new System.Drawing.Point(158, 318);
      this.bFlash.Name = "bFlash";
      this.bFlash.Size = new System.Drawing.Size(56, 32);
      this.bFlash.TabIndex = 21;
      this.bFlash.Text = "Флэш";
      this.bFlash.UseVisualStyleBackColor = false;
      this.bFlash.Click += new System.EventHandler(this.bFlash_Click);
      // 
      // bWrite
      // 
      this.bWrite.BackColor = System.Drawing.Color.Gold;
      this.bWrite.Location = new System.Drawing.Point(80, 356);
      this.bWrite.Name = "bWrite";
      this.bWrite.Size = new System.Drawing.Size(54, 32);
      this.bWrite.TabIndex = 18;
      this.bWrite.Text = "Запись";
      this.bWrite.UseVisualStyleBackColor = false;
      this.bWrite.Click += new System.EventHandler(this.bWrite_Click);
      // 
      // bStop
      // 
      this.bStop.BackColor = System.Drawing.Color.Gold;
      this.bStop.Location = new System.Drawing.Point(78, 216);
      this.bStop.Name = "bStop";
      this.bStop.Size = new System.Drawing.Size(56, 32);
      this.bStop.TabIndex = 17;
      this.bStop.Text = "Стоп";
      this.bStop.UseVisualStyleBackColor = false;
      this.bStop.Click += new System.EventHandler(this.bStop_Click);
      // 
      // bStep
      // 
      this.bStep.BackColor = System.Drawing.Color.YellowGreen;
      this.bStep.Location = new System.Drawing.Point(16, 273);
      this.bStep.Name = "bStep";
      this.bStep.Size = new System.Drawing.Size(56, 32);
      this.bStep.TabIndex = 16;
      this.bStep.Text = "Шаг";
      this.bStep.UseVisualStyleBackColor = false;
      this.bStep.Click += new System.EventHandler(this.bStep_Click);
      // 
      // bRead
      // 
      this.bRead.BackColor = System.Drawing.Color.YellowGreen;
      this.bRead.Location = new System.Drawing.Point(16, 356);
      this.bRead.Name = "bRead";
      this.bRead.Size = new System.Drawing.Size(56, 32);
      this.bRead.TabIndex = 15;
      this.bRead.Text = "Чтение";
      this.bRead.UseVisualStyleBackColor = false;
      this.bRead.Click += new System.EventHandler(this.bRead_Click);
      // 
      // bPusk
      // 
      this.bPusk.BackColor = System.Drawing.Color.YellowGreen;
      this.bPusk.Location = new System.Drawing.Point(16, 216);
      this.bPusk.Name = "bPusk";
      this.bPusk.Size = new System.Drawing.Size(56, 32);
      this.bPusk.TabIndex = 14;
      this.bPusk.Text = "Пуск";
      this.bPusk.UseVisualStyleBackColor = false;
      this.bPusk.Click += new System.EventHandler(this.bPusk_Click);
      // 
      // button1
      // 
      this.button1.AutoEllipsis = true;
      this.button1.BackColor = System.Drawing.Color.MediumTurquoise;
      this.button1.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.button1.Location = new System.Drawing.Point(140, 216);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(74, 32);
      this.button1.TabIndex = 26;
      this.button1.Text = "Отладка";
      this.button1.UseVisualStyleBackColor = false;
      this.button1.Click += new System.EventHandler(this.button1_Click);
      // 
      // HardwareMonitor
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(229, 557);
      this.Controls.Add(this.panel2);
      this.Controls.Add(this.splitter1);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.toolBar1);
      this.HideOnClose = true;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "HardwareMonitor";
      this.ShowHint = WeifenLuo.WinFormsUI.DockState.DockLeft;
      this.Text = "ПДУ";
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nodeNumber)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.comNumber)).EndInit();
      this.panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.lStep100)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.lStep10)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.lStep1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    
    /// <summary>
    /// Swaps the registered HTTP channel: the old one is unregistered, where a failure only shows a
    /// message, and then a new server channel is registered. The port text is parsed as
    /// hexadecimal, so "8989" opens port 0x8989 = 35209, and a non-hex string makes Convert.ToInt32
    /// throw to the caller.
    /// </summary>
    private void SetChannel(string portname) {
      //Если портал регистрации сменился - вырегистрировать старый и появиться под новым адресом
      try {
        ChannelServices.UnregisterChannel (channel);
        registered=false;
      }
      catch(Exception wx) {
        MessageBox.Show(wx.Message);
      }
      // registered is false here only when unregistering succeeded. If unregistering threw, the
      // flag keeps its earlier value, and a true value skips creating a channel.
      if (!registered){
        channel = new HttpChannel (Convert.ToInt32 (portname, 16));
        ChannelServices.RegisterChannel (channel, false);
      }
      registered=true;
      regport=portname;
    }

    void Reconnect(string hostname,string portname) {
      if (telsadex.fgtsettings.Autoserve=="Да" && hostname=="local"){
        remSim = new FSimulator();
      }
      else {
        Log("external server used");
        /////Создание TCP-моста с моделью
        try {
          channel = new HttpChannel();
          registered=true;
        }
        catch (Exception) {
          registered=false;
        }
        remSim= (FSimulator)Activator.GetObject(
          typeof(FSimulator),
          "http://"+hostname+":"+portname+"/FSim.rem"
          );
      }
    }
    
    /// <summary>
    /// Runs the connection sequence. It resolves the device name to an index, picks the remote
    /// object, asks the user to confirm, sets node, mode, interface and COM port, optionally reads
    /// the program to learn its name, and then marks the panel online. An exception during setup
    /// drops remSim and shows the error.
    /// </summary>
    public void ConnectProc(string hostname,string portname,
                          string devicename,int comnumber,int node) {
      //Работа со связью
      bool mode=false;  //Вызов приложения или эмулятор
      int interfty=0;   //Параметр, передаваемый в ПЛК. позволяющий выбрать тип интерфейса
      int k=0;
      // Linear lookup in devices; an unknown name falls back to index 0, the simulator. For
      // "CPU165/485", k=2, interfty=interf_type[2]=1 and mode=true.
      for(;k<devices.Length;k++){
        if (devicename==devices[k]) break;
      }
      if (k==devices.Length)k=0;
      interfty=interf_type[k];
      interfacetype=interfty;
      if (k>0)mode=true;
      devicetype=k;
      ClearScreen();
      telsadex.TryToConnect();
      //Подготовка всей информации
      Reconnect(hostname,portname);
      Log(String.Format("ConnectProc:: {0}, {1}, {2}",interfty,devicetype,devicename));
      //Проверка связи
      try {
        /////Создание TCP-моста с моделью
        if (telsadex.fgtsettings.Autoserve=="Да" && hostname=="local"){
          remSim = new FSimulator();
        }
        else {
          Log("external server used");
          try {
            channel = new HttpChannel();
            registered=true;
          }
          catch (Exception) {
            registered=false;
          }
          remSim= (FSimulator)Activator.GetObject(
                  typeof(FSimulator),
                    "http://"+hostname+":"+portname+"/FSim.rem"
                    );
        }
        // Shows the requested node and COM numbers in the spinners. A value outside their ranges
        // (node 0..257, COM 1..99) throws and lands in the catch.
        nodeNumber.Value=Convert.ToDecimal(node);
        comNumber.Value=Convert.ToDecimal(comnumber);

        DialogResult res=
        MessageBox.Show(
          String.Format("Установить связь с {0} N {1}",devicename,node),
          "Подключение к ПЛК",MessageBoxButtons.YesNo);
        // Returning here also skips the online/offline button update at the end of the method.
        if (res!=DialogResult.Yes) return;
        ////Попытка подсоединения
        try{
          remSim.SetNode=(short)node;                    //Установка номера для симулируемого контроллера
          remSim.SetMode=mode;                           //Установка режима выполнения программы
          remSim.SetInterface(interfty);                     // 0 - COM1, 1 - TCP
        }
        catch(Exception){
        }
        // A non-zero result from SetCOM counts as failure: the panel stays offline and connected
        // is not set.
        int res2=remSim.SetCOM((byte)comnumber);
        if (res2!=0){
          MessageBox.Show("Не выполняется команда SetCOM");
          toolBar1.Buttons[2].Enabled=true;
          ShowConsole();
          telsadex.ShowOffline();
        }
        else {

          remSim.SetInterface(interfty);                     // 0 - COM1, 1 - TCP
          this.devicename=devicename;

          //(GetStatus select controller & ok - или нет)
          short node2=remSim.SetNode=Convert.ToInt16(node);
          // GetStatus is not called for interface code 7, the code used for the TOYOPUC entry.
          if (interfty!=7){
            int i=remSim.GetStatus();
          }
          //Считывание из памяти ПЛК программы
          byte[] bblock=new byte[16384];
          int prglength=0;
          string pgname="???";
          // With Autoread "Да", the program is read from the controller to get the project name
          // stored after the end marker; otherwise pgname stays "???".
          if (telsadex.fgtsettings.Autoread=="Да"){
            if (!ReadProgramSearchEOF(ref bblock,ref pgname,ref prglength))
              MessageBox.Show("read project from PLC failed","HM");
          }
          else {
            for(int j=0;j<16384;j++)bblock[j]=0;
          }
          // connectname has the form "<controller type>:\n\r<project name>"; ShowRunState relies
          // on that separator to replace only the first part.
          connectname=remSim.GetControllerType()+":\n\r"+pgname;
          telsadex.ShowOnline();
          connected=true;
          ShowConnectState();
        }
      }
      catch (Exception except) {
        connected=false;
        remSim=null;
        toolBar1.Buttons[2].Enabled=true;
        ShowConsole();
        telsadex.ShowOffline();
        MessageBox.Show(except.Message,"Ошибка при установке связи");
      }
      // On success the toolbar disables Connect and enables Disconnect, the control panel is
      // enabled, and the connection is recorded with the connection manager.
      if (connected){
        //Успешно подключились - сделать отметки в настройке переменных
        nodeNumber.Value=Convert.ToDecimal(node);
        comNumber.Value=Convert.ToDecimal(comnumber);
        SetDeviceMode(mode);
        this.hostname.Text=hostname;
        this.portname.Text=portname;
        panel2.Enabled=true;
        toolBar1.Buttons[0].Enabled=false;
        toolBar1.Buttons[1].Enabled=true;
        telsadex.connman.AddConnection(hostname,portname,comnumber,node,devicename);
      }
      else {
        panel2.Enabled=false;
      }
    }

    /// <summary>
    /// Returns the UI to the offline state and drops the remote object. Polling and the buttons
    /// must not reach remSim again until ConnectProc succeeds, because it is now null.
    /// </summary>
    public void DisconnectProc() {
      connected=false;
      remSim=null;
      telsadex.ShowOffline();
      toolBar1.Buttons[0].Enabled=true;
      toolBar1.Buttons[1].Enabled=false;
      panel2.Enabled=false;
    }

    /// <summary>
    /// Stops polling and the tray server before asking the controller object to upload, and passes
    /// its result back. The timer is not restarted here.
    /// </summary>
    public bool UploadDLL() {
      timer1.Stop();
      if (telsadex.trayserv!=null){
        telsadex.trayserv.ServerStop();
      }
      return remSim.Upload();
    }

    /// <summary>
    /// Shows the given reason only after the state has already been reset.
    /// </summary>
    public void DisconnectProc(string mes) {
      //Описание процесса вынужденного разрыва связи
      DisconnectProc();
      MessageBox.Show(mes,"Нет связи с ПЛК");
    }
    public void DisconnectProcStdMes() {
      //Описание процесса вынужденного разрыва связи
      string mes="Обмен данными прерван. Для продолжения\n\r"+
        "необходимо установить соединение заново.";
      DisconnectProc(mes);
    }

    private void ShowConsole() {
    }
    
    private void HideConsole() {
    }
    
    private void ClearScreen() {
    }
    
    private void WriteLine(string txt) {
    }
    
    /// <summary>
    /// Dispatches by button position: 0 connects with the fields' current values, 1 disconnects, 2
    /// is a separator and does nothing, 3 disconnects and steps to the next device type, and 4
    /// shows the watch window in the dock panel.
    /// </summary>
    private void toolBar1_ButtonClick(object sender,
                                      ToolBarButtonClickEventArgs e) {
      switch (toolBar1.Buttons.IndexOf(e.Button)){
        case 0: 
          ConnectProc(hostname.Text,portname.Text,
                  devicename,Convert.ToInt32(comNumber.Value),
                  Convert.ToInt32(nodeNumber.Value));
          break;
        case 1: 
          DisconnectProc();
          break;
        case 2: 
          break;
        case 3: 
          DisconnectProc();
          ChangeDeviceMode();
          break;
        case 4:
          watch.Show(dockPanel);
          break;
      }
    }


    private void SetDeviceMode(bool mod) {
    }

    /// <summary>
    /// Cycles the device picture through images 0..4 and keeps interfacetype, devicemode,
    /// devicename and devicetype in step with it; the interface codes match interf_type. Example:
    /// from image 2 a click gives 3, interfacetype 8 and device "CPU-ISA". Stepping is disabled
    /// only for image 0, the simulator entry.
    /// </summary>
    private void ChangeDeviceMode() {
      int i2=(label4.ImageIndex+1)%5;
      label4.ImageIndex=i2;
      bStep.Enabled=true;
      switch (i2){
        case 0:
          interfacetype=0;
          bStep.Enabled=false;
          break;
        case 1:
          interfacetype=0;
          break;
        case 2:
          interfacetype=1;
          break;
        case 3:
          interfacetype=8;
          break;
        case 4:
          interfacetype=7;
          break;
      }
      devicemode=i2!=0;
      devicename=devices[i2];
      devicetype=i2;
      toolBar1.Refresh();
    }

    /// <summary>
    /// label4 shows the device type image. The connect label shows image 1 with the controller and
    /// project name when connected, and image 0 with "Off" otherwise.
    /// </summary>
    private void ShowConnectState() {
      label4.ImageIndex=devicetype;
      if (connected) {
        connectpicture.ImageIndex=1;
        connectpicture.Text=connectname;
      }
      else {
        connectpicture.ImageIndex=0;
        connectpicture.Text="Off";
      }
    }
    
    /// <summary>
    /// The timer is stopped while PLCRead runs, so no tick fires during it, for example while a
    /// message box from DisconnectProc pumps messages, and it is restarted afterwards whatever
    /// happened. An exception only clears connected; the next tick then takes the else branch, and
    /// ShowConnectState switches the label to "Off".
    /// </summary>
    private void timer1_Tick(object sender, System.EventArgs e) {
      //Этот таймер обеспечивает обновление окна индикации
      timer1.Stop();
      if (connected){
        try {
          errcount=0;
          PLCRead();
        }
        catch {
          connected=false;
        }
      }
      else {
        ShowConnectState();
      }
      timer1.Start();
    }

    /// <summary>
    /// The polling period is the selected text in milliseconds, from 30 to 3000.
    /// </summary>
    private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e) {
      timer1.Stop();
      timer1.Interval=Convert.ToInt32(comboBox1.Text);
      timer1.Start();
    }

    /// <summary>
    /// Draws 32 cells, eight per column in four columns, with bit i of w at column i/8 and row i%8.
    /// A cell is lime when its bit is set and green when clear, and each cell is 8x8 pixels on a
    /// 10-pixel grid.
    /// </summary>
    private void label4_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
      //Визуализация памяти
      Graphics gr=e.Graphics;
      int x,y;  //Координаты пикселей
      bool on;  //Состояние бита
      int sx=10,sy=10;  //Размер сетки
      int pos=1;
      uint w=0;
      Brush offbrush=Brushes.Green;
      Brush greenbrush=Brushes.Lime;
      for (int i=0;i<32;i++){
        on=(w&pos)!=0;
        x=i/8*sy+2; y=i%8*sx;
        if (on) gr.FillRectangle(greenbrush,x,y,sx-2,sy-2);
        else gr.FillRectangle(offbrush,x,y,sx-2,sy-2);
        pos*=2;
      }
    }

    //-------------------------------------
    //ОПЕРАТИВНОЕ ОТОБРАЖЕНИЕ ЗНАЧЕНИЙ ЭЛЕМЕНТОВ ПАМЯТИ
    public void ResetWatch(int count) {
      // Records the new watch limit and replaces watchslots with a fresh array of 100 zeros.
      maxv=count;
      watchslots=new int[100];      //Элементы, содержащие адреса переменных
    }
    /// <summary>
    /// Returns the current value of a watched bit from iobuf, or 0 when the name is not in
    /// watchtab. Example: address 13 gives chclump 8, byte iobuf[1] and mask 1&lt;&lt;5 = 32.
    /// </summary>
    public int ReadWatch(string var) {
      int addr=-1;
      try {
        addr=(int)((object[])watchtab[var])[0];
      }
      catch {
        //Ошибка обращения к таблице виртуальных переменных - выдать 0;
        return 0;
      }
      //Считывание значения элемента памяти
      int chclump=addr&2040;  //индекс правильного байта в буфере ввода-вывода
      // chclump keeps the address with its low three bits cleared; since SetWatch only stores
      // addresses 0..2047, the mask 2040 loses no higher bits.
      byte b=iobuf[chclump>>3];
      int pos=1<<(addr-chclump);
      if ((pos&b)!=0) return 1; else return 0;
    }
    /// <summary>
    /// Unlike ReadWatch, this has no catch: for an unknown name the table returns null, and
    /// indexing it throws a NullReferenceException.
    /// </summary>
    public int ReadWatchAddr(string var) {
      //Возвращает адрес переменной (для скриптового языка ЛД 
      return (int)((object[])watchtab[var])[0];
    }
    public int ReadTimerValue(string var){
      //Запрос на значение таймера
      if (TimerValues.Contains(var)){
        return (int)TimerValues[var];
      }
      return -1;
    }

    /// <summary>
    /// With set true, each name is added through SetWatch until the first null. The I/O watch slots
    /// are then rebuilt if the project's Автозаполнение is "Да", and errors such as a missing
    /// project are ignored. With set false, each name's reference count drops by one and its I/O
    /// byte count is released, stopping at the first null.
    /// </summary>
    public void SetWatches(string[] vars,bool set){
      if (vars==null) return;
      if (set){
        for (int i=0;i<vars.Length;i++){
          if (vars[i]==null) break;
          SetWatch(vars[i]);
        }
        try{
          if (telsadex.project.prjprop.Автозаполнение=="Да"){
            CreateSlots();
          }
        }
        catch{
        }
      }
      else {
        for (int i=0;i<vars.Length;i++){
          if (vars[i]==null) return;
          //Переменных может быть больше, чем битовых слотов ввода-вывода
          //Номер каждого слота - адрес
          string var=vars[i];
          int  addr=telsadex.project.symtable.FindVariableAddressByName(var);
          if (watchtab[var]!=null){
            object[] vinfo=(object[])watchtab[var];
            // A count of one or less removes the entry; a higher count is decremented.
            if ((int)vinfo[1]<=1){
              watchtab.Remove(var);
            }
            else {
              vinfo[1]=(int)vinfo[1]-1;
              watchtab[var]=vinfo;
            }
            ReleaseWatchAddress(addr);
          }
        }
      }
    }

    /// <summary>
    /// Gives each I/O byte with a non-zero ioexc count its own watch slot, starting at slot 64 with
    /// bit address byteindex*8, then deactivates the rest up to 127. Example: counts at bytes 2 and
    /// 5 activate slot 64 at address 16 and slot 65 at address 40, and deactivate slots 66..127.
    /// </summary>
    public void CreateSlots() {
      //Добавляет в виртуальные слоты переменные из SetWatches
      int j=64;  //Следим за просмотром списка наблюдаемых переменных
      for (int i=0;i<ioexc.Length;i++){
        if (ioexc[i]==0) {
        }
        else {
          ms=(Memslot)watch.ioslots[j];
          AddWatchNames(ms);
          watch.ActivateSlot(j,i<<3);
          j++;
        }
      }
      for (int i=j;i<128;i++){
        watch.DeactivateSlot(i);
      }
    }
    /// <summary>
    /// Fills the eight signal names of a slot with the symbol table names for its address and the
    /// next seven bits; nothing is done without a project.
    /// </summary>
    public void AddWatchNames(Memslot ms) {
      //Отображает в слотах списка наблюдаемых переменных имена соответствующих адресов
      int addr=ms.Address;
      if (telsadex.project==null) return;
      for (int j=0;j<8;j++){
        string name=telsadex.project.symtable.FindVariableNameByAddress(addr+j);
        ms.signames[j]=name;
      }
    }
    /// <summary>
    /// Copies the reference counts, each cut to a byte, into a 256-byte block and writes it to
    /// controller memory at offset 512. Nothing is written when devicemode is set.
    /// </summary>
    public void DbgDumpWatch() {
      if (devicemode) return;
      //Получение данных с новой вирутальной таблицы
      byte[] block=new byte[maxvd];
      for(int i=0;i<maxvd;i++){
        block[i]=(byte)ioexc[i];
      }
      remSim.PlcWriteMem(block,maxvd,512);//Запись со сдвигом
    }

    public void AddWatchAddress(int addr) {
      // addr>>3 is the byte that holds the bit; an address of -1, meaning the name was not found,
      // is ignored.
      if (addr>-1) ioexc[addr>>3]+=1;
    }
    public void ReleaseWatchAddress(int addr) {
      if (addr>-1) ioexc[addr>>3]=Math.Max(0,ioexc[addr>>3]-1);
    }
    public void SetWatch(string var) {
      //Добавляет в виртуальные слоты переменные из SetWatches
      //Проверка правильности имени переменной
      int addr=telsadex.project.symtable.FindVariableAddressByName(var);
      // Addresses outside 0..2047 are dropped before anything is counted, which keeps addr>>3
      // inside the 256-entry ioexc and iobuf.
      if (addr<0 || addr>2047) return;
      //Увеличение счетчика элемента памяти
      if (watchtab[var]==null) {
        watchtab.Add(var,new object[]{addr,1});
      }
      else {
        object[] vinfo=(object[])watchtab[var];
        vinfo[1]=(int)vinfo[1]+1;
        watchtab[var]=vinfo;
      }
      AddWatchAddress(addr);
    }
    
    /// <summary>
    /// Failure counter shared by the stages of PLCRead; timer1_Tick resets it before each cycle.
    /// </summary>
    int errcount=0;

    /// <summary>
    /// Runs one polling cycle from the timer. It refreshes timer values, lets each started memory
    /// slot write and read, reads every watched I/O byte into iobuf, lets the first 128 slots read,
    /// and every tenth cycle updates the cycle time label. Failures past a limit call
    /// DisconnectProc, which nulls remSim, and end the cycle.
    /// </summary>
    void PLCRead() {
      int tick=Environment.TickCount;
      if (TimerValues.Count>0){
        try {
          // Enumerates a copy because the loop writes into TimerValues, and changing a Hashtable
          // invalidates an enumerator over it. Two bytes are read from the program area at the
          // timer's address, and only the first is kept.
          Hashtable timers=(Hashtable)TimerValues.Clone();
          System.Collections.IDictionaryEnumerator en=timers.GetEnumerator();
          while (en.MoveNext()){
            string tname=(string)en.Key;
            if (telsadex.project.program.timers.Contains(tname)){
              int addr=(int)telsadex.project.program.timers[tname];
              if (remSim.PlcReadProgram(ref data,2,addr)){
                TimerValues[tname]=(int)data[0];
              }
            }
          }
        }
        catch(Exception x){
          errcount++;
          if (errcount>10){
            errcount=0;
            DisconnectProc("Ошибка чтения состояния счетчиков.. "+x.Message);
            return;
          }
        }
      }
      bool res=true;
      for(int i=0;i<maxvd;i++){
        try {
          ms=(Memslot)watch.ioslots[i];
          // Slots with a negative address or not started are skipped.
          if (ms.Address<0 || !ms.Started){
            //Если слот не должен заполняться - пропустить его
            continue;
          }
          // Slots with bintype only write; the others write and, if that worked, read back. A
          // success resets the failure count, and more than 10 failures disconnect.
          if (ms.bintype){
            res=ms.WriteData(remSim);
          }
          else {
            Log(String.Format("MEM {0}, {1}",i,ms.Address));
            res=ms.WriteData(remSim);
            if (res){
              res=ms.ReadData(remSim);
            }
          }
          if (!res){
            errcount++;
            if (errcount>10){
              errcount=0;
              DisconnectProc("Ошибка чтения банков памяти..");
              return;
            }
          }
          else {
            errcount=0;
          }
        }
        catch {
          errcount++;
          if (errcount>10){
            errcount=0;
            DisconnectProc("Исключение при чтении банков памяти");
            return;
          }
        }
      }
      errcount=0;
      //Оптимизированное считывание
      int poff=-1;      //Начало последовательности
      int svoff=-1;     //Конец последовательности
      int ind=0;
      int minolen=10;    //Минимальная незаполненная длина пакета ввода-вывода
      Log(String.Format("PlcRead {0}, {1}",interfacetype,devicename));
      // Interface code 7 reads each watched byte on its own, retrying until it succeeds. errcount
      // is checked before it is raised, so checks at 0, 1, 2 and 3 pass and the fifth failure in a
      // row disconnects.
      if (interfacetype==7){
        Log(String.Format("PlcRead {0}, {1}",interfacetype,devicetype));
        for(int i=0;i<ioexc.Length;i++){
          if (ioexc[i]>0){
            errcount=0;
            while (!remSim.PlcReadIO(ref data,1,i)){
              if (errcount>3){
                // The message shows the index in octal, with a 0 appended when it has fewer than
                // four digits.
                string addr=Convert.ToString(i,8);
                if (addr.Length<4) addr+="0";
                DisconnectProc("Ошибка чтения ввода-вывода: "+addr+" длина: 1");
                return;
              }
              errcount++;
            }
            //Ошибок чтения байта не было
            Log(String.Format("IO  {0}, {1}",i,data[0]));
            iobuf[i]=data[0];
            errcount=0;
          }
        }
      }
      else {
        // Other interfaces group watched bytes into runs. A run starts at the first watched byte
        // and grows to each later watched byte. It is read in one request once more than minolen
        // (10) unwatched bytes follow its last byte, and unwatched bytes inside the run are read
        // and copied too. Example: with watched bytes 3, 4 and 9 and none after, at i=20 (greater
        // than 9+10) one read of length 7 from byte 3 fills iobuf[3..9].
        for(int i=0;i<ioexc.Length;i++){
          if (ioexc[i]>0){   //Если в буфере что -то имеется - создать последовательность
            if (poff==-1){
              svoff=poff=i;           //Начало последовательности
              }
            else {
              svoff=i;                 //Конец последовательности
              }
            }
          else {
            if (poff==-1) {
              continue;
            }
            else {
              //Ожидание длины пакета
              if (i>svoff+minolen){
                int length=svoff-poff+1;
                errcount=0;
                while (!remSim.PlcReadIO(ref data,length,poff)){
                  if (errcount>3){
                    string addr=Convert.ToString(i,8);
                    if (addr.Length<4) addr+="0";
                    DisconnectProc("Ошибка чтения ввода-вывода: "+addr+" длина: "+Convert.ToString(length));
                    return;
                  }
                  errcount++;
                }
                //Ошибок чтения последовательности не было
                errcount=0;
                for(ind=0;ind<length;ind++){
                  iobuf[poff+ind]=data[ind];
                }
                svoff=poff=-1;    //Сброс
              }
            }
          }
        }
        // A run still open at the end of the buffer is read once, without retries, and a failure
        // disconnects.
        if (poff!=-1){
          //Последнее непустое звено - подскочить здесь в случае длины последовательности
          int length=svoff-poff+1;
          if (!remSim.PlcReadIO(ref data,length,poff)){
            string addr=Convert.ToString(poff,8);
            if (addr.Length<4) addr+="0";
            DisconnectProc("Ошибка чтения ввода-вывода: "+addr+" длина: "+Convert.ToString(length));
            return;
          }
          //Ошибок чтения последовательности не было
          for(ind=0;ind<length;ind++){
            iobuf[poff+ind]=data[ind];
          }
        }
      }
      // Each of the first 128 watch slots reads once iobuf is up to date; any failure or exception
      // disconnects at once.
      for(int i=0;i<128;i++){
        try {
          ms=(Memslot)watch.ioslots[i];
          if (!ms.ReadData(remSim)){
            DisconnectProc("Ошибка чтения данных");
            return;
          }
        }
        catch(Exception e){
          DisconnectProc("Ошибка чтения данных"+e.Message);
          return;
        }
      }

      // Ticks spent in each cycle are summed. After ten cycles the label shows their average plus
      // the timer interval, so 450 ms over ten cycles at interval 100 gives "Цикл 145мс.".
      int tick2=Environment.TickCount;
      rtime+=(tick2-tick);
      rrefresh++;
      if (rrefresh==10){
        int dtk=0;
        try {
          dtk=Convert.ToInt32(comboBox1.Text);
        }
        catch {
        }
        ReadTime.Text=String.Format("Цикл {0}мс.",(rtime/10+dtk));
        rtime=0;
        rrefresh=0;
      }
    }
    
    public byte[] PLCReadLinks() {
      //OBSOLETE
      byte[] buf=new byte[128];
      remSim.PlcReadLinks(ref buf,128,0);
      return buf;
    }

    public void PLCWriteLinks(byte[] buffer) {
      //OBSOLETE
      remSim.PlcWriteLinks(buffer,128,0);
    }
    
    /// <summary>
    /// Converts the given address before reading: bits 12 to 16 move down one place into steps of
    /// 0x800, and the low 11 bits stay. Example: 0x3005 gives (0x1802&amp;0xF800)=0x1800 plus
    /// 0x005, that is 0x1805. A failed read disconnects with the standard message, and exceptions
    /// are swallowed.
    /// </summary>
    public void PLCReadMemory(int memaddr,int size,ref byte[] buffer) {
      //Параметр memaddr - физический адрес. размер - байты
      int plchw=(memaddr>>1)&0xF800;
      int offset=memaddr&0x7ff;
      int adr=plchw+offset;
      try {
        if (!remSim.PlcReadMem(
              ref buffer,
              size,                           //Количество байт
              adr)
           ) DisconnectProcStdMes();
      }
      catch {
      }
    }

    /// <summary>
    /// Same address conversion as PLCReadMemory, used for a write.
    /// </summary>
    public void PLCWriteMemory(int memaddr,int size,byte[] buffer) {
      int plchw=(memaddr>>1)&0xF800;
      int offset=memaddr&0x7ff;
      int adr=plchw+offset;
      try {
        if (!remSim.PlcWriteMem(
              buffer,
              size,
              adr)
           ) DisconnectProcStdMes();
      }
      catch {
      }
    }
    
    /// <summary>
    /// Calls Start(true) and ignores exceptions; the debug button makes the same call without the
    /// guard.
    /// </summary>
    public void PLCStartStep() {
      //ОБРАБОТКА РЕЖИМОВ РАБОТЫ ПЛК
      try {
        remSim.Start(true);      }
      catch {
      }
    }
    
    public void PLCStopStep() {
      //ОБРАБОТКА РЕЖИМОВ РАБОТЫ ПЛК
      try {
        remSim.Stop(true);      }
      catch {
      }
    }
    
    /// <summary>
    /// Runs n steps; exceptions are ignored.
    /// </summary>
    public void PLCStep(int n) {
      //ОБРАБОТКА РЕЖИМОВ РАБОТЫ ПЛК
      try {
        remSim.Step(n);      }
      catch {
      }
    }

    /// <summary>
    /// True when the six bytes starting at i equal the end marker. The caller must keep i+5 inside
    /// the array.
    /// </summary>
    public bool CheckEOF(byte[] bblock,int i) {
//Разное условие зависит от типа ПЛК
      if (bblock[i+0]==0x0F &&
          bblock[i+1]==0xF8 &&
          bblock[i+2]==0x57 &&
          bblock[i+3]==0xF8 &&
          bblock[i+4]==0xC0 &&
          bblock[i+5]==0x00 )
        {
          return true;
      }
      return false;
    }

    /// <summary>
    /// Number of bytes after the end marker, and its 8-byte shift, that hold the project name, read
    /// as UTF-16 text.
    /// </summary>
    public const int ET=384;        //Длина концевого фрагмента

    /// <summary>
    /// Reads the program area in 128-byte chunks from offset 0. While scanning, length moves
    /// forward looking for the end marker and stays at least 6 bytes short of what has been read,
    /// so CheckEOF only sees filled bytes. On a hit, length becomes the marker position + 8 and
    /// reading stops ET bytes later; those bytes are decoded as the name. Returns false on the
    /// first failed read; with no marker, all 16384 bytes are read and pgname is unchanged.
    /// </summary>
    public bool ReadProgramSearchEOF(ref byte[] bblock,ref string pgname,ref int length) {
      //Параметр program содержит указатель на массив 16384 байт
      int bsize=128;
      byte[] tempblock=new byte[bsize];
      //Пока концевой фрагмент не найден - заполнять блок
      byte[] lastblock=new byte[ET];
      bool flag=true;
      bool eofFound=false;
      int  pgrlimit=16384; //Указатель на текущую границу чтения
      remSim.GetControllerType();
      length=0;
      for(int i=0;i<pgrlimit;){
        int bl2=(i+bsize)>=pgrlimit?(pgrlimit-i):bsize;
        flag=remSim.PlcReadProgram(ref tempblock,bl2,i);
        if (!flag){
          return false;
        }
        for(int j=0;j<bl2;j++)bblock[i+j]=tempblock[j];
        //Если концевой фрагмент был найден - выполняется считывание
        //последнего сегмента памяти
        if (eofFound){
        }
        else for (;length<i+bsize-6;length++){
          if (CheckEOF(bblock,length)){
            length+=8;      //Сдвиг на 8 слов
            // Example: a marker at 1000 gives length 1008 and limit 1392. The chunks at 1024 and
            // 1152 are full, the chunk at 1280 is cut to 112 bytes, and the name comes from bytes
            // 1008..1391.
            pgrlimit=length+ET;
            eofFound=true;
            break;
          }
        }
        i+=bsize;
      }
      if (eofFound){
        for (int j=0;j<ET;j++)lastblock[j]=bblock[length+j];
        Encoding codec=Encoding.Unicode;
        pgname=codec.GetString(lastblock);
      }
      return true;
    }


    //------------------------------------------
    //Загрузка программы в ПЛК
    //------------------------------------------
    public void PLCLoad(bool flash,bool askwhat) {
      // Writes a program image to the controller. It picks the file from a dialog or PROGRAM.BIN
      // in the project folder, finds the end marker, stops the controller, writes the program up
      // to the end of the name block and optionally commits it to flash. It then writes the I/O
      // map from the project's .io file, reads the program back to dump it and learn its name,
      // optionally writes DATA.BIN, and finally starts the controller and resumes polling.
      string path;
      if (askwhat){
        openFileDialog1=new OpenFileDialog();
        openFileDialog1.Filter="Binary files|*.bin";
        openFileDialog1.Title="Запись program.bin в ПЛК";
        if (openFileDialog1.ShowDialog()!=DialogResult.OK) return;
        path=openFileDialog1.FileName;
      }
      else {
        try {
          path=System.IO.Path.Combine(telsadex.project.prjprop.ProjectPath,"PROGRAM.BIN");
        }
        catch {
          return;
        }
        if (!System.IO.File.Exists(path)){
          MessageBox.Show("Не найден program.bin");
          return;
        }
      }
      System.IO.FileStream fs=new System.IO.FileStream(path,System.IO.FileMode.Open);
      System.IO.BinaryReader br=new System.IO.BinaryReader(fs);
      // At most 16384 bytes are taken.
      byte[] block=br.ReadBytes(16384);
      fs.Close();
      int i=0;
      bool eofFound=false;
      // The search stops early enough that i+8+ET stays within what was read, so the written
      // length i+ET includes the name block; a marker at 2000 gives i=2008 and 2392 bytes written.
      for(i=0;i<block.Length-8-ET;i++){
        if (CheckEOF(block,i)){
          eofFound=true;
          i+=8;
          break;
        }
      }
      if (!eofFound){
        MessageBox.Show("Концевой фрагмент не найден.","Ошибка записи программы");
        return;
      }
      // Polling is stopped before the write so the timer cannot interleave its own requests. It is
      // restarted only at the end, so an early return leaves it stopped.
      timer1.Stop();
      remSim.Stop(false);
      if (!remSim.PlcWriteProgram(block,i+ET,0)){
        DisconnectProc("Не удалось записать программу в контроллер из-за нарушения связи.");
        return;
      }
      if (flash){
        remSim.FlashWrite();
      }
      byte[] bitblock=new byte[maxvd];//Буфер для внешних входов-выходов
      // The I/O map is written only for hardware devices with a node below 255. Each line
      // "name,count" that does not start with "#" marks count consecutive bits from the variable's
      // address. Lines with another number of fields are skipped, and a bad count or name leaves
      // addr at -1, so that line is ignored.
      if (!devicemode && Convert.ToInt32(nodeNumber.Value)<255){
        path=telsadex.project.prjprop.ФайлПроекта+".io";
        if (System.IO.File.Exists(path)){
          using (System.IO.StreamReader sr=new System.IO.StreamReader(path)){
            string s2;
            while ((s2=sr.ReadLine())!=null){
              s2=s2.Trim();
              if (s2.StartsWith("#")){
              }
              else {
                string[] vs=s2.Split(',');
                if (vs.Length!=2){
                  continue;
                }
                //0-я часть - имя, 1-я часть - количество струн
                string name=vs[0];
                string value=vs[1];
                int len=0;
                int addr=-1;
                try {
                  len=Convert.ToInt32(value);
                  addr=telsadex.project.symtable.FindVariableAddressByName(name);
                }
                catch {
                  //Ошибка записи длины
                }
                // Example: address 14 with count 3 sets bits 6 and 7 of byte 1 and bit 0 of byte
                // 2.
                if (addr>-1 && addr<1536){
                  int w=(addr>>3);//in byte
                  int b=(addr%8);//in bit
                  for (int j=0;j<len;j++){
                    bitblock[w]|=(byte)(1<<b);
                    b++;if (b>7){b=0;w++;}
                    if (w>1535){
                      break;
                    }
                  }
                }
              }
            }
          }
        }
        // 192 bytes cover the 1536 bits that addresses below 1536 can reach.
        if (!remSim.PlcWriteIO(bitblock,192,0)){
          DisconnectProc("Не удалось записать данные в контроллер из-за нарушения связи.");
          return;
        }
      }
      block=new byte[16384];
      i=0;
      string pgname="???";
      // The program is read back from the controller, and a failed read disconnects.
      if (!ReadProgramSearchEOF(ref block,ref pgname,ref i)){
        DisconnectProc("Не удалось завершить проверку записи в контроллер из-за нарушения связи.");
        return;
      }
      OutputWindow ow=telsadex.outputwin;
      connectname=remSim.GetControllerType()+":\n\r"+pgname;
      ShowConnectState();   //Обновить имя устройства
      ow.WriteLine("Read Program from PLC");
      ow.WriteLine("Project: "+pgname);
      // Hex dump of the read-back program, 16 bytes per line as eight byte pairs in stored order,
      // each line starting with a five-digit hex offset.
      for(int j=0;j<i;j+=16){
        ow.Write(Convert.ToString(j,16).PadLeft(5,'0')+":  ");
        for(int k=0;k<16;k+=2){
          ow.Write(Convert.ToString(block[j+k],16).PadLeft(2,'0'));
          ow.Write(Convert.ToString(block[j+k+1],16).PadLeft(2,'0')+" ");
        }
        ow.WriteLine("");
      }
      // The data image is written only when the project property ЗагрузкаДанных is "Да"; up to
      // 16384 bytes go to memory offset 0.
      if (telsadex.project!=null && telsadex.project.prjprop.ЗагрузкаДанных == "Да") {
        path=System.IO.Path.Combine(telsadex.project.prjprop.ProjectPath,"DATA.BIN");
        if (!System.IO.File.Exists(path)){
          ow.WriteLine("Не найден data.bin");
        }
        else {
          fs=new System.IO.FileStream(path,System.IO.FileMode.Open);
          br=new System.IO.BinaryReader(fs);
          block=br.ReadBytes(16384);
          fs.Close();
          int length=block.Length;
          if (length>0){
            remSim.PlcWriteMem(block,length,0);
          }
          ow.WriteLine(String.Format("Записан блок данных {0} байт",length));
        }
      }
      //Псевдо-пуск контроллера
      remSim.Start(false);
      // After the start call, the label's first line shows the controller type again, and polling
      // resumes.
      ShowRunState();
      timer1.Start();
    }

    //------------------------------------------
    //Чтение программы из ПЛК
    //------------------------------------------
    public void ReadProgramToFile() {
      // Reads the program from the controller and clears its TIM and CTR bytes with ClearState. It
      // then saves all 16384 bytes to a file chosen in a dialog; a failed read disconnects
      // instead.
      byte[] block=new byte[16384];
      int i=0;
      string pgname="???";
      if (!ReadProgramSearchEOF(ref block,ref pgname,ref i)){
        DisconnectProcStdMes();
      }
      else {
        ClearState(block,i);
        saveFileDialog1=new SaveFileDialog();
        saveFileDialog1.Filter="Binary files|*.bin";
        saveFileDialog1.Title="Запись program.bin в файл:";
        if (saveFileDialog1.ShowDialog()!=DialogResult.OK) return;
        string path=saveFileDialog1.FileName;
        System.IO.FileStream fs=new System.IO.FileStream(path,System.IO.FileMode.Create);
        System.IO.BinaryWriter bw=new System.IO.BinaryWriter(fs);
        bw.Write(block,0,16384);
        bw.Close();
        fs.Close();
        MessageBox.Show("Программа проекта:\n\r"+pgname+"\n\r"+
          "Записана в файл "+path,
          "Чтение программы из PLC в файл"
        );
      }
    }
    
    //-----------------------------------------
    //Очистка блоков данных в программе
    //-----------------------------------------
    
    public void ClearState(byte[] bblock,int prglength){
      //Опции программы влияют на поведение загрузчика
      int opindex,oplength;
      // Walks the program one instruction at a time up to prglength, using each opcode's length
      // from Opcodes to reach the next one. It zeroes byte 3 of every TIM or CTR instruction, so
      // those bytes compare equal between images. It stops at the end marker or at an opcode that
      // COP maps to a negative value.
      Opcodes op=new Opcodes();
      for(int i=0;i<prglength;i+=oplength){
        if (CheckEOF(bblock,i)) return;
        int cop=Opcodes.COP(bblock[i]);
        if (cop<0) return;
        oplength=op.OpLength[cop];
        //Обработка всех неизвестных кодов операций
        cop=Opcodes.COP(bblock[i]);
        if (cop<0) return;
        oplength=op.OpLength[cop];
        string opmnem=op.OpMnemonic[cop];
        switch (opmnem){
          case "TIM":
          case "CTR": 
            bblock[i+3]=0;
            break;
        }
      }
    }
    //-----------------------------------------
    // Сравнение программы в ПЛК и образа ПК
    //-----------------------------------------
    public void CompareProgram() {
      // Reads the controller program and clears its TIM/CTR bytes. It then takes PROGRAM.BIN from
      // the project folder or asks for a file, finds that file's end marker and clears its bytes
      // the same way. A match is reported only if both end positions are equal and every byte
      // before them matches; the name block after them is not compared.
      byte[] block=new byte[16384];
      int i=0;
      string pgname="???";
      if (!ReadProgramSearchEOF(ref block,ref pgname,ref i)){
        DisconnectProcStdMes();
        MessageBox.Show("Связь с ПЛК не установлена","Ошибка сравнения");
      }
      else {
        ClearState(block,i);
        string path="";
        bool ask=false;
        try {
          path=System.IO.Path.Combine(telsadex.project.prjprop.ProjectPath,"PROGRAM.BIN");
        }
        catch {
          ask=true;
        }
        if (!System.IO.File.Exists(path)){
          ask=true;
        }
        if (ask){
          openFileDialog1=new OpenFileDialog();
          openFileDialog1.Filter="Binary files|*.bin";
          openFileDialog1.Title="Укажите program.bin для сравнения";
          if (openFileDialog1.ShowDialog()!=DialogResult.OK) return;
          path=openFileDialog1.FileName;
        }
        if (!System.IO.File.Exists(path)){
          MessageBox.Show("Не открывается program.bin");
        }
        else {
          System.IO.FileStream fs=new System.IO.FileStream(path,System.IO.FileMode.Open);
          System.IO.BinaryReader br=new System.IO.BinaryReader(fs);
          byte[] block2=br.ReadBytes(16384);
          fs.Close();
          int j=0;
          bool eofFound=false;
          for(;j<block2.Length-8-ET;j++){
            if (CheckEOF(block2,j)){
              eofFound=true;
              j+=8;
              break;
            }
          }
          ClearState(block2,j);
          
          if (!eofFound){
            MessageBox.Show("Концевой фрагмент не найден.","Ошибка сравнения программы");
            return;
          }
          bool flag=true;
          if (i==j){
            for(int k=0;k<j;k++){
              byte b=block[k];
              if (b!=block2[k]) {
                flag=false;
                break;
              }
            }
          }
          else {
            flag=false;
          }
          string str;
          if (flag) str="Совпадают";  else str="Отличаются";
          MessageBox.Show(str,"Результат сравнения");          
        }
      }
    }
    
    private void toolBar2_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e) {
      if (!connected){
        return;
      }
    }
    
    /// <summary>
    /// Three 0..9 spinners form a count from 0 to 999; digits 1, 2 and 5 give 125.
    /// </summary>
    private int Steps() {
      return (int)lStep100.Value*100+
                  (int)lStep10.Value*10+
                  (int)lStep1.Value;
    }

    /// <summary>
    /// Replaces only the part before ":\n\r" with the current controller type, so "A:\n\rP" becomes
    /// "&lt;new type&gt;:\n\rP". Without the separator, the whole text becomes the type.
    /// </summary>
    private void ShowRunState() {
      //Тип и состояние ПЛК - первая строка надписи, имя проекта остается
      int p=connectname.IndexOf(":\n\r");
      connectname=remSim.GetControllerType()+(p<0?"":connectname.Substring(p));
      ShowConnectState();
    }

    private void bPusk_Click(object sender, System.EventArgs e) {
      remSim.Start(false);
      ShowRunState();
    }

    private void bStop_Click(object sender, System.EventArgs e) {
      // Stop is called with true and then with false before the label is refreshed.
      remSim.Stop(true);
      remSim.Stop(false);
      ShowRunState();
    }

    private void button1_Click(object sender, System.EventArgs e) {
      // Start(true), the same call PLCStartStep makes.
      remSim.Start(true);
      ShowRunState();
    }

    private void bStep_Click(object sender, System.EventArgs e) {
      remSim.Step(Steps());
      ShowRunState();
    }

    private void bRead_Click(object sender, System.EventArgs e) {
      ReadProgramToFile();
    }

    private void bCompare_Click(object sender, System.EventArgs e) {
      CompareProgram();
    }

    private void bWrite_Click(object sender, System.EventArgs e) {
      // Both write buttons ask for a file; Флэш also commits the program to flash.
      PLCLoad(false,true);
    }

    private void bFlash_Click(object sender, System.EventArgs e) {
      PLCLoad(true,true);
    }
    private void label4_Click(object sender, System.EventArgs e) {
      // Clicking the device picture disconnects first, so the device type never changes under a
      // live connection.
      DisconnectProc();
      ChangeDeviceMode();
    }

  }
}
