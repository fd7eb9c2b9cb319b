/*
 * Shows a sixteen-row table of fieldbus exchange links in a docked grid. It moves that table
 * between the grid, an XML file next to the executable and a connected controller. The constructor
 * builds the toolbar and a default table and then binds the grid. New and Open replace the table
 * and rebind the grid, Save writes the file, and Read and Write exchange a 128-byte image with the
 * controller. That transfer turns each row's end address into a stored length and back. Both
 * controller actions need an open connection; without one they only offer to show the connection
 * window.
 */
#region Using directives

using System.Windows.Forms;
using System.Data;
using System.IO;
using WeifenLuo.WinFormsUI;
using Channels;
#endregion

namespace calrero
{

// Отображение таблицы обмена по сети

public class Netman:ServiceGrid
{
  /// <summary>
  /// The current link table. CreateTables and ReadConfig replace it with a new object, so anything
  /// bound to the old one has to be rebound.
  /// </summary>
  DataTable datatable;
  DataView dataview;
  Telsadex telsadex;

  ToolBarButton tbNew=new ToolBarButton();
  ToolBarButton tbOpen=new ToolBarButton();
  ToolBarButton tbSave=new ToolBarButton();
  ToolBarButton tbRead=new ToolBarButton();
  ToolBarButton tbWrite=new ToolBarButton();
  ToolBarButton tbSep;

  /// <summary>
  /// A file name only; it is combined with the executable's directory when loading and saving.
  /// </summary>
  string connfile="Profibus.datatable";

  /// <summary>
  /// The last 128-byte image read from or written to the controller.
  /// </summary>
  byte[] buffer;
    
  public Netman(Telsadex f)
  {

    telsadex=f;

    Text="PROFIBUS";
    SetIconIndex(3);
    dataGrid1.CaptionText="Сетевой обмен";

    ShowHint=DockState.DockLeft;
    HideOnClose=false;

    // Buttons are added in the order New, Open, Save, separator, Read, Write, and
    // toolBar1_ButtonClick relies on these being the toolbar's only buttons in this order.
    ToolBar tb=toolBar1;
    tb.Visible=true;

    tbNew.ImageIndex=0;
    tbNew.ToolTipText="Новая конфигурация";
    tb.Buttons.Add(tbNew);
      
    tbOpen.ImageIndex=1;
    tbOpen.ToolTipText="Загрузить из файла";
    tb.Buttons.Add(tbOpen);

    tbSave.ImageIndex=2;
    tbSave.ToolTipText="Сохранить в файл";
    tb.Buttons.Add(tbSave);

    tbSep=new ToolBarButton();
    tbSep.Style=ToolBarButtonStyle.Separator;
    tb.Buttons.Add(tbSep);

    tbRead.ImageIndex=27;
    tbRead.ToolTipText="Из контроллера";
    tb.Buttons.Add(tbRead);

    tbWrite.ImageIndex=28;
    tbWrite.ToolTipText="В контроллер";
    tb.Buttons.Add(tbWrite);

    tb.ButtonClick+=new ToolBarButtonClickEventHandler(toolBar1_ButtonClick);

    // The table must exist before BindData points the grid's view at it.
    CreateTables();

    // формирование визуального стиля представления
    BindData();
  }

  
#region Обработчики событий управляющей линейки

  private void toolBar1_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
  {
    // Positions follow the order of the Add calls in the constructor, so adding or reordering
    // buttons changes these cases.
    switch(toolBar1.Buttons.IndexOf(e.Button))
    {
      case 0: // Очищаем таблицу
        CreateTables();
        // A new table object was just created, so the view and DataSource are rebuilt; otherwise
        // the grid would keep editing the discarded table. The view forbids adding and deleting
        // rows, which keeps the fixed row count.
        dataview=datatable.DefaultView;
        dataview.AllowDelete=false;
        dataview.AllowNew=false;
        dataGrid1.DataSource=dataview;
        dataGrid1.ReadOnly=false;
        break;
      case 1: // Загружаем настройки из файла
        ReadConfig();
        dataview=datatable.DefaultView;
        dataview.AllowDelete=false;
        dataview.AllowNew=false;
        dataGrid1.DataSource=dataview;
        dataGrid1.ReadOnly=false;
        break;
      case 2: // Сохраняем настройки в файл
        SaveSettings();
        break;
      case 3: // разделитель
        break;
      case 4: // Читаем таблицу обмена из контроллера
        ReadLinks();
        break;
      case 5: // Записываем таблицу обмена в контроллер
        WriteLinks();
        break;
      default:
        break;
    }
  }


#endregion


  // Чтение таблицы обмена из ПЛК
  public void ReadLinks()
  {
    HardwareMonitor hm=telsadex.hmonitor;

    // Without a connection nothing is read. Answering Yes shows the connection window in this
    // panel's DockPanel, and the user then presses the button again.
    if (!hm.connected)
    {
      DialogResult result=System.Windows.Forms.MessageBox.Show(this,                 
        "Для чтения таблицы обмена из контроллера"+'\n'+'\r'+
        "необходимо установить соединение"+'\n'+'\r'+'\n'+'\r'+
        "После установки соединения повторно нажмите кнопку загрузки"+'\n'+'\r'+'\n'+'\r'+
        "Открыть окно модуля связи?","Установка соединения",MessageBoxButtons.YesNo);

      if (result==DialogResult.No)
        return;

        telsadex.hmonitor.Show(DockPanel);
        return;
    }
    
    // читаем таблицу настроек
    buffer=hm.PLCReadLinks();

    // Each of the 16 records is 8 bytes: source in bytes 0-1 (low byte first), destination in 2-3,
    // length in 4-5, node in 6 and direction in 7. Row k/8 must exist, which the 16 rows from
    // CreateTables provide, and the buffer must hold 128 bytes.
    for (int k=0;k<(128);k+=8)
        {
          DataRow dr=datatable.Rows[k/8];
          int count=0;
          int src=buffer[k]+256*buffer[k+1];
          int lim=buffer[k+4]+buffer[k+5]*256;
          int dst=buffer[k+2]+256*buffer[k+3];
          int node=buffer[k+6];
          int dir=buffer[k+7];

          dr["src"]=src;

          // The end address is derived from the length only when direction is nonzero; otherwise
          // it shows as 0. Below 2048, one length unit covers 8 addresses: src 100 with length 3
          // gives 100+2*8=116. From 2048 up, one unit is one address: src 3000 with length 5 gives
          // 3004.
          if (dir!=0)
          {
            if (src<2048)
              count=src+(lim-1)*8;
            else
              count=src+lim-1;
          }
          dr["count"]=count;

          dr["dst"]=dst;
          dr["node"]=node;
          dr["dir"]=dir;
          // Every row's comment is overwritten with "from PLC".
          dr["comment"]="Из ПЛК";
         }

  }

  // Запись таблицы обмена в ПЛК
  public void WriteLinks()
  {
    HardwareMonitor hm=telsadex.hmonitor;

    if (!hm.connected)
    {
      DialogResult result=System.Windows.Forms.MessageBox.Show(this,                 
        "Для записи таблицы обмена в контроллер"+'\n'+'\r'+
        "необходимо установить соединение"+'\n'+'\r'+'\n'+'\r'+
        "После установки соединения повторно нажмите кнопку загрузки"+'\n'+'\r'+'\n'+'\r'+
        "Открыть окно модуля связи?","Установка соединения",MessageBoxButtons.YesNo);

      if (result==DialogResult.No)
        return;

        telsadex.hmonitor.Show(DockPanel);
        return;
    }

    // A fresh buffer with the same 8-byte record layout that ReadLinks decodes.
    buffer=new byte[128];

    for (int k=0;k<128;k+=8)
    {
      DataRow dr=datatable.Rows[k/8];
      int mask=0xff; 
      int src=(int)dr["src"];
      // Only the low 16 bits of src and dst are kept, low byte first.
      buffer[k]=System.Convert.ToByte(src&mask);
      buffer[k+1]=System.Convert.ToByte((src>>8)&mask);

      int dst=(int)dr["dst"];
      buffer[k+2]=System.Convert.ToByte(dst&mask);
      buffer[k+3]=System.Convert.ToByte((dst>>8)&mask);

      int node=(int)dr["node"];
      int dir=(int)dr["dir"];
      // Node and direction are stored unmasked: a row with a value outside 0 to 255 stops the
      // write before anything is sent.
      if (node<0 || node>255 || dir<0 || dir>255)
      {
        MessageBox.Show(this,"Строка "+(k/8)+": узел и направление - числа от 0 до 255","Запись в контроллер");
        return;
      }
      buffer[k+6]=System.Convert.ToByte(node);

      buffer[k+7]=System.Convert.ToByte(dir);

      int count=0;
      // Turns the end address back into a length, the inverse of ReadLinks. The shift binds after
      // the arithmetic, so 116 with src 100 gives (116-100+8)>>3 = 3, and 3004 with src 3000 gives
      // 5. With direction 0 the length is written as 0.
      if (dir!=0)
      {
        count=(int)dr["count"];

        if (src<2048)
          count=count-src+8>>3;
        else
          count=count-src+1;
      }

      buffer[k+4]=System.Convert.ToByte(count&mask);
      buffer[k+5]=System.Convert.ToByte((count>>8)&mask);
    }

    hm.PLCWriteLinks(buffer);
  }
  

  // создание таблицы для управления
  public DataTable CreateTables()
  {
    DataColumn dc;
    
    // Таблица настроек связи
    datatable=new DataTable("LInks");

    // Auto-incremented row key.
    dc=new DataColumn("ID",typeof(System.Int32));
    dc.AutoIncrement=true;
    datatable.Columns.Add(dc);

    dc=new DataColumn("host",typeof(System.Int32));
    dc.DefaultValue=0;
    datatable.Columns.Add(dc);
    
    dc=new DataColumn("src",typeof(System.Int32));
    dc.DefaultValue=0;
    datatable.Columns.Add(dc);

    dc=new DataColumn("count",typeof(System.Int32));
    dc.DefaultValue=0;
    datatable.Columns.Add(dc);

    dc=new DataColumn("dst",typeof(System.Int32));
    dc.DefaultValue=0;
    datatable.Columns.Add(dc);

    dc=new DataColumn("node",typeof(System.Int32));
    dc.DefaultValue=0;
    datatable.Columns.Add(dc);

    dc=new DataColumn("dir",typeof(System.Int32));
    dc.DefaultValue=0;
    datatable.Columns.Add(dc);

    dc=new DataColumn("comment",typeof(System.String));
    dc.DefaultValue="";
    datatable.Columns.Add(dc);
    
    // Always exactly 16 rows, one for each record of the controller image, with each comment
    // preset to its row number from 0 to 15.
    for (int i=0;i<16;i++)
    {      
      DataRow dr=datatable.NewRow();
      dr["comment"]=i.ToString();
      datatable.Rows.Add(dr);
    }
    // Marks the default rows as unchanged.
    datatable.AcceptChanges();
    
    return datatable;
  }

  // формирование визуального стиля представления
  public void BindData()
  {
    // таблица настроек шлюза
    DataGridTableStyle tsb=new DataGridTableStyle();

    tsb.MappingName="Links";

    // число, не отображающееся на экране
    DataGridColumnStyle cs=new DataGridTextBoxColumn();
    cs.MappingName="host";
    cs.HeaderText="N";
    // Width 0 keeps host bound but hidden.
    cs.Width=0;
    tsb.GridColumnStyles.Add(cs);

    // All three address columns share this validator, which accepts every value.
    ValidateNumberDelegate CheckAddress=
      new ValidateNumberDelegate(this.CheckAddressValid);

    cs=new OctalNumBox(CheckAddress,8);
    cs.MappingName="src";
    cs.HeaderText="Адр.Нач.";
    cs.Width=60;
    tsb.GridColumnStyles.Add(cs);

    cs=new OctalNumBox(CheckAddress,8);
    cs.MappingName="count";
    cs.HeaderText="Адр.Кон.";
    cs.Width=60;
    tsb.GridColumnStyles.Add(cs);
    
    cs=new OctalNumBox(CheckAddress,8);
    cs.MappingName="dst";
    cs.HeaderText="Адр.Назн.";
    cs.Width=60;
    tsb.GridColumnStyles.Add(cs);

    cs=new DataGridTextBoxColumn();
    cs.MappingName="node";
    cs.HeaderText="Node";
    cs.Width=50;
    tsb.GridColumnStyles.Add(cs);

    cs=new DataGridGuiLinksBox();
    cs.MappingName="dir";
    cs.HeaderText="Направление";
    cs.Width=90;
    tsb.GridColumnStyles.Add(cs);

    cs=new DataGridTextBoxColumn();
    cs.MappingName="comment";
    cs.HeaderText="Комментарий";
    cs.Width=150;
    tsb.GridColumnStyles.Add(cs);

    dataGrid1.TableStyles.Add(tsb);
    
    dataview=datatable.DefaultView;
    dataview.AllowDelete=false;
    dataview.AllowNew=false;
    dataGrid1.DataSource=dataview;
    dataGrid1.ReadOnly=false;    
  }


  public bool CheckAddressValid(int addr, int oldaddr)
  {
  	return true;
  }

  // чтение таблицы настроек из файла
  public DataTable ReadConfig()
  {
    string name=Path.Combine(
      Path.GetDirectoryName(Application.ExecutablePath),connfile);

    // A missing file is replaced at once by a default table written to disk, so the next load
    // finds it.
    if (File.Exists(name))
    {
      FileStream fs=new FileStream(name,FileMode.Open);
      try
      {
        datatable=new DataTable("LInks");
        // Reads the schema that SaveSettings wrote along with the rows; the loaded table replaces
        // the current one.
        datatable.ReadXml(fs);
      }
      finally
      {
        fs.Close();
      }
    }
    else
    {
      datatable=CreateTables();
      SaveSettings();
    }

    return datatable;
  }

  // запись настроек в файл
  private void SaveSettings()
  {
    // FileMode.Create truncates any existing file, and the schema is written with the data so that
    // ReadConfig can restore the column types.
    Stream stream=new FileStream(
      Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),connfile),
      FileMode.Create,FileAccess.Write,FileShare.None);
    datatable.WriteXml(stream,XmlWriteMode.WriteSchema);
    stream.Close();
  }

}

}
