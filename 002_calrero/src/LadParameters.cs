/*
 * Drives in-place editing of one ladder element stored as text in a grid cell, and builds the
 * hover text for such elements. A cell holds "%" plus a two-digit element number, one marker
 * character, then "letter:value;" pairs. SetSelData parses these into the pc/pn/ps/pd/pr fields
 * and gets each field's rectangle from LadBase. EditClick opens a text box over the clicked
 * rectangle, and readparameters folds the typed text back before calling ApplyChanges, which
 * creates symbols and writes the string rebuilt by ladtext. A label overlay repaints the element
 * from the fields, a drop-down list offers symbols, groups or messages, and StopEditing hides
 * every overlay and clears the rectangles.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Text.RegularExpressions;
using WeifenLuo.WinFormsUI;

namespace calrero
{
	/// <summary>
	/// Data interface for ladder parameters
	/// </summary>
	public class LadParameters
	{
		/// <summary>
		/// Set by typing or by a list pick; when it is true at the next SetSelData, the pending
		/// text box value is committed through readparameters before the new cell is parsed.
		/// </summary>
		private bool modified=false;

		private Fregat fregatInst;
		private DataGrid dataGrid1;
		private DataSet dataset;
		private int lType;
		/// <summary>
		/// Element number from the cell text (20 and above are editable); ladtext writes it back as
		/// the prefix, and it selects the C/N tooltips and whether S/D/R symbols are created.
		/// </summary>
		private int nLad;
		/// <summary>
		/// Scratch array for tooltips: entries 0..4 hold the C, N, S, D and R values and entry 5
		/// collects unknown pairs; GetLadToolTip allocates it fresh, so absent fields stay null.
		/// </summary>
		private string[] param;
		/// <summary>
		/// par is the bounds of the clicked cell; reg starts as a copy of it, grows by the list
		/// height when the list opens, and is reset to par by StopEditing.
		/// </summary>
		private Rectangle par = Rectangle.Empty;
		private Rectangle reg = Rectangle.Empty;
		/// <summary>
		/// Hit areas of each parameter inside the element; a non-empty rectangle also means the
		/// field exists, because ladtext writes only fields whose rectangle is set.
		/// </summary>
		private Rectangle crect = Rectangle.Empty;
		private Rectangle nrect = Rectangle.Empty;
		private Rectangle srect = Rectangle.Empty;
		private Rectangle drect = Rectangle.Empty;
		private Rectangle rrect = Rectangle.Empty;

		/// <summary>
		/// Text box contents when the field was opened; readparameters falls back to it when the
		/// typed text starts with a command character.
		/// </summary>
		private string origtxt="";
		/// <summary>
		/// Tooltip text and type letter for the S, D and R operands of a function element, filled
		/// by SetParamDescription; the type letter decides which list, if any, textBoxC_MouseDown
		/// offers.
		/// </summary>
		private string sparam="";
		private string dparam="";
		private string rparam="";
		private string stype="";
		private string dtype="";
		private string rtype="";

		/// <summary>
		/// Cell being edited; ApplyChanges and the "T" commit write back through it.
		/// </summary>
		private DataGridCell selcell;
		private LadColumn DGC;
		private LadEditor editor;
		private SymbolTable symtable;
		/// <summary>
		/// Symbol table view feeding the list; EditClick filters it to addresses below 2048 for the
		/// C field and clears the filter for the other fields.
		/// </summary>
		private DataView dv;
		private DataView mesv;
		private DataView grpv;
		/// <summary>
		/// Shared by every instance and sorted by Fn in the constructor, so Find takes a function
		/// number and returns a row index or -1.
		/// </summary>
		private static DataView dw=calrero.Fregat.dFunctions.Tables["Functions"].DefaultView;

		protected ListBox listBoxC=new ListBox();
		protected int listsize=7;
		protected GTextBox textBoxC=new GTextBox();
		protected Label ladvw=new Label();
		/// <summary>
		/// Current values of the element's fields: C name, N number, S, D and R operands, unknown
		/// pairs in po, and pa holding the C address as five-digit octal for address edit mode.
		/// </summary>
		protected string pc="";
		protected string pn="";
		protected string ps="";
		protected string pd="";
		protected string pr="";
		protected string po="";
		protected string pa="";

		/// <summary>
		/// Outbits of the chosen function; each character names a controlled cell at the C address
		/// plus its position plus one.
		/// </summary>
		protected string funcbits="";
		protected string funcinp="";
		protected string funcout="";
		protected string funcname="";
		//-------------------------

		ToolTip sdrtooltip=new ToolTip();

	//-------------------------

		bool editmod=false;

		//----- Constructor -----------
		Font mfont=new Font("Lucida Console",8f);

		/// <summary>
		/// The overlays become child controls of the grid, so their coordinates and the rectangles
		/// from GetCellBounds share the grid's client space; the text box starts one line high in
		/// an 8-point monospace font.
		/// </summary>
		public LadParameters(DataGrid dg,DataSet ds,ProjectExplorer pr,LadEditor ed)
		{
			dw.Sort="Fn";
			dataGrid1=dg;
			dataset=ds;
			editor=ed;
			symtable=editor.project.symtable;
			fregatInst=pr.GetParent();

			listBoxC.BorderStyle=BorderStyle.FixedSingle;
			listBoxC.Visible=false;
			BorderStyle BSC=BorderStyle.FixedSingle;
			Color ClrC=Color.WhiteSmoke;
			Color TxtC=Color.Black;

			int HC=15;
			int WC=8*6;


			textBoxC.BorderStyle=BSC;
			textBoxC.BackColor=ClrC;
			textBoxC.ForeColor=TxtC;
			textBoxC.Font=mfont;
			textBoxC.Height=HC;
			textBoxC.Width=WC+16;
			textBoxC.Multiline=true;
			textBoxC.Visible=false;

			ladvw.Visible=false;
			ladvw.BorderStyle=BorderStyle.None;

			dataGrid1.Controls.Add(ladvw);
			dataGrid1.Controls.Add(listBoxC);
			dataGrid1.Controls.Add(textBoxC);

			dv=new DataView(dataset.Tables["SymbolTable"]);
			grpv=new DataView(dataset.Tables["Groups"]);
			mesv=new DataView(dataset.Tables["Messages"]);

			// Scrolling or resizing closes the editor, since the overlays would no longer line up
			// with the cell.
			dataGrid1.Resize+=new EventHandler(dataGrid1_Resize);
			dataGrid1.Scroll+=new EventHandler(dataGrid1_Scroll);
			dataGrid1.MouseMove+=new MouseEventHandler(dataGrid1_MouseMove);
			dataGrid1.MouseLeave+=new EventHandler(dataGrid1_MouseLeave);
					
			ladvw.Paint+=new PaintEventHandler(ladvw_Paint);
			ladvw.MouseDown+=new MouseEventHandler(ladvw_MouseDown);
			textBoxC.MouseDown+=new MouseEventHandler(textBoxC_MouseDown);
			textBoxC.KeyDown+=new KeyEventHandler(textBoxC_KeyDown);
			textBoxC.KeyUp+=new KeyEventHandler(textBoxC_KeyUp);
			// Owner drawing lets listBoxC_DrawItem show addresses in octal.
			listBoxC.DrawMode=DrawMode.OwnerDrawFixed;
			listBoxC.DrawItem+=new DrawItemEventHandler(listBoxC_DrawItem);
		}
		//-------------------------

		void ClearInputs()
		{
			// Emptying the rectangles removes the fields from the next ladtext result and from hit
			// testing; funcbits, pa and the S/D/R descriptions are kept.
			crect=Rectangle.Empty;
			nrect=Rectangle.Empty;
			srect=Rectangle.Empty;
			drect=Rectangle.Empty;
			rrect=Rectangle.Empty;
			pc="";
			pn="";
			ps="";
			pd="";
			pr="";
			po="";
		}
		//--------------------------

		public void SetSelData(int row,int col,
			int ltype,Rectangle rct)
		{
			// Commit the previous field first, while selcell still names the old cell, so its edit
			// lands in the right place.
			if(modified) {
				readparameters();
			}
			DataView drview=(DataView)dataGrid1.DataSource;
			string txt=(string)drview[row][col];

			selcell.ColumnNumber=col;
			selcell.RowNumber=row;
			modified=false;
			textBoxC.Visible=false;
			listBoxC.Visible=false;
			textBoxC.Text="";
			textBoxC.Tag="";
			textBoxC.Width=64;
			ClearInputs();

			int cl,cw,cc,i;
			// A negative value in column 65 of the row switches to whole-row text editing: the
			// first cell is edited as plain text in a box tagged "T" that starts after the row
			// header and spans every column except the last. With a 40-pixel header and three
			// columns of 100, it sits at 40 and is 200 wide.
			if((int)dataGrid1[selcell.RowNumber,65]<0) {
				StopEditing();
				cl=dataGrid1.TableStyles["Lad"].RowHeaderWidth;
				cw=0;
				cc=dataGrid1.TableStyles["Lad"].GridColumnStyles.Count;
				for(i=0;i<cc-1;i++) cw+=dataGrid1.TableStyles["Lad"].GridColumnStyles[i].Width;
				selcell=new DataGridCell(selcell.RowNumber,0);

				textBoxC.Text=(string)dataGrid1[selcell];
				textBoxC.Tag="T";
				textBoxC.Bounds=dataGrid1.GetCellBounds(selcell);
				textBoxC.Left=cl;
				textBoxC.Width=cw;
				textBoxC.BringToFront();
				textBoxC.SelectAll();
				textBoxC.Focus();
				textBoxC.Visible=true;
				return;
			}
			
			// Element types 0 and 1 have no parameters to edit.
			if(ltype==0 || ltype==1) {
				StopEditing();
				return;
			}

	//------------------getting parameters from string
			int id=nLad=0;
			try {
				// Characters 1..2 hold the element number, so "%31 C:T1;N:10;" gives 31; text that
				// is too short or not numeric leaves the cell with no editor.
				id=Convert.ToInt32(txt.Substring(1,2));
			}
			catch {
				return;
			}


			// Numbers below 20 carry no parameters.
			if(id<20) {
				StopEditing();
				return;
			}
			lType=ltype;
			nLad=id;
			int ad=-1;

			// Each match is a letter code, a colon and a value up to the next semicolon; "
			// C:T1;N:10;" yields C=T1 and N=10.
			Regex re=new Regex(@"(?<type>\w+):(?<data>[^;]+);");
			MatchCollection mc=re.Matches(txt.Substring(3));
			for (i=0;i<mc.Count;i++) {
				switch(mc[i].Groups["type"].Value) {
					case "C":
						pc=mc[i].Groups["data"].Value;
						ad=symtable.FindVariableAddressByName(pc );
						// Five-digit octal: address 100 gives "00144".
						pa=Convert.ToString(ad,8).PadLeft(5,'0');
						break;
					case "N":
						pn=mc[i].Groups["data"].Value;
						break;
					case "S":
						ps=mc[i].Groups["data"].Value;
						break;
					case "D":
						pd=mc[i].Groups["data"].Value;
						break;
					case "R":
						pr=mc[i].Groups["data"].Value;
						break;
					default:
						// Unknown codes are kept whole in po.
						po+=mc[i].Value+"\n\r";
						break;
				}
			}
			// N defaults to 0 so ApplyChanges and the preview always have a number.
			if(pn=="") pn="0";

			//-------- Set input placement ----------

			switch (id) {
				case 20:
				case 21:
				case 30:
				{
					funcbits="";
					// In address edit mode the C field is placed with layout key "A" instead of
					// "C".
					if(editmod) crect=LadBase.parrect(rct,"A",id);
					else crect=LadBase.parrect(rct,"C",id);
					break;
				}	
				case 31:
				case 32:
				{
					funcbits=">";
					nrect=LadBase.parrect(rct,"N",id);
					// Timers and counters place an N field here and continue in case 20 for the C
					// field.
					goto case 20;
				}		
				case 33:
				{
					if(editmod) crect=LadBase.parrect(rct,"A",id);
					else crect=LadBase.parrect(rct,"C",id);
					nrect=LadBase.parrect(rct,"N",id);
					// An unparsable function number stays 0 and is looked up as function 0.
					int ifn=0;
					try {
						ifn=Convert.ToInt32(pn);
					}
					catch {}
					int dr=dw.Find(ifn);
					// When the function is known, its three parameter specs place the S, D and R
					// fields at positions 1, 2 and 3 with an input or output label; an unknown
					// number leaves only C and N.
					if (dr>-1) {
						funcbits=(string)dw[dr]["Outbits"];

						string f=(string)dw[dr]["Inparams0"];
						SetParamDescription(f,"1","Входной",rct);
						
						f=(string)dw[dr]["Inparams1"];
						SetParamDescription(f,"2","Входной",rct);
						
						f=(string)dw[dr]["Outparams0"];
						SetParamDescription(f,"3","Выходной",rct);
					
						funcname=(string)dw[dr]["Name"];
					}
					break;
				}
				default:
				{
					break;
				}
			}
			SetVisibility(id,rct);
		}
		//-------------------------

		public void ReadParametersFromString(string source)
		{
			// Same parsing as SetSelData, but it fills the param array instead of the editing
			// fields, so hover text does not disturb an open edit; the array must already be
			// allocated, as GetLadToolTip does.
			Regex re=new Regex(@"(?<type>\w+):(?<data>[^;]+);");
			MatchCollection mc=re.Matches(source.Substring(3));

			for(int i=0;i<mc.Count;i++) {
				switch(mc[i].Groups["type"].Value) {
					case "C":
						param[0]=mc[i].Groups["data"].Value;
						break;
					case "N":
						param[1]=mc[i].Groups["data"].Value;
						break;
					case "S":
						param[2]=mc[i].Groups["data"].Value;
						break;
					case "D":
						param[3]=mc[i].Groups["data"].Value;
						break;
					case "R":
						param[4]=mc[i].Groups["data"].Value;
						break;
					default:
						param[5]+=mc[i].Value+"\n\r";
						break;
				}
			}
		}
		//-------------------------
		public string GetLadToolTip(string source,string commtype)
		{
			string ret="";
			// "Нет" turns hover text off, "Полный" gives the full description, and any other mode
			// gives only the comment of the C variable.
			if(commtype=="Нет") return ret;
			
			int id=0;
			try {
				id=Convert.ToInt32(source.Substring(1,2));
			}
			catch {}
			// An unparsable number stays 0 and returns empty, like numbers below 20.
			if(id<20) return ret;

			param=new string[6];
			ReadParametersFromString(source);

			if(commtype=="Полный") {
				switch (id) {
					case 20:
					case 21:
						ret="Контакт:";
						break;
					case 30:
						ret="Катушка:";
						break;
					case 31:
					{
						// A timer lists one controlled cell, ">" at the C address plus 1; the
						// counter below lists "R" at +1 and ">" at +2.
						ret="Таймер: "+param[1]+"тактов";
						ret+="\n\r";
						ret+=" Адрес: "+VariableToolTipText(param[0],true);
						ret+="\n\r";
						ret+=" Управляемые ячейки: \n\r";
						ret+="   \">\"  "+param[0]+"+1\n\r";
						break;
					}	
					case 32:
					{
						ret="Счетчик: "+param[1]+"тактов";
						ret+="\n\r";
						ret+=" Адрес: "+VariableToolTipText(param[0],true);
						ret+="\n\r";
						ret+=" Управляемые ячейки: \n\r";
						ret+="   \"R\"  "+param[0]+"+1\n\r";
						ret+="   \">\"  "+param[0]+"+2\n\r";
						break;
					}		
					case 33:
					{
						ret="Функция:";
						ret+=FunctionToolTipText(param);
						break;
					}
					default:
					{
						break;
					}
				}
				// Contacts and coils (20, 21, 30) get the address line after their label; timers,
				// counters and functions already include it.
				if(id<31) {
					ret+="\n\r\n\r";
					ret+=" Адрес: "+VariableToolTipText(param[0],true);
				}
			}
			else
			{
				ret=VariableToolTipText(param[0],false);
			}
			return ret;
		}
		//-------------------------

		private string StringFormatToWidth(string insource,int width)
		{
			// Words are added one at a time and the growing line is measured in 8-point Arial;
			// once it is wider than width pixels, the line, including the word that overflowed it,
			// is emitted with "\n\r" and a new line starts with a space.
			Graphics g=Graphics.FromHwnd(dataGrid1.Handle);
			StringFormat formatE1=new StringFormat(StringFormat.GenericDefault);
			Font fnt=new Font("Arial",8f);

			string retString="";
			string source=insource;   
			source=source.TrimStart(new char[]{' '});

			string testString=" ";
			int j=0;
			while(j<source.Length) {
				int i=source.IndexOf(" ",j);
				// The last word, with no space after it, ends the loop without being measured.
				if(i<0) {
					testString=testString+" "+source.Substring(j);
					break;
				}
				if(i==1) {
					j++;
					continue;
				}
				testString=testString+" "+source.Substring(j,i-j);
				SizeF ms=g.MeasureString(testString,fnt,10000,formatE1);
				int fw=Convert.ToInt32(ms.Width);
				if(fw>width) {
					retString=retString+testString+"\n\r";
					testString=" ";
				}
				// Moves j just past the space found at i.
				j+=i-j+1;
			}
			retString+=testString;
			return retString;
		}
		//-------------------------	

		private string VariableToolTipText(string name,bool full)
		{
			string ret="?";
			string comment="";
			// FindVariable returns the address or a negative value and fills comment. A known name
			// shows as "T1 =00144(8)" plus its comment; unknown text is shown as the value itself
			// with an empty name, as " =XYZ(8)".
			int ad=symtable.FindVariable(name ,ref comment);
			if(ad>=0) {
				ret=Convert.ToString ( ad,8) .PadLeft(5,'0');
			}
			else {
				ret=name;
				name="";
			}
			if(full) return name+" ="+ret+"(8)\n\r Комментарий: "+comment;
			
			// The short form returns the comment alone.
			return comment;
		}
		//-------------------------

		private string FunctionToolTipText(string[] param)
		{
			string nf=param[1];
			int nfi=-1;
			string rs="";
			try {
				nfi=Convert.ToInt32(nf);
			}
			catch {}
			// A missing or unparsable number leaves nfi at -1.
			if(nfi<0) return "Номер функции не задан.";

			int d=dw.Find(nfi);
			if (d>-1) {
				rs+=" "+(string)dw[d]["Name"]+" ("+nfi+")\n\r";
			
				// Function comment wrapped to 200 pixels.
				rs+=StringFormatToWidth((string)dw[d]["Comment"],200);

				rs+="\n\r\n\r";
				
				rs+=" Адрес настройки: "+VariableToolTipText(param[0],true)+"\n\r";

				// This also updates the funcbits field. Outbits ">R" lists ">" at C+1 and "R" at
				// C+2.
				funcbits=(string)dw[d]["Outbits"];
				if(funcbits.Length>0) {
					rs+=" Управляемые ячейки: \n\r";
					for(int k=0;k<funcbits.Length;k++) {
						string ch=funcbits.Substring(k,1);
						rs+="   \""+ch+"\"  "+param[0]+"+"+(k+1)+"\n\r";
					}
				}
				rs+=" Параметры: \n\r";
				// Null means the pair was absent from the cell text.
				if(param[2]!=null) 
					rs+="   S:"+VariableToolTipText(param[2],true)+"\n\r";
				if(param[3]!=null) 
					rs+="   D:"+VariableToolTipText(param[3],true)+"\n\r";
				if(param[4]!=null) 
					rs+="   R:"+VariableToolTipText(param[4],true)+"\n\r";
			}
			return rs;
		}
		//-------------------------

		private void SetParamDescription(string f,string n,string iotype,Rectangle rct)
		{
			string disp=iotype+" параметр.";
			string data="";
			string s="";
			int i;

			// A spec is a slot letter S, D or R followed by a type letter, so "SM" is an S operand
			// holding a variable or memory address; with any other length the type stays empty and
			// only the generic input/output label is shown.
			if(f.Length==2) {
				s=f.Substring(1,1);

				switch(s) { 
					case "M":
						data="Переменная или адрес памяти.";
						break;
					case "G":
						data="Индекс источника сигналов.";
						break;
					case "S":
						data="Индекс сообщения.";
						break;
					case "O":
						data="Число в восьмеричной системе.";
						break;
					case "D":
						data="Число в десятичной системе 5 знаков.";
						break;
					case "B":
						data="Число в десятичной системе 4 знака.";
						break;
					default:
						break;
				}
				disp+="\n\r"+data;
			}
			
			// Layout id 31 is passed to parrect for these fields rather than the element's own
			// number; n is the position 1..3 chosen by the caller.
			i=31;
			if(f.Length>0) {
				switch(f.Substring(0,1))
				{
					case "S":
					{
						// Setting the rectangle both makes the field clickable and makes ladtext
						// write it.
						srect=LadBase.parrect(rct,n,i);
						sparam=disp;
						stype=s;
						break;
					}
					case "D":
					{
						drect=LadBase.parrect(rct,n,i);
						dparam=disp;
						dtype=s;
						break;
					}
					case "R":
					{
						rrect=LadBase.parrect(rct,n,i);
						rparam=disp;
						rtype=s;
						break;
					}
					default:
					{
						break;
					}
				}
			}
		}

		private void SetVisibility(int nlad,Rectangle rct)
		{
			// The preview label covers the whole cell; the text box and list are hidden but raised
			// above it, so they appear on top when EditClick shows them.
			ladvw.Size=rct.Size;
			ladvw.Location=rct.Location;
			ladvw.Visible=true;
			textBoxC.Visible=false;
			listBoxC.Visible=false;

			ladvw.BringToFront();

			textBoxC.BringToFront();
			listBoxC.BringToFront();
			// Refresh repaints at once through ladvw_Paint.
			ladvw.Refresh();
		}
		//-------------------------

		private void ApplyChanges()
		{
			// The tag names the field last edited; empty means nothing was open. For "T",
			// readparameters has already written the row text, so only names are refreshed.
			string rParam=(string)textBoxC.Tag;
			if(rParam=="") return;

			if(rParam!="T") {
				int fn=-1;
				// Only function elements (33) carry a number for FastVarCreate; other elements
				// pass -1 and skip the S/D/R step.
				if(nLad==33) {
					try {
						fn=Convert.ToInt32(pn,10);
					}
					catch {}
				}
				int ad;
				string txt;
				// In address edit mode pa holds octal text, and a value from 0 to 2047 is turned
				// into the variable name at that address, so "00144" gives address 100; otherwise
				// the C name goes through FastVarCreate, which returns the name to store.
				if(editmod) {
					ad=-1;
					txt=pa;
					try {
						ad=Convert.ToInt32(txt.Trim(),8);
						if(ad>-1 && ad<2048) {
							pc=symtable.FindVariableNameByAddress(ad);
						}
					}
					catch {}
				}
				else pc=symtable.FastVarCreate (nLad,pc,1,"M","C",fn);

				if(fn>-1) {
					ps=symtable.FastVarCreate (nLad,ps,1,stype,"S",0);
					pd=symtable.FastVarCreate (nLad,pd,1,dtype,"D",0);
					pr=symtable.FastVarCreate (nLad,pr,1,rtype,"R",0);
				}

				// The cell string is rebuilt from the fields whose rectangles are set and written
				// only if it changed, so an unchanged click does not mark the document changed.
				string newstring=ladtext(" ");

				DataView drview=(DataView)dataGrid1.DataSource;
				if(newstring!=(string)drview[selcell.RowNumber][selcell.ColumnNumber]) {
					drview[selcell.RowNumber][selcell.ColumnNumber]=newstring;
					editor.DocumentChanged();
				}
				CloseList();
			}
			editor.RefreshNames();
		}
//-------------------------
		string ladtext(string sel)
		{
			// Builds "%", the two-digit element number, the marker sel and one pair per present
			// field: nLad 31 with C and N set and sel " " gives "%31 C:T1;N:10;". Pairs held in po
			// are not written.
			string res="%"+nLad.ToString().PadLeft(2,'0')+sel;
			if(!crect.IsEmpty)	res+="C:"+pc+";";
			if(!nrect.IsEmpty)	res+="N:"+pn+";";
			if(!srect.IsEmpty)	res+="S:"+ps+";";
			if(!drect.IsEmpty)	res+="D:"+pd+";";
			if(!rrect.IsEmpty)	res+="R:"+pr+";";
			return res;
		}	
//-------------------------
		private void ladvw_Paint(object sender, PaintEventArgs e)
		{
			SolidBrush B=new SolidBrush(Color.White);
			Brush Br=new SolidBrush(Color.Black);
			// Drawn from the in-memory fields with marker "*", so the preview shows current values
			// rather than the stored cell text.
			LadBase.Draw(e.Graphics,this.dataGrid1.Font,B,Br,lType,this.ladtext("*"),0,0,
				this.ladvw.Bounds.Width,this.ladvw.Bounds.Height,"W",3);
		}
	//-------------------------

		private void readparameters()
		{
			string rp=(string)textBoxC.Tag;
			string s=textBoxC.Text;

			// Command prefixes apply to parameter fields outside address edit mode and need at
			// least two characters. "!", "?" and "@" discard the typed text and keep origtxt. "="
			// followed by octal moves the original variable: "=17" gives 15, values 0..0x7FFF go
			// to ChangeVarAddress, and the field keeps its original name.
			if(s.Length>1 && rp!="T" && !editmod) {
				switch(s.Substring(0,1)) {
					case "!":
					case "?":
					case "@":
						s=origtxt;
						break;
					case "=":
						textBoxC.Text=origtxt;
						int v=-1;
						try {
							v=Convert.ToInt32(s.Substring(1),8);
							if(v>-1 && v<0x8000) {
								symtable.ChangeVarAddress(origtxt,v);
							}
						}
						catch {}
						s=origtxt;
						break;
					default:
						break;
				}
			}


			// Store the result in the field named by the tag; "C" fills pa in address edit mode
			// and pc otherwise, and "T" writes the plain text straight into the cell.
			switch(rp) {
				case "T":
				{
					dataGrid1[selcell]=textBoxC.Text;
					break;
				}
				case "C":
				{
					if(editmod) pa=s;
					else pc=s;
					break;
				}
				case "N":
				{
					pn=s;
					break;
				}
				case "S":
				{
					ps=s;
					break;
				}
				case "D":
				{
					pd=s;
					break;
				}
				case "R":
				{
					pr=s;
					break;
				}
				default:
				{
					break;
				}
			}
			// Applied at once so the cell text and symbols stay in step with the fields.
			ApplyChanges();
		}
		//-------------------------

		private void SetTextBoxSize(Rectangle bounds)
		{
			string tmp=textBoxC.Text;
			Graphics tx=Graphics.FromHwnd(textBoxC.Handle);
			// Padding with dashes to eight characters gives a minimum width; MeasureString wraps
			// at the field width, and 8 by 6 pixels of margin are added.
			SizeF ss=tx.MeasureString(tmp.PadRight(8,'-'),mfont,bounds.Width);
			
			textBoxC.Location=bounds.Location;
			textBoxC.Location.Offset(-2,-2);

			textBoxC.Size=ss.ToSize()+new Size(8,6);
			textBoxC.Visible=true;
			textBoxC.BringToFront();
			textBoxC.SelectAll();
			textBoxC.Focus();
		}
		//-------------------------

		private void EditClick(Point pt)
		{
			string tmp="";
			// Undo is prepared before anything changes.
			editor.PrepUndo();
			textBoxC.EditStarted=true;

			// A whole-row text edit stays open; the click only makes sure the box is at least 16
			// pixels high.
			if((string)textBoxC.Tag=="T") {
				textBoxC.Height=Math.Max(textBoxC.Height,16);
				return;
			}
			// The open field is committed before switching: readparameters still sees the old tag
			// and text, and origtxt is set to that text so command prefixes fall back to it.
			origtxt=textBoxC.Text;
			textBoxC.Visible=false;
			CloseList();
			readparameters();
			// Rectangles are tested in the order C, N, S, D, R; the first one containing the click
			// opens its field and sets origtxt to the starting text.
			if(crect.Contains(pt.X,pt.Y)) {
				// The C field offers only symbols with addresses below 2048, sorted by name.
				dv.RowFilter="Address < 2048";
				dv.Sort="Name";
				textBoxC.Tag="C";

				if(editmod) textBoxC.Text=pa;
				else textBoxC.Text=pc;

				SetTextBoxSize(crect);

				switch (nLad) {
					case 31:
					case 32:
					case 33:
						tmp="Символическое имя области ввода-вывода (тип F)";
						break;
					default:
						tmp="Символическое имя области ввода-вывода (типы I,F)";
						break;
				}
				sdrtooltip.SetToolTip(textBoxC,tmp);
				origtxt=textBoxC.Text;
				return;
			}
			if(nrect.Contains(pt.X,pt.Y)) {
				textBoxC.Tag="N";
				textBoxC.Text=pn;	
				SetTextBoxSize(nrect);
				switch (nLad) {
					case 31:
						tmp="Время счета таймера в тактах\n\rДесятичное число 1..255.";
						break;
					case 32:
						tmp="Количество сканов счетчика\n\rДесятичное число 2 знака.";
						break;
					case 33:
						tmp="Номер функциональной команды";
						break;
					default:
						tmp="";
						break;
				}
				sdrtooltip.SetToolTip(textBoxC,tmp);
				origtxt=textBoxC.Text;
				return;
			}
			else {
				// The filter is cleared for S, D and R lists and for clicks outside every field.
				dv.RowFilter="";
			}

			if(srect.Contains(pt.X,pt.Y)) {
				textBoxC.Tag="S";
				textBoxC.Text=ps;	
				SetTextBoxSize(srect);
				sdrtooltip.SetToolTip(textBoxC,sparam);
				origtxt=textBoxC.Text;
				return;
			}
			if(drect.Contains(pt.X,pt.Y)) {
				textBoxC.Tag="D";
				textBoxC.Text=pd;	
				SetTextBoxSize(drect);
				sdrtooltip.SetToolTip(textBoxC,dparam);
				origtxt=textBoxC.Text;
				return;
			}
			if(rrect.Contains(pt.X,pt.Y)) {
				textBoxC.Tag="R";
				textBoxC.Text=pr;	
				SetTextBoxSize(rrect);
				sdrtooltip.SetToolTip(textBoxC,rparam);
				origtxt=textBoxC.Text;
				return;
			}
		}
		//-------------------------

		private void ladvw_MouseDown(object sender, MouseEventArgs e)
		{
			// Mouse coordinates are label-local; adding the label's location gives grid
			// coordinates, matching the rectangles.
			Point pt=ladvw.Location;
			pt.X+=e.X;
			pt.Y+=e.Y;
			EditClick(pt);
		}
		//-------------------------

		public void StopEditing()
		{
			// The tag is read before it is cleared, so the auto-name step below knows whether a
			// field was open.
			string rp=(string)textBoxC.Tag;
			if((string)textBoxC.Tag=="T") editor.AutoSizeGrid();
			
			modified=false;
			textBoxC.Tag="";
			textBoxC.EditStarted=false;
			ladvw.Visible=false;
			textBoxC.Visible=false;
			listBoxC.Visible=false;
			crect=Rectangle.Empty;
			nrect=Rectangle.Empty;
			srect=Rectangle.Empty;
			drect=Rectangle.Empty;
			rrect=Rectangle.Empty;
			reg=par;
			
			//--- Auto generate auto variable for the name of the element just edited
			if(rp=="" || editmod) return;
			// Outside address edit mode, an open edit ends by naming the element's C value in the
			// symbol table. Addresses 0, 10, 20 and on are probed until FindVariableNameByAddress
			// returns "???", and the first free one is used. If 0 and 10 are taken, 20 is used and
			// passed as octal text "24".
			string tmp=pc;
			
			int vad=0;
			string hv=symtable.FindVariableNameByAddress(vad);
			while(hv!="???") {
				vad+=10;
				hv=symtable.FindVariableNameByAddress(vad);
			}
			symtable.CreateName(Convert.ToString(vad,8),tmp,"авто","");	// CreateName reads the address as octal
		}
		//-------------------------

		private void CloseList()
		{
			// Unhooking the handler keeps later programmatic selection changes from writing into
			// the text box.
			liston=false;
			listBoxC.Visible=false;
			listBoxC.SelectedIndexChanged-=new EventHandler(listBoxC_SelectedIndexChanged);
		}
		//-------------------------

		private void ActivateList(TextBox t)
		{
			// Row text edits never show a list, and a call while the list is open closes it.
			if((string)textBoxC.Tag=="T") return;

			if(!liston) {
				liston=true;

				listBoxC.Location=t.Location;
				listBoxC.Text=t.Text;

				// The height is one row more than the item count, capped at 7 rows, so 3 items
				// give 4 rows.
				int ic=listBoxC.Items .Count +1;
				if(ic>7) ic=7;
				int ht=ic*listBoxC.ItemHeight;
				listBoxC.Height=ht;
				// The list opens above the text box when there is not room below it within the
				// grid, allowing a 20-pixel margin; otherwise it opens just under the box.
				if(t.Top> dataGrid1.Height-ht-t.Height-20) {
					listBoxC.Top=t.Top-ht;
				}
				else {
					listBoxC.Top=listBoxC.Top+t.Height+1;	
				}	
				string s="";
				int i=-1;

				// For the address list, leading zeros are stripped from the text and it is
				// left-padded with spaces to five characters before searching.
				if(editmod && (string)textBoxC.Tag=="C") {
					s=t.Text.TrimStart(new char[]{'0'});
					i=listBoxC.FindString(s.PadLeft(5,' '));
					if(i>-1) listBoxC.SelectedIndex=i;
				}
				else {
					s=t.Text.Trim();
					i=listBoxC.FindString(s);
					if(i>-1) listBoxC.SelectedIndex=i;
				}

				listBoxC.Visible=true;
				// Removing before adding keeps exactly one subscription, since removing a handler
				// that is not attached does nothing.
				listBoxC.SelectedIndexChanged-=new EventHandler(listBoxC_SelectedIndexChanged);
				listBoxC.SelectedIndexChanged+=new EventHandler(listBoxC_SelectedIndexChanged);
				reg.Height+=listBoxC.Height;
				
			}
			else {
				CloseList();
			}
		}
		//-------------------------

		private void listBoxC_SelectedIndexChanged(object sender, EventArgs e)
		{
			// A pick closes the list and sets modified, so the value is committed on Return or at
			// the next cell selection.
			listBoxC.Visible=false;
			listBoxC.SelectedIndexChanged-=new EventHandler(listBoxC_SelectedIndexChanged);
			// For symbols the display column is read directly, and in address edit mode the
			// Address integer is shown in octal, so 100 becomes "144"; group and message lists use
			// their id value.
			if(listBoxC.DataSource==dv) {
				string it;
				if(editmod) {
					it=Convert.ToString( (int)dv[listBoxC.SelectedIndex][listBoxC.DisplayMember],8);
				}
				else {
					it=dv[listBoxC.SelectedIndex][listBoxC.DisplayMember].ToString();
				}
				textBoxC.Text=it;
			}
			else textBoxC.Text=listBoxC.SelectedValue.ToString();
			textBoxC.Refresh();
			modified=true;
			return;
		}
		//-------------------------

		bool liston=false;
		private void textBoxC_MouseDown(object sender, MouseEventArgs e)
		{
			string tag=(string)textBoxC.Tag;
			// A list is offered for the C field, and for S, D or R only when their type letter is
			// M, G or S; N, T and L edits never get one.
			bool isEnum=(
				tag!= "N" &&
				tag!= "T" &&
				tag!= "L" &&
				!(tag=="S" && !(stype=="M" || stype=="G" || stype=="S")) &&
				!(tag=="D" && !(dtype=="M" || dtype=="G" || dtype=="S")) &&
				!(tag=="R" && !(rtype=="M" || rtype=="G" || rtype=="S")));

			if(isEnum) {
				string tt="";
				switch(tag) {
					case "S":
						tt=stype;
						break;
					case "D":
						tt=dtype;
						break;
					case "R":
						tt=rtype;
						break;
					default:
						break;
				}

				listBoxC.DataBindings.Clear();
				// Type G lists groups, S lists messages, and anything else lists symbols by name
				// or, for C in address edit mode, by address.
				switch(tt) {
					case "G":
						listBoxC.DataSource=grpv;
						listBoxC.DisplayMember="name";
						listBoxC.ValueMember="id";
						break;
					case "S":
						listBoxC.DataSource=mesv;
						listBoxC.DisplayMember="name";	// Messages.cs names the column "name"
						listBoxC.ValueMember="id";
						break;
					default:
						listBoxC.DataSource=dv;
						if(editmod && tag=="C") {
							listBoxC.DisplayMember="Address";
							listBoxC.ValueMember="ID";
						}
						else {
							listBoxC.DisplayMember="Name";
							listBoxC.ValueMember="ID";
						}
						break;
				}
				ActivateList(textBoxC);
			}
			else
				CloseList();
		}
		//-------------------------

		private void textBoxC_KeyUp(object sender, KeyEventArgs e)
		{
			// Typing keeps the list open and moves its selection to the first entry starting with
			// the text; the handler is detached meanwhile, so this does not count as a pick.
			if(!liston) ActivateList(this.textBoxC);
			int ibx=listBoxC.FindString(textBoxC.Text);
			if(ibx>-1) {
				listBoxC.SelectedIndexChanged-=new EventHandler(listBoxC_SelectedIndexChanged);
				listBoxC.SetSelected(ibx,true);
				listBoxC.SelectedIndexChanged+=new EventHandler(listBoxC_SelectedIndexChanged);
			}
		}
		//-------------------------

		private void textBoxC_KeyDown(object sender, KeyEventArgs e)
		{
			// Escape closes without reading the text box, so the typed value is dropped; Return
			// commits first and then closes; any other key marks the field modified and the
			// document changed.
			if(e.KeyCode==Keys.Escape) {
				StopEditing();
				return;
			}
			if(e.KeyCode==Keys.Return) {
				readparameters();
				StopEditing();
				return;
			}
			modified=true;
			editor.DocumentChanged();
		}
		//-------------------------
			
		private void dataGrid1_Click(object sender, EventArgs ea)
		{
			// Ignored when several elements are selected; rows past the end of the view,
			// unreadable cells and cells whose text starts with "%00" are ignored too.
			if(editor.multisel>1) return;
			editmod=editor.editmod;
			Point pt=dataGrid1.PointToClient(Cursor.Position);
			DataGrid.HitTestInfo hi=dataGrid1.HitTest(pt.X,pt.Y);
			if(hi.Type!=DataGrid.HitTestType.Cell)  return;

			int clrow=dataGrid1.HitTest(pt.X,pt.Y).Row;
			int clcol=dataGrid1.HitTest(pt.X,pt.Y).Column;

			LadColumn dgc=(LadColumn)dataGrid1.TableStyles["Lad"].GridColumnStyles[clcol];

			DataView drview=(DataView)dataGrid1.DataSource;
			if(clrow>drview.Count-1) return;
			string txt;
			try {
				txt=(string)drview[clrow]["i"+clcol];
				if(txt.StartsWith("%00")) return;
			}
			catch {
				return;
			}
			Rectangle rct=dataGrid1.GetCellBounds(clrow,clcol);
			par=rct;
			reg=rct;
			// Select first so the rectangles exist, then treat the same point as a click on a
			// field.
			this.SetSelData(clrow,clcol,dgc.LType(),par);
			Point ptt=ladvw.Location;
			ptt.X=pt.X;
			ptt.Y=pt.Y;
			EditClick(ptt);
		}
		//-------------------------
		public void EditLadParameters(Point e,MouseButtons button)
		{
			// Public entry taking grid coordinates, with the same steps as dataGrid1_Click but
			// without the "%00" check. A right click also shows a menu that opens the symbol
			// table, and the editor then opens as for a left click.
			if(editor.multisel>1) return;
			editmod=editor.editmod;
			DataGrid.HitTestInfo hi=dataGrid1.HitTest(e.X,e.Y);

			if(hi.Type!=DataGrid.HitTestType.Cell)  return;

			int clrow=dataGrid1.HitTest(e.X,e.Y).Row;
			int clcol=dataGrid1.HitTest(e.X,e.Y).Column;

			// Kept in DGC for menuItem1_Click.
			DGC=(LadColumn)dataGrid1.TableStyles["Lad"].GridColumnStyles[clcol];
			DataView drview=(DataView)dataGrid1.DataSource;
			if(clrow>drview.Count-1) return;

			if (button==MouseButtons.Right ) {
				ContextMenu cm=new ContextMenu();
				MenuItem mi=new MenuItem("Таблица символов",new EventHandler(menuItem1_Click));
				cm.MenuItems.Add(mi);
				cm.Show(dataGrid1,e);
			}
			Rectangle rct=dataGrid1.GetCellBounds(clrow,clcol);
			par=rct;
			reg=rct;
			this.SetSelData(clrow,clcol,DGC.LType(),par);
			Point ptt=ladvw.Location;
			ptt.X=e.X;
			ptt.Y=e.Y;
			EditClick(ptt);
		}
		//-------------------------

		private void menuItem1_Click(object sender, EventArgs e)
		{
			// Takes the text between the first ":" and the first ";" of the column's text box, so
			// "%31 C:T1;N:10;" gives "T1"; nothing is done when that span is empty or reversed.
			int ix=DGC.TextBox.Text.IndexOf(":");
			int ie=DGC.TextBox.Text.IndexOf(";");
			int nc=ie-ix-1;
			if(nc<1) return;

			string name=DGC.TextBox.Text.Substring(ix+1,nc);

			symtable.dvs.Sort="Name";
			symtable.dataGrid1.DataSource=symtable.dvs;
			int n=symtable.dvs.Find(name);

			symtable.Show (fregatInst.dockPanel);
			// An unknown name falls back to row 1.
			if(n<0)  n=1;
			symtable.dataGrid1.BeginEdit(symtable.dataGrid1.TableStyles[0].GridColumnStyles[2],
				n);
			symtable.dataGrid1.Select(n);
			symtable.dataGrid1_Click(sender,e);
		}
		//-------------------------


		private void dataGrid1_Scroll(object sender, EventArgs e)
		{
			StopEditing();
			return;
		}
		//-------------------------

		private void dataGrid1_Resize(object sender, EventArgs e)
		{
			this.StopEditing();
			return;
		}
		//-------------------------

		private void dataGrid1_MouseMove(object sender, MouseEventArgs e)
		{
			DataGrid.HitTestInfo hi=dataGrid1.HitTest(e.X,e.Y);

			int clrow=dataGrid1.HitTest(e.X,e.Y).Row;
			int clcol=dataGrid1.HitTest(e.X,e.Y).Column;
			// Moving onto a part of the grid with no row or column commits the open field and
			// closes the editor.
			if(clrow==-1 || clcol==-1) {
				readparameters();
				StopEditing();
			}
		}
		//-------------------------

		private void dataGrid1_MouseLeave(object sender, EventArgs e)
		{
			Point pt=dataGrid1.PointToClient(Cursor.Position);
			// Only leaving past the right or bottom edge closes the editor, and it does not
			// commit.
			if(pt.X> dataGrid1.Width || pt.Y>dataGrid1.Height) StopEditing();
		}
		//-------------------------

		private void listBoxC_DrawItem(object sender, DrawItemEventArgs e)
		{
			// e.Index is -1 when there is no item to draw.
			if(e.Index<0) return;
			e.DrawBackground();
			Brush br=Brushes.Black;
			// The selected item is drawn in orange.

			if(e.Index==listBoxC.SelectedIndex) {
				br=Brushes.Orange;
			}
			string s=listBoxC.Items[e.Index].ToString();
			// Each list source is a DataView, so the row is read from the view by index; in
			// address edit mode addresses are drawn in octal.
			DataView dv=(DataView)listBoxC.DataSource;
			if(listBoxC.DisplayMember=="Address" && editmod ) {
				s=Convert.ToString((int)dv[e.Index][listBoxC.DisplayMember],8);
			} else {
				s=dv[e.Index][listBoxC.DisplayMember].ToString();
			}
			
			e.Graphics.DrawString(s,e.Font,br,e.Bounds,StringFormat.GenericDefault);
			e.DrawFocusRectangle();
		}
	}
}
