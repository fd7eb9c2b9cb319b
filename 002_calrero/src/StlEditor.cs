/*
 * Edits an instruction-list program stored as rows of a DataSet table named "Stl" and shown in a
 * grid. The file also holds a grid column that shows and cycles a channel type, and a dialog for
 * choosing print options. The editor's constructor fills its base fields, adds the table when it
 * is absent, binds the grid and registers with the program; Close unregisters it again. A
 * row-header click writes the row's fields into the grid caption and resizes that row. The print
 * dialog copies the program's print flags into its controls and writes them back when Print is
 * pressed.
 */
#region Using directives

using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Data;

using Channels;
using FSim;
using WeifenLuo.WinFormsUI;

#endregion

namespace calrero
{

// Редактор приложения на языке STL

public class StlEditor : Editor
{
  StlParameters parameters;

  /// <summary>
  /// Width in pixels used to wrap comment text when it is measured in the row-header handler;
  /// CalculateGridWidth replaces it with the sum of the column widths except the last.
  /// </summary>
  int integralwidth = 410;

  // конструктор
  public StlEditor(
    Program prog, 
    DataSet ds, 
    string dt, 
    int block, 
    string lab,
    ProjectExplorer pr)
  {
    // dataset has to be assigned before the table check, because CreateTables adds its new table
    // to this field.
    program=prog;
    project=pr;
    instance=pr.GetParent();
    dataset=ds;
    docname=dt;
    CurrBlock=block;

    // название файла
    SetText(docname+":"+lab);

    // если этого набора данных нет в файле проекта, он создаётся
    if (!dataset.Tables.Contains("Stl"))
      CreateTables();

    // задаём формат представления таблицы
    CreateDataGridStyle();

    // связываем таблицу с визуальным объектом
    SetData(ds,dt);

    // регистрируем редактор в списке редакторов
    if (program!=null) program.AddEditor(this);

    // Created after SetData, so it receives a grid already bound to ds; the mouse handler later
    // reads its integralwidth.
    parameters=new StlParameters(dataGrid1,ds,this);

    dataGrid1.Font=new System.Drawing.Font("Lucida Console",9f);
    // Row-header presses are handled in dataGrid1_MouseDown, which sets the caption and the row
    // height.
    dataGrid1.MouseDown+=new System.Windows.Forms.MouseEventHandler(this.dataGrid1_MouseDown);
  }

  /// <summary>
  /// Adds the widths of every column style of the "Stl" table style except the last, stores the sum
  /// and returns it. With columns of 60, 100 and 200 pixels the result is 160, and a style with one
  /// column or none gives 0.
  /// </summary>
  private int CalculateGridWidth()
  {
    int width=0;
    int n=dataGrid1.TableStyles["Stl"].GridColumnStyles.Count;

    for (int i=0;i<n-1;i++)
    {
      width+=dataGrid1.TableStyles["Stl"].GridColumnStyles[i].Width;
    }
    integralwidth=width;
    return width;
  }

  // сигнал "документ изменён"
  public void DocumentChanged() { project.Modified(); }

#region Обработчики интерфейсных событий

  /// <summary>
  /// Leaves the program's editor list first, when there is a program, and then closes the window.
  /// </summary>
  public void Close()
  {
    if (program!=null) program.CloseEditor(this);
    base.Close();
  }
  
  // создание начального комплекта таблиц
  public void CreateTables()
  {
    // создаём однотабличный набор данных
    datatable = new DataTable("Stl");
    
    // Text columns default to an empty string, so a new row shows blank cells instead of null
    // values.
    DataColumn dc;
    dc=new DataColumn("Address",System.Type.GetType("System.String"));
    dc.DefaultValue="";
    datatable.Columns.Add(dc);

    dc=new DataColumn("Label",System.Type.GetType("System.String"));
    dc.DefaultValue="";
    datatable.Columns.Add(dc);

    dc=new DataColumn("COP",System.Type.GetType("System.String"));
    dc.DefaultValue="";
    datatable.Columns.Add(dc);

    dc=new DataColumn("Mnemonic",System.Type.GetType("System.String"));
    dc.DefaultValue="";
    datatable.Columns.Add(dc);

    dc=new DataColumn("Symb",System.Type.GetType("System.String"));
    dc.DefaultValue="";
    datatable.Columns.Add(dc);

    dc=new DataColumn("Data",System.Type.GetType("System.String"));
    dc.DefaultValue="";
    datatable.Columns.Add(dc);

    dc=new DataColumn("Contact",System.Type.GetType("System.String"));
    dc.DefaultValue="";
    datatable.Columns.Add(dc);

    dc=new DataColumn("Comment",System.Type.GetType("System.String"));
    dc.DefaultValue="";
    datatable.Columns.Add(dc);

    // Block, Circuit and Number get no default, but the row-header handler casts all three to int,
    // so every row needs them filled in; a negative Number marks a comment row.
    dc=new DataColumn("Block",System.Type.GetType("System.Int32"));
    datatable.Columns.Add(dc);

    dc=new DataColumn("Circuit",System.Type.GetType("System.Int32"));
    datatable.Columns.Add(dc);

    dc=new DataColumn("Number",System.Type.GetType("System.Int32"));
    datatable.Columns.Add(dc);


    // добавляем таблицу в набор данных
    dataset.Tables.Add(datatable);
  }

  /// <summary>
  /// Runs on every mouse press on the grid. It always calls AutoSizeWidth with the parameters'
  /// width, and it acts further only when the press hits a row header.
  /// </summary>
  private void dataGrid1_MouseDown
    (object sender, System.Windows.Forms.MouseEventArgs e)
  {
    System.Windows.Forms.DataGrid.HitTestInfo hti;
    hti=this.dataGrid1.HitTest(e.X, e.Y);

    AutoSizeWidth(parameters.integralwidth);

    if ( hti.Type == DataGrid.HitTestType.RowHeader )
    {
      int rownum;
      int colnum;
      rownum=this.dataGrid1.HitTest(e.X, e.Y).Row;
      colnum=this.dataGrid1.HitTest(e.X, e.Y).Column;

      DataView dv;
      // DataSource must be a DataView here or the cast throws; rownum indexes its rows in the
      // order the grid shows them.
      dv=(DataView)dataGrid1.DataSource;
      if (rownum>=dv.Count) return; // the header of the new row below the last: no row yet
      int circuit=(int)dv[rownum]["Circuit"];
      int block=(int)dv[rownum]["Block"];
      int number=(int)dv[rownum]["Number"];

      // выводим подробности ячейки в заголовке таблицы
      try
      {
        // Joins six of the row's fields with "|" into the caption; if reading them throws, the
        // exception is ignored and the old caption stays.
        dataGrid1.CaptionText=
          dv[rownum]["Address"]+
          "|"+dv[rownum]["Label"]+
          "|"+dv[rownum]["Mnemonic"]+
          "|"+dv[rownum]["Symb"]+
          "|"+dv[rownum]["Data"]+
          "|"+dv[rownum]["Contact"];
      }
      catch
      {}

      // Comment rows get a height that fits their text, and instruction rows get a fixed 16
      // pixels.
      if (number<0) // Для комментариев высота подстраивается под текст
      { 
        Graphics g; 
        StringFormat strFormat; 
        // The text of grid column 2 of the row is measured with the grid's font and wrapped at
        // integralwidth pixels.
        g=Graphics.FromHwnd(dataGrid1.Handle); 
        strFormat=new StringFormat(StringFormat.GenericDefault); 
        // размер текста в комментарии
        string stlcell=dataGrid1[rownum,2].ToString();
        // newsize=measured size of text
        SizeF newsize=g.MeasureString(stlcell, dataGrid1.Font,integralwidth, strFormat);
        g.Dispose();
        strFormat.Dispose();

        rowHeights=new DataGridRowHeightSetter(dataGrid1);
        // The measured height is rounded and then padded by 8 pixels: a measured 26.4 becomes 26,
        // and the row is set to 34.
        int rowheight=System.Convert.ToInt32(newsize.Height);
        rowheight+=8;
        rowHeights[rownum]=rowheight;
      }
      else // Для команд высота фиксированная
      {
        int rowheight=16;
        rowHeights=new DataGridRowHeightSetter(dataGrid1);
        rowHeights[rownum]=rowheight;
      }    
    }
  }
#endregion

}
 
 /////////////////////////////////Выпадающий список
  public class DGChannelTypeBox : DataGridColumnStyle
  {
    /// <summary>
    /// The grid that owns this column; ColumnStartedEditing reports edits to it.
    /// </summary>
    private System.Windows.Forms.DataGrid datagrid = null;
    /// <summary>
    /// A label laid over the cell being edited; it paints the current value and takes the clicks
    /// that change it.
    /// </summary>
    private System.Windows.Forms.Label pbox = new System.Windows.Forms.Label();
    /// <summary>
    /// Shared by all instances and by the static Draw method.
    /// </summary>
    private static System.Drawing.Font font = 
      new System.Drawing.Font(new System.Drawing.FontFamily(
        System.Drawing.Text.GenericFontFamilies.Serif),8F);
    
    // Indicates whether the Edit mode is turned on or off
    private bool isEditing = false;
    // Stores the minimum height of the cell
    private int CellH = 12;
    // Stores the Width of the cell
    private int CellW = 64;
    // Stores the current channel type value
    private int RowVal = 0;
    // Stores the current row number
    private int currow=99999;

    public DGChannelTypeBox()
    {
      // Hide the box (Display Only Control)
      pbox.Visible = false;
    }

    // Attaches the box to the grid
    protected override void SetDataGridInColumn(
      System.Windows.Forms.DataGrid value)
    {
      datagrid = value;
      base.SetDataGridInColumn (value);
      // Moves the label off any previous grid and onto the new one, so it can be shown over cells;
      // a null grid only detaches it.
      if (pbox.Parent != null) 
        { pbox.Parent = null; }
      if (value != null) 
        { value.Controls.Add(pbox); }
    }

    // This functions enables storing if text in the parent document was altered
    public void DataIsChanged()
    {
      // Sets the flag that lets Commit write RowVal, and tells the grid that this column is being
      // edited.
      isEditing = true;
      ColumnStartedEditing(datagrid);
      
    }
    // StopEditing and ColumnEndEditing do much the same thing,
    // But have different purposes.  StopEditing stops the drawing of the
    // pbox
    public void StopEditing()
    {
      // Unhooking with new delegate instances works because delegates with the same target and
      // method compare equal, so the next Edit does not stack handlers.
      pbox.MouseDown -= new MouseEventHandler(pbox_MouseDown);
      pbox.Paint -= new PaintEventHandler(pbox_Paint);
      pbox.Visible = false;
      this.Invalidate();
    }
    // Leaves the Edit mode without storing the value
    protected override void Abort(int Rownum)
    {
      // Hides the label and clears the edit flag, so RowVal is not written for this edit; 99999
      // lets the next Edit of the same row show the label again.
      StopEditing();
      isEditing = false;
      currow=99999;
    }
    // This virtual function stores the modified value in the
    // and is the method of leaving the Edit mode normally.
    protected override bool Commit(
      System.Windows.Forms.CurrencyManager Source, int Rownum)
    {
      // A commit for any row other than the one Edit opened succeeds without touching the data.
      if(Rownum!=currow) return true;

      // RowVal is written only when a click changed it after Edit.
      if (isEditing)
      {
        // causes the entered manually datum to be saved in the table
        SetColumnValueAtRow(Source, Rownum, RowVal);
      }  
        StopEditing();
        isEditing = false;
        // 99999 marks that no row is open, so the next Edit on any row shows the label again.
        currow=99999;
        return true;

    }
    // This event is generated by the box when it needs
    // to be redrawn
    private void pbox_Paint(object sender, PaintEventArgs e)
    {
      // Fills the whole label, one pixel taller than its bounds, with fixed beige and blue
      // brushes.
      Draw(e.Graphics, System.Drawing.Brushes.Beige, System.Drawing.Brushes.Blue,
        RowVal,  0,0, pbox.Bounds.Width,pbox.Bounds.Height+1);
    }
    // This event is generated when the mouse is pressed over
    // the box
    private void pbox_MouseDown(object sender, MouseEventArgs e)
    {
      MouseButtons mb = e.Button;
      if (mb != MouseButtons.Left) return;

      // Cycles 0, 1, 2 and back to 0; a stored 2 becomes 0, and an out-of-range value such as 5
      // also becomes 0.
      RowVal=(RowVal+1)%3;

      DataIsChanged();

      // Redraw
      pbox.Invalidate();
    }
    // This function is used to position the box control
    // when the user left clicks on a cell.
    protected override void Edit(CurrencyManager source, 
      int Rownum, Rectangle Bounds, bool ReadOnly, string InstantText, bool CellIsVisible)
    {
      // A repeated Edit for the row that is already open returns here, so handlers are not added
      // twice and an unsaved RowVal is kept.
      if (currow==Rownum) return;

      currow=Rownum;
      isEditing = false;
      RowVal = 0;
      try
      {
        // If the cell holds no int, for example DBNull, the cast throws and RowVal stays 0.
        RowVal = (int)GetColumnValueAtRow(source, Rownum);
      }
      catch
      {}

      // Places the label exactly over the cell and hooks its events; StopEditing undoes both.
      pbox.Bounds = new Rectangle(Bounds.X,Bounds.Y,
        Bounds.Width,Bounds.Height);
      pbox.MouseDown += new MouseEventHandler(pbox_MouseDown);
      pbox.Paint += new PaintEventHandler(pbox_Paint);
      pbox.Visible = true;
      this.Invalidate();
    }
    public void SetMinimumHeight(int height)
    {
      CellH = height;
    }
    /// <summary>
    /// The same CellH serves as both the minimum and the preferred height: 12 unless
    /// SetMinimumHeight has changed it.
    /// </summary>
    protected override int GetMinimumHeight()
    {
      return CellH;
    }
    // Returns the height of the control
    protected override int GetPreferredHeight(
      System.Drawing.Graphics g, object Value)
    {
      return CellH;
    }
    // Returns the size of the box
    protected override System.Drawing.Size GetPreferredSize(
      System.Drawing.Graphics g, object Value)
    {
      return new Size(CellH, CellW);
    }
    // Paint function does not paint the control
    protected override void Paint(Graphics g , Rectangle Bounds,
      CurrencyManager Source, int RowNum)
    {
    }
    /// <summary>
    /// The overloads without brushes draw nothing; cells are painted only by the overload that
    /// receives brushes.
    /// </summary>
    protected override void Paint(Graphics g , 
      Rectangle Bounds,
      CurrencyManager Source, int RowNum, bool AlignToRight)
    {
    }
    // This is the virtual paint function that is called to draw the cell
    protected override void Paint(Graphics g , 
      Rectangle Bounds,
      CurrencyManager Source, int RowNum, 
      Brush BackBrush, Brush ForeBrush, 
      bool AlignToRight)
    {

      // A value that is not an int is drawn as 0, "not set".
      int val = 0;
      try
      {
        val = (int)GetColumnValueAtRow(Source, RowNum);
      }
      catch
      {}

      Draw(g, BackBrush, ForeBrush, val, Bounds.X, Bounds.Y, 
        Bounds.Width, Bounds.Height);
    }
  
    // this function draws the channel type selector box
    public static void Draw(Graphics g, Brush backbrush, Brush forebrush, int val, int x, int y, int width, int height)
    {
      string text="";

      // фон клетки
      g.FillRectangle(backbrush,x,y,width,height);

      // Symbols are placed around an anchor two thirds across and halfway down the cell, with
      // 5-pixel arms. For a 64 by 16 cell at (0,0) the anchor is (42,8).
      int colA, rowA, col, row,left;
      Pen pen = Pens.Blue;
      left=5;
      rowA=height/2;
      colA=width/3;
      row=y+rowA;
      col=x+2*colA;
 
      switch(val)
      {
        case 0: // "не задано"
          text="not set";
          break;
 
        case 1: // "дискр."
          // Value 1 draws a step: a low stub into the anchor column, a vertical rise and a high
          // stub out. In the 64 by 16 cell these are (37,13)-(42,13), (42,3)-(42,13) and
          // (42,3)-(47,3).
          g.DrawLine(pen,col-left,row+left,col,row+left);
          g.DrawLine(pen,col,row-left,col,row+left);
          g.DrawLine(pen,col,row-left,col+left,row-left);
          text="D";
          break;
 
        case 2: // "аналог."
          // Value 2 draws the upper half of a 10-pixel circle whose top touches the anchor row.
          g.DrawArc(pen,col-left,row,2*left,2*left,0,-180);
          text="A";
          break;

        default:
          // Any other value shows "???" and no symbol.
          text="???";
          break;
      }

      g.DrawString(text,font,forebrush,x,y);
    }
  }    

  public class PrintProjectDlg : System.Windows.Forms.Form
  {
    /// <summary>
    /// Both source and target of the print settings; FillDialog and SetResult read and write its
    /// fields directly.
    /// </summary>
    private Program program=null;

    private System.Windows.Forms.Button button2;
    private System.Windows.Forms.Button button1;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.CheckedListBox checkedListBox1;
    private System.Windows.Forms.CheckBox checkBox3;
    private System.Windows.Forms.CheckBox checkBox2;
    private System.Windows.Forms.CheckBox checkBox1;
    private System.ComponentModel.IContainer components = null;

    public PrintProjectDlg(Program p)
    {
      program=p;
      InitializeComponent();
      FillDialog();
    }

    private void FillDialog()
    {
      // checkBox1 maps to printstamp, checkBox2 to printsymb and checkBox3 to printhead.
      checkBox1.Checked=program.printstamp;
      checkBox2.Checked=program.printsymb;
      checkBox3.Checked=program.printhead;

      checkedListBox1.Items.Clear();
      // One item per entry of printblocks, labelled from the matching row of program.dataview, so
      // that view needs at least as many rows as printblocks has entries.
      for(int i=0;i<program.printblocks.Length;i++)
      {
        checkedListBox1.Items.Add(
          (string)program.dataview[i]["Label"],
          program.printblocks[i]);
      }
    }

    private void SetResult()
    {
      program.printstamp=checkBox1.Checked;
      program.printsymb=checkBox2.Checked;
      program.printhead=checkBox3.Checked;

      // Item i goes back into printblocks[i], so the list order must match the order FillDialog
      // used; an indeterminate item counts as unchecked.
      for(int i=0;i<program.printblocks.Length;i++)
      {
        program.printblocks[i]= 
          checkedListBox1.GetItemCheckState(i)==CheckState.Checked;
      }
    }

    /// <summary>
    /// Refills the controls each time the dialog is shown, so they reflect settings changed since
    /// construction. Because it is declared new, it runs only when called through a PrintProjectDlg
    /// reference.
    /// </summary>
    public new DialogResult ShowDialog()
    {
      FillDialog();
      return base.ShowDialog();
    }

    /// <summary>
    /// Print stores the choices and sets printcontinue to true before closing.
    /// </summary>
    void Button1Click(object sender, System.EventArgs e)
    {
      SetResult();
      program.printcontinue=true;
      Close();
    }
    
    /// <summary>
    /// Cancel sets printcontinue to false and leaves every print setting as it was.
    /// </summary>
    void Button2Click(object sender, System.EventArgs e)
    {
      program.printcontinue=false;
      Close();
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

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources 
        = new System.ComponentModel.ComponentResourceManager(typeof(PrintProjectDlg));
      this.checkBox1 = new System.Windows.Forms.CheckBox();
      this.checkBox2 = new System.Windows.Forms.CheckBox();
      this.checkBox3 = new System.Windows.Forms.CheckBox();
      this.checkedListBox1 = new System.Windows.Forms.CheckedListBox();
      this.label1 = new System.Windows.Forms.Label();
      this.button1 = new System.Windows.Forms.Button();
      this.button2 = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // checkBox1
      // 
      this.checkBox1.Location = new System.Drawing.Point(29, 41);
      this.checkBox1.Name = "checkBox1";
      this.checkBox1.Size = new System.Drawing.Size(149, 24);
      this.checkBox1.TabIndex = 0;
      this.checkBox1.Text = "рамка штампа";
      // 
      // checkBox2
      // 
      this.checkBox2.Location = new System.Drawing.Point(29, 101);
      this.checkBox2.Name = "checkBox2";
      this.checkBox2.Size = new System.Drawing.Size(132, 24);
      this.checkBox2.TabIndex = 1;
      this.checkBox2.Text = "таблица символов";
      // 
      // checkBox3
      // 
      this.checkBox3.Location = new System.Drawing.Point(29, 71);
      this.checkBox3.Name = "checkBox3";
      this.checkBox3.Size = new System.Drawing.Size(132, 24);
      this.checkBox3.TabIndex = 2;
      this.checkBox3.Text = "титульный лист";
      // 
      // checkedListBox1
      // 
      this.checkedListBox1.Location = new System.Drawing.Point(29, 167);
      this.checkedListBox1.Name = "checkedListBox1";
      this.checkedListBox1.Size = new System.Drawing.Size(263, 124);
      this.checkedListBox1.TabIndex = 3;
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(29, 141);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(187, 23);
      this.label1.TabIndex = 4;
      this.label1.Text = "Указать блоки для печати:";
      // 
      // button1
      // 
      this.button1.Location = new System.Drawing.Point(29, 304);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(75, 23);
      this.button1.TabIndex = 5;
      this.button1.Text = "Печать";
      this.button1.Click += new System.EventHandler(this.Button1Click);
      // 
      // button2
      // 
      this.button2.Location = new System.Drawing.Point(217, 304);
      this.button2.Name = "button2";
      this.button2.Size = new System.Drawing.Size(75, 23);
      this.button2.TabIndex = 6;
      this.button2.Text = "Отмена";
      this.button2.Click += new System.EventHandler(this.Button2Click);
      // 
      // PrintProjectDlg
      // 
      this.ClientSize = new System.Drawing.Size(327, 341);
      this.Controls.Add(this.button2);
      this.Controls.Add(this.button1);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.checkedListBox1);
      this.Controls.Add(this.checkBox3);
      this.Controls.Add(this.checkBox2);
      this.Controls.Add(this.checkBox1);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "PrintProjectDlg";
      this.Text = "Настройка печати проекта";
      this.ResumeLayout(false);

    }
    #endregion
  }
}
