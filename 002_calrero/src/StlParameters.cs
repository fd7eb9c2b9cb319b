/*
 * Edits one row of an STL program grid through an overlay placed over the row's cells. A grid
 * click calls SetSelData, which splits the row's parameter column into the pc/pn/ps/pd/pr fields,
 * picks which operand slots the mnemonic uses and paints them on the ladvw label. Clicking a slot
 * moves the shared text box onto it, and clicking the box can open a drop-down of symbols, labels
 * or opcodes. Return, the "!" label or a click on another slot copies the text back, creates any
 * new symbols and rewrites the row. StopEditing hides everything; a scroll, a resize or the
 * pointer nearing the grid edge also calls it, because the overlay positions come from cell
 * bounds.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace calrero
{
	/// <summary>
	/// Summary description for StlParameters.
	/// </summary>
	///<exclude/>
	public class StlParameters
	{
		/// <summary>
		/// Cell bounds of the label, mnemonic and parameter columns of the selected row, in grid
		/// client coordinates.
		/// </summary>
		Rectangle lrect = Rectangle.Empty;//label
		Rectangle mrect = Rectangle.Empty;//command
		Rectangle prect = Rectangle.Empty;//command + additional parameters

		/// <summary>
		/// The slot rectangles below are empty when the current mnemonic doesn't use that slot, so
		/// IsEmpty also decides what ladtext writes and what ladvw_Paint draws.
		/// </summary>
		Rectangle integralrect = Rectangle.Empty;//consolidated rectangle
		Rectangle crect = Rectangle.Empty;//operand
		Rectangle nrect = Rectangle.Empty;//number
		Rectangle srect = Rectangle.Empty;//source
		Rectangle drect = Rectangle.Empty;//destination
		Rectangle rrect = Rectangle.Empty;//range

		/// <summary>
		/// par keeps the clicked cell; reg starts as the same cell, grows by the list height when
		/// the drop-down opens, and is reset to par by StopEditing.
		/// </summary>
		Rectangle par = Rectangle.Empty;//passive cell rectangle
		Rectangle reg = Rectangle.Empty;//active cell rectangle

		string sparam = "";
		string dparam = "";
		string rparam = "";

		string stype = "";
		string dtype = "";
		string rtype = "";

		/// <summary>
		/// Row, circuit and block of the row being edited; circuit and block limit the jump-label
		/// list.
		/// </summary>
		int selrow = 0;
		int circuit = 0;
		int block = 0;
		public int integralwidth = 0;
		string origtxt="";

		DataGrid dataGrid1;
		DataSet dataset;
		/// <summary>
		/// A table's DefaultView is one shared instance, so the Sort set on it for FON also applies
		/// to every other user of this view.
		/// </summary>
		DataView dw=Fregat.dFunctions.Tables["Functions"].DefaultView;

		//controls
		protected ListBox listBoxC = new ListBox();
		/// <summary>
		/// Largest number of rows the drop-down shows before it scrolls.
		/// </summary>
		protected int listsize = 7;
		protected TextBox textBoxC = new KeyTextBox();
		protected Label apply = new Label();
		protected Label ladvw = new Label();

		int lType;
		/// <summary>
		/// Same-block, same-circuit labels that jump operands offer.
		/// </summary>
		DataView dl;//label list
		DataView dv;//symbol list
		DataView dm;//opcodes

		//parameter values
		protected string pc = "";
		protected string pn = "";
		protected string ps = "";
		protected string pd = "";
		protected string pr = "";
		protected string pl = "";
		protected string pm = "";
		/// <summary>
		/// One character per output bit of the function; FastVarCreate makes one indexed symbol per
		/// character.
		/// </summary>
		protected string funcbits = "";
		protected string funcinp = "";
		protected string funcout = "";
		protected string funcname = "";

		/// <summary>
		/// Index that Opcodes.OpIndex gives the mnemonic; -1 when nothing is being edited.
		/// </summary>
		int opcode;
		StlEditor editor;

		Opcodes opcodes = new Opcodes();
		ToolTip sdrtooltip = new System.Windows.Forms.ToolTip();

		/// <summary>
		/// The overlay controls are added to the grid's own Controls, so their coordinates match
		/// GetCellBounds and no translation is needed anywhere in the class.
		/// </summary>
		public StlParameters(DataGrid dg, DataSet ds, StlEditor ed)
		{
			dataGrid1 = dg;
			dataset = ds;
			editor = ed;

			//layout
			listBoxC.BorderStyle = BorderStyle.FixedSingle;
			listBoxC.Visible = false;

			textBoxC.BorderStyle = BorderStyle.FixedSingle;
			textBoxC.BackColor = Color.WhiteSmoke;
			textBoxC.ForeColor = Color.Black;
			textBoxC.Height = 15;
			textBoxC.Width = 64;
			textBoxC.Multiline = true;
			textBoxC.Visible = false;

			apply.Size = new Size(12,12);
			apply.Text = "!";
			apply.BackColor=Color.WhiteSmoke;
			apply.Visible = false;

			ladvw.Visible = false;
			ladvw.BackColor = dataGrid1.BackColor;
			ladvw.BorderStyle = BorderStyle.None;

			dataGrid1.Controls.Add(ladvw);
			dataGrid1.Controls.Add(listBoxC);
			dataGrid1.Controls.Add(textBoxC);
			dataGrid1.Controls.Add(apply);

			//data sources for controls
			dl = new DataView(((DataView)dataGrid1.DataSource).Table);
			// dl is a separate view on the grid's table, so the row filter SetSelData sets on it
			// doesn't filter the grid's own rows.
			dv = dataset.Tables["SymbolTable"].DefaultView;
			listBoxC.DataSource = dv;
			listBoxC.DisplayMember = "Name";

			dm = new DataView(dataset.Tables["Opcodes"]);
			// Keeps only rows whose mnemonic is non-empty for the opcode drop-down.
			dm.RowFilter = "Mnemonic > ''";

			//event handling for grid, ladvw, buttons
			dataGrid1.Click += new System.EventHandler(dataGrid1_Click);
			// Scroll and resize stop editing because the overlay rectangles are fixed cell bounds
			// that would no longer line up.
			dataGrid1.Resize += new System.EventHandler(dataGrid1_Resize);
			dataGrid1.Scroll += new System.EventHandler(dataGrid1_Scroll);
			dataGrid1.MouseMove += new System.Windows.Forms.MouseEventHandler(dataGrid1_MouseMove);

			ladvw.Paint += new System.Windows.Forms.PaintEventHandler(ladvw_Paint);
			ladvw.MouseDown += new System.Windows.Forms.MouseEventHandler(ladvw_MouseDown);
			apply.Click += new System.EventHandler(apply_Click);

			//event handling for active cell item
			textBoxC.MouseDown += new System.Windows.Forms.MouseEventHandler(textBoxC_MouseDown);
			textBoxC.Enter += new System.EventHandler(textBoxC_Enter);
			textBoxC.Leave += new System.EventHandler(textBoxC_Leave);
			textBoxC.KeyDown += new System.Windows.Forms.KeyEventHandler(textBoxC_KeyDown);

		}

		/// <summary>
		/// Slot rectangle over the whole row, for placing the text box in grid coordinates.
		/// </summary>
		Rectangle parrect(string param)
		{
			return parrect(param,integralrect);
		}

		/// <summary>
		/// Returns a slot's rectangle, offset from rect's location, so the same layout serves the
		/// grid (integralrect) and ladvw's own surface (origin 0,0). Slots after the mnemonic sit
		/// at fixed steps: with a label 80 wide and a mnemonic 60 wide, C starts at +140, N at
		/// +204, S at +268, D at +334 and R at +396. An unknown key gives Rectangle.Empty.
		/// </summary>
		Rectangle parrect(string param, Rectangle rect)
		{
			// Default size 62x15; only L, M and P change the width.
			Rectangle r = new Rectangle(lrect.X,0,62,15);
			r.Location = rect.Location;
			switch (param)
			{
				case "L":
					r.Width= lrect.Width-2;
					break;
				case "M":
					r.X+= lrect.Width;
					r.Width = mrect.Width-2;
					break;
				case "P":
					r.X+= lrect.Width+mrect.Width;
					r.Width = prect.Width;
					break;
				case "C":
					r.X+= lrect.Width+mrect.Width;
					break;
				case "N":
					r.X+= lrect.Width+mrect.Width+64;
					break;
				case "S":
				case "1":
					r.X+= lrect.Width+mrect.Width+128;
					break;
				case "D":
				case "2":
					r.X+= lrect.Width+mrect.Width+194;
					break;
				case "R":
				case "3":
					r.X+= lrect.Width+mrect.Width+256;
					break;
				default:
					r = Rectangle.Empty;
					break;
			}
			return r;
		}

		/// <summary>
		/// Called on every cell click; lays out the overlay for the row or, for comment rows, opens
		/// a wide text box straight away.
		/// </summary>
		public void SetSelData(int row, int col)
		{
			selrow = row;
			// Only the label, mnemonic and parameter columns (2 to 4) are edited here.
			if(col < 2 || col >4)
			{
				StopEditing();
				return;
			}

			//block limits for labels
			DataView dt = (DataView)dataGrid1.DataSource;
			block = (int)dt[row]["Block"];
			circuit = (int)dt[row]["Circuit"];
			// Only rows with a non-negative Number and a non-empty Label of the same block and
			// circuit become jump targets.
			dl.RowFilter = "Block = " + block.ToString() + " AND Circuit = " + circuit
				+ " AND Number > -1 AND Label > ''";
			lrect = dataGrid1.GetCellBounds(row,2);
			mrect = dataGrid1.GetCellBounds(row,3);
			prect = dataGrid1.GetCellBounds(row,4);

			string ltype;
			// The mnemonic is read from column 3 whatever column was clicked.
			string mtype = (string)dataGrid1[row,col];
			string mtext="";
			if(col==3)
				mtext=mtype;
			else
				mtext = (string)dataGrid1[row, 3];
			//clear text box
			textBoxC.Visible = false;
			listBoxC.Visible = false;
			textBoxC.Text="";
			textBoxC.Tag="";
			textBoxC.Width = 64;

			//clear extra parameter rects
			crect = Rectangle.Empty;
			nrect = Rectangle.Empty;
			srect = Rectangle.Empty;
			drect = Rectangle.Empty;
			rrect = Rectangle.Empty;

			//clear extra parameter data
			pc = "";
			pn = "";
			ps = "";
			pd = "";
			pr = "";
			pl = (string)dataGrid1[row,2];
			pm = mtext;

			//consolidated rectangle over all columns but the last
			int hdrwidth = dataGrid1.TableStyles["Stl"].RowHeaderWidth;
			// Sums every column width but the last one; this width spans the whole overlay and the
			// comment box.
			int colwidth = 0;
			int colcount = dataGrid1.TableStyles["Stl"].GridColumnStyles.Count;
			for(int k=0;k<colcount-1;k++)
				colwidth += dataGrid1.TableStyles["Stl"].GridColumnStyles[k].Width;
			integralwidth = colwidth;
			integralrect.Location = lrect.Location;
			integralrect.Size = lrect.Size;
			integralrect.Width = colwidth;

			//for comments
			if((int)dataGrid1[selrow, 0] < 0)
			{
				// A negative value in column 0 marks a comment row: its text is edited as a whole,
				// tagged "T", and readparameters writes it back to column 2 without touching the
				// parameters.
				StopEditing();
				textBoxC.Text = (string)dataGrid1[selrow,2];
				textBoxC.Tag="T";
				textBoxC.Bounds = dataGrid1.GetCellBounds(selrow, 2);

				// Starts right after the row header and spans the summed column width.
				textBoxC.Left = hdrwidth;
				textBoxC.Width = colwidth;
				textBoxC.BringToFront();
				textBoxC.SelectAll();
				textBoxC.Focus();
				textBoxC.Visible = true;
				apply.Top = textBoxC.Top + textBoxC.Height+2;
				apply.Left = textBoxC.Left+2;
				apply.BackColor = Color.Pink;
				apply.Visible = true;
				apply.BringToFront();
				
				return;
			}
			
			
			// If the mnemonic lookup throws, the method returns before any slot is laid out or
			// SetVisibility runs.
			opcode = -1;
			try
			{
				opcode = opcodes.OpIndex(mtext);
			}
			catch
			{
				return;
			}

			//read dgrid parameter data
			string r = (string)dataGrid1[row,4];
			if(r.Length > 0)
			{
				// Matches "type:data;" pairs: "C:X1;N:5;" gives pc "X1" and pn "5". A pair with no
				// data, such as "C:;", doesn't match, so an empty value written by ladtext reads
				// back as empty.
				Regex reg1 = new Regex("(?<type>\\w+):(?<data>[^;]+);");
				MatchCollection mc = reg1.Matches(r);

				for(int i=0;i<mc.Count;i++)
				{
					switch(mc[i].Groups["type"].Value)
						{
						case "C": pc = mc[i].Groups["data"].Value; break;
						case "N": pn = mc[i].Groups["data"].Value; break;
						// F fills the same field as N; when both are present, the later pair wins.
						case "F": pn = mc[i].Groups["data"].Value; break;
						case "S": ps = mc[i].Groups["data"].Value; break;
						case "D": pd = mc[i].Groups["data"].Value; break;
						case "R": pr = mc[i].Groups["data"].Value; break;
						default: break;
					}
				}
			}

			// An empty count or function number is shown and written as "0".
			if (pn == "") pn = "0";

			//determine if special parameters are used
			//set text boxes, lists
			stype = rtype = dtype = ltype = "";
			// Decides which slots this mnemonic uses; a slot left empty is neither drawn nor
			// written. NOP, SKP and HLT get no slots, and every unlisted mnemonic gets only C.
			switch (mtext)
			{
				case "NOP":
				case "SKP":
				case "HLT":
					break;

				case "YON":
					funcbits = "";
					crect = parrect("C");
					break;

				case "CTR":
				case "TIM":
					// A single ">" gives timer and counter operands one indexed symbol in
					// FastVarCreate.
					funcbits = ">";
					nrect = parrect("N");
					crect = parrect("C");
					break;
		
				
				case "JMY":
				case "JMN":
				case "JMP":
					crect = parrect("C");
					break;

				case "FON":
					nrect = parrect("N");
					crect = parrect("C");
					// Function rows are looked up by their number N; the Outbits and the three
					// parameter descriptors of the found row set funcbits and the S, D and R
					// slots.
					dw.Sort = "Fn";
					
					int fn;
					int r1 = int.TryParse(pn, out fn) ? dw.Find(fn) : -1;	// an N that is no number names no function
					if(r1>-1)
					{
						funcbits = (string)dw[r1]["Outbits"];
						
						ltype = (string)dw[r1]["Inparams0"];
							SetParamDescription(ltype, "Входной");
						ltype = (string)dw[r1]["Inparams1"];
							SetParamDescription(ltype, "Входной");
						ltype = (string)dw[r1]["Outparams0"];
							SetParamDescription(ltype, "Выходной");
						funcname = (string)dw[r1]["Name"];
					}
					break;
				default:
					crect = parrect("C");
					break;
			}
			SetVisibility(integralrect);
			
		}

		/// <summary>
		/// Reads a descriptor such as "SM": the first letter picks the S, D or R slot and the
		/// second picks the value kind, stored in stype, dtype or rtype and shown in the slot's
		/// tooltip. With "SM", stype is "M" and the S box offers the symbol list.
		/// </summary>
		private void SetParamDescription(string f, string iotype)
		{
			string vartype = iotype + " параметр.";
			string valuedescr = "";
			string bits = "";
			
			// A descriptor of a single letter opens the slot with only the input/output caption
			// and no value kind; an empty one opens nothing.
			if (f.Length==2)
			{
				bits = f.Substring(1,1);
				switch(bits)
				{
					case "M":
						valuedescr = "Символическое имя области памяти (типы I,F,M - в зависимости от типа команды).";
						break;
					case "O":
						valuedescr = "Число в восьмеричной системе.";
						break;
					case "D":
						valuedescr = "Число в десятичной системе 5 знаков.";
						break;
					case "B":
						valuedescr="Число в десятичной системе 4 знака.";
						break;
				}
				vartype = vartype + "\n\r" + valuedescr;
			}
			
			if (f.Length>0)
			{
				switch (f.Substring(0,1))
				{
					case "S":
						srect = parrect("S");
						sparam = vartype;
						stype = bits;
						break;
					case "D":
						drect = parrect("D");
						dparam=vartype;
						dtype = bits;
						break;
					case "R":
						rrect = parrect("R");
						rparam=vartype;
						rtype = bits;
						break;
				}
			}

		}

		/// <summary>
		/// Puts ladvw over rct and hides the editors; Refresh makes ladvw_Paint draw the slots at
		/// once.
		/// </summary>
		private void SetVisibility(Rectangle rct)
		{
			ladvw.Size = rct.Size;
			ladvw.Location = rct.Location;

			ladvw.Visible = true;
			textBoxC.Visible = false;
			listBoxC.Visible = false;

			// The text box and list are brought in front after ladvw so they cover it when shown.
			ladvw.BringToFront();
			textBoxC.BringToFront();
			listBoxC.BringToFront();

			ladvw.Refresh();
		}

		/// <summary>
		/// Turns a typed operand into a symbol name, adding it to the symbol table when absent. A
		/// prefix of !, ?, @ or : sets the type I, F, M or L and is stripped; with no prefix the
		/// whole text is the name and AddToSymbolTable stores it as type I.
		/// </summary>
		private string FastVarCreate(string var, int par )
		{
			// Single characters and empty text are returned unchanged, so they never create a
			// symbol.
			if (var.Length<2)
				return var;

			string vtype = var.Substring(0,1);
			DataView dv = new DataView(dataset.Tables["SymbolTable"]);
			dv.Sort = "Name";
			string srcname = var.Substring(1);
			string symtype = "";
			int IO;
			switch (vtype)
			{
				case "!":
					symtype = "I";
					break;
				case "?":
					symtype = "F";
					break;
				case "@":
					symtype = "M";
					break;
				case ":":
					symtype = "L";
					break;
				default:
					srcname = var;
					break;
			}
			
			IO = 1;
			dv.RowFilter = "";
			// Searches the whole symbol table, sorted by name; -1 means the name is new.
			int ind = dv.Find(srcname);
			if (ind==-1)
			{
				// New symbols get IO 1, or 2 when opcode is 30.
				if (opcode == 30) IO = 2;
				AddToSymbolTable(srcname, symtype, IO);
				//create n-texts for FON
				if (opcode>30 && par == 0)
				{
					// Only the C operand (par 0) of opcodes above 30 gets indexed symbols: "!X"
					// with funcbits ">" adds X and X[1].
					for(int i=0; i<funcbits.Length;i++)
					{
						AddToSymbolTable(srcname+"["+(i+1).ToString()+"]", symtype, IO);
					}
				}
			}
			else
			{
				// An existing symbol written with the ! prefix by an opcode above 29 has its IO
				// set to 2.
				if (opcode>29 && symtype == "I")
				{
					dv[ind]["IO"] = 2;
				}
			}
			return srcname;
		}

		private string FastVarCreate(string var)
		{
			return FastVarCreate(var,0);
		}

		/// <summary>
		/// Adds one symbol row; AcceptChanges marks it unchanged at once, so it doesn't show as an
		/// added row in the table's change tracking.
		/// </summary>
		private void AddToSymbolTable(string varnew, string vtype, int IOtype)
		{
			DataTable dt = dataset.Tables["SymbolTable"];
			DataRow dr = dt.NewRow();
			dr["Name"] = varnew;
			if (vtype=="") vtype = "I";
			dr["Type"] = vtype;
			dr["IO"] = IOtype;

			dt.Rows.Add(dr);
			dt.AcceptChanges();
		}

		/// <summary>
		/// Commits the slot fields to the selected row: operands become symbol names, then columns
		/// 2, 3 and 4 are overwritten and the drop-down closes.
		/// </summary>
		private void ApplyChanges()
		{
			// Comment rows are written directly by readparameters and have no slots.
			if ((string)textBoxC.Tag == "T")
				return;

			if (pm != "JMY" && pm != "JMN" && pm != "JMP")	// a jump's operand is a label, not a symbol
				pc = FastVarCreate(pc);
			// par 1 keeps S, D and R from creating indexed symbols.
			ps = FastVarCreate(ps,1);
			pd = FastVarCreate(pd,1);
			pr = FastVarCreate(pr,1);

			string s = ladtext(" ");

			dataGrid1[selrow, 2] = pl;
			dataGrid1[selrow, 3] = pm;
			dataGrid1[selrow, 4] = s;
			CloseList();
		}

		/// <summary>
		/// The text is read before StopEditing runs, because StopEditing clears the tag and slot
		/// rectangles that readparameters and ladtext depend on.
		/// </summary>
		private void apply_Click(object sender, System.EventArgs e)
		{
			readparameters();		
			StopEditing();			
		}

		/// <summary>
		/// Rebuilds the parameter column in C, N, S, D, R order from the slots in use, in the
		/// format SetSelData parses: with C and N in use, "C:X;N:5;".
		/// </summary>
		private string ladtext(string sel)
		{
			string pc_row = "";

			if (!crect.IsEmpty)
				pc_row += "C:" + pc + ";";
			if (!nrect.IsEmpty)
				pc_row += "N:" + pn + ";";
			if (!srect.IsEmpty)
				pc_row += "S:" + ps + ";";
			if (!drect.IsEmpty)
				pc_row += "D:" + pd + ";";
			if (!rrect.IsEmpty)
				pc_row += "R:" + pr + ";";
				
			return pc_row;
		}

		/// <summary>
		/// Draws the label, mnemonic and each used slot at the positions parrect gives relative to
		/// ladvw's own origin, so they line up with where the text box will open.
		/// </summary>
		private void ladvw_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics gr = e.Graphics;
			Brush b = Brushes.LightGray;
			Brush bw = Brushes.Black;
			Pen p = Pens.Black;
			Font f = dataGrid1.Font;
			Rectangle rt = ladvw.Bounds;
			rt.X = 0;
			rt.Y = 0;

			gr.FillRectangle(b,parrect("L",rt));
			gr.DrawString(pl, f, bw, parrect("L",rt));

			gr.FillRectangle(b,parrect("M",rt));
			gr.DrawString(pm, f, bw, parrect("M",rt));

			if (!crect.IsEmpty)
			{
				gr.FillRectangle(b,parrect("C",rt));
				gr.DrawString("C:" + pc +";",f,bw, parrect("C",rt));
			}

			if (!nrect.IsEmpty)
			{
				gr.FillRectangle(b,parrect("N",rt));
				gr.DrawString("N:" + pn +";",f,bw,parrect("N",rt));
			}

			if (!srect.IsEmpty)
			{
				gr.FillRectangle(b,parrect("S",rt));
				gr.DrawString("S:" + ps +";",f,bw,parrect("S",rt));
			}

			if (!drect.IsEmpty)
			{
				gr.FillRectangle(b,parrect("D",rt));
				gr.DrawString("D:" + pd +";",f,bw,parrect("D",rt));
			}

			if (!rrect.IsEmpty)
			{
				gr.FillRectangle(b,parrect("R",rt));
				gr.DrawString("R:" + pr +";", f,bw, parrect("R",rt));
			}
		}

		/// <summary>
		/// Copies the text box into the field named by its tag, then always calls ApplyChanges;
		/// with an empty tag no field changes but the row is still rewritten from the current
		/// fields.
		/// </summary>
		private void readparameters()
		{
			string s = textBoxC.Text;
			
			switch((string)textBoxC.Tag)
			{
				case "T":
					dataGrid1[selrow,2] = textBoxC.Text;
					break;
				case "L":
					pl=textBoxC.Text;
					break;
				case "M":
					pm = textBoxC.Text;
					break;
				case "C":
					pc = s;
					break;
				case "N":
					pn = s;
					break;
				case "S":
					ps = s;
					break;
				case "D":
					pd = s;
					break;
				case "R":
					pr = s;
					break;
			}
			ApplyChanges();
		}

		/// <summary>
		/// A click on a slot first saves the slot being edited, then moves the text box onto the
		/// clicked slot with its value and tooltip.
		/// </summary>
		private void ladvw_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			string re="";
			
			// Adds the click offset to ladvw's location to get grid coordinates, the space the
			// slot rectangles use.
			Point p= ladvw.Location;
			p.X += e.X;
			p.Y += e.Y;

			textBoxC.Visible = false;

			CloseList();

			//read text from textbox
			readparameters();
			
			// The checks run in order, so if rectangles overlap, the last slot that contains the
			// point gets the text box.
			if (lrect.Contains(p.X,p.Y))
			{
				textBoxC.Tag = "L";
				textBoxC.Bounds = parrect("L");
				textBoxC.Text = pl;
				textBoxC.Visible = true;
				sdrtooltip.SetToolTip(textBoxC,"Метка перехода");
			}

			if (mrect.Contains(p.X,p.Y))
			{
				textBoxC.Tag = "M";
				textBoxC.Bounds = parrect("M");
				textBoxC.Text = pm;
				textBoxC.Visible = true;
				sdrtooltip.SetToolTip(textBoxC,"Мнемоническое имя команды");
			}

			if (crect.Contains(p.X,p.Y))
			{
				textBoxC.Tag = "C";
				textBoxC.Bounds = parrect("C");
				textBoxC.Text = pc;
				textBoxC.Visible = true;
				switch (pm)
				{
					case "JMY":
					case "JMN":
					case "JMP":
						re = "Метка перехода";
						break;
					case "TIM":
					case "CTR":
					case "FON":
						re = "Символическое имя области ввода-вывода (тип F)";
						break;
					default:
						re = "Символическое имя области ввода-вывода (типы I,F)";
						break;
				}
				sdrtooltip.SetToolTip(textBoxC,re);
			}

			if (nrect.Contains(p.X,p.Y))
			{
				textBoxC.Tag = "N";
				textBoxC.Bounds = parrect("N");
				textBoxC.Text = pn;
				textBoxC.Visible = true;
				switch(pm)
				{
					case "TIM":
						re = "Время счета таймера в тактах 100 мс\n\rДесятичное число 2 знака.";
						break;
					case "CTR":
						re = "Количество сканов счетчика\n\rДесятичное число 2 знака.";
						break;
					case "FON":
						re = "Номер функциональной команды";
						break;
					default:
						re ="";
						break;
				}
				sdrtooltip.SetToolTip(textBoxC,re);
			}

			if (srect.Contains(p.X,p.Y))
			{
				textBoxC.Tag = "S";
				textBoxC.Bounds = parrect("S");
				textBoxC.Text = ps;
				textBoxC.Visible = true;
				sdrtooltip.SetToolTip(textBoxC,sparam);
			}
		
			if (drect.Contains(p.X,p.Y))
			{
				textBoxC.Tag = "D";
				textBoxC.Bounds = parrect("D");
				textBoxC.Text = pd;
				textBoxC.Visible = true;
				sdrtooltip.SetToolTip(textBoxC,dparam);
			}

			if (rrect.Contains(p.X,p.Y))
			{
				textBoxC.Tag = "R";
				textBoxC.Bounds = parrect("R");
				textBoxC.Text = pr;
				textBoxC.Visible = true;
				sdrtooltip.SetToolTip(textBoxC,rparam);
			}

			if (textBoxC.Visible) 
			{
				textBoxC.BringToFront();
			}
		}

		

		/// <summary>
		/// Ends editing without saving; anything not yet committed in the text box is lost. lrect
		/// is left set.
		/// </summary>
		public void StopEditing()
		{
			textBoxC.Tag = "";
			apply.Visible = false;
			ladvw.Visible = false;
			textBoxC.Visible = false;
			listBoxC.Visible = false;
			crect = Rectangle.Empty;
			nrect = Rectangle.Empty;
			srect = Rectangle.Empty;
			drect = Rectangle.Empty;
			rrect = Rectangle.Empty;
			prect = Rectangle.Empty;
			mrect=Rectangle.Empty;
			reg = par;
		}

		/// <summary>
		/// True while the drop-down is open; ActivateList uses it to toggle.
		/// </summary>
		bool liston = false;
		private void CloseList()
		{
			liston = false;
			listBoxC.Visible = false;
			// Removing a handler that isn't attached does nothing, so calling this twice does no
			// harm.
			listBoxC.SelectedIndexChanged-=new System.EventHandler(listBoxC_SelectedIndexChanged);
		}

		/// <summary>
		/// Opens the drop-down under the text box, or closes it if it is open.
		/// </summary>
		private void ActivateList(TextBox t)
		{
			if (!liston)
			{
				liston = true;
				listBoxC.Location = t.Location;
				listBoxC.Text = t.Text;
				// One row more than the item count, capped at listsize: 3 items with 13-pixel rows
				// give 52 pixels, 20 items give 7 rows, 91 pixels.
				int i = listBoxC.Items.Count+1;
				if(i >listsize) i = listsize;
				int j = i*listBoxC.ItemHeight;
				listBoxC.Height = j;
				// Opens above the box when it would come within 20 pixels of the grid's bottom
				// edge; otherwise it goes just under the box.
				if (t.Top > dataGrid1.Height-j-t.Height-20)
				{
					listBoxC.Top = t.Top-j;
				}
				else
				{
					listBoxC.Top = listBoxC.Top+t.Height+1;
				}
				// Mnemonics choose from opcodes, jump operands from labels, and everything else
				// from the symbol table.
				if ((string)textBoxC.Tag == "M")
				{
					listBoxC.DataSource = dm;
					listBoxC.DisplayMember = "Mnemonic";
				}
				else
					if ((string)textBoxC.Tag == "C")
					{
						if (pm == "JMY" || pm == "JMN" || pm =="JMP")
						{
							listBoxC.DataSource = dl;
							listBoxC.DisplayMember = "Label";
						}
						else
						{
							listBoxC.DataSource = dv;
							listBoxC.DisplayMember = "Name";
						}
					}
					else
					{
						listBoxC.DataSource = dv;
						listBoxC.DisplayMember = "Name";
					}
				listBoxC.Visible = true;
				listBoxC.SelectedIndexChanged+=new System.EventHandler(listBoxC_SelectedIndexChanged);
				reg.Height+=listBoxC.Height;
			}
			else
			{
				CloseList();
			}
		}
		
		/// <summary>
		/// Fills the box with the chosen item; it is saved only by Return, the "!" label or a click
		/// on another slot.
		/// </summary>
		private void listBoxC_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			listBoxC.Visible = false;
			listBoxC.SelectedIndexChanged-=new System.EventHandler(listBoxC_SelectedIndexChanged);
			textBoxC.Text = listBoxC.Text;
			textBoxC.Refresh();
		}
		
		private void textBoxC_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			bool showlist;
			// Count, comment and label boxes never open a list; S, D and R open one only for
			// memory-name (M) values; M and C always do.
			switch((string)textBoxC.Tag)
			{
				case "N":
				case "T":
				case "L":
					showlist=false;
					break;
				case "S":
					showlist = (stype == "M");
					break;
				case "D":
					showlist = (dtype == "M");
					break;
				case "R":
					showlist = (rtype == "M");
					break;
				default:
					showlist = true;
					break;
			}
				
			if (showlist)
			{
				ActivateList(textBoxC);
			}
			else
				CloseList();


		}

		private void textBoxC_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == System.Windows.Forms.Keys.Escape)
			{
				// Escape puts back the text from when the box got focus and closes without reading
				// it; slots committed earlier stay in the row.
				textBoxC.Text = origtxt;
				StopEditing();
			}

			// Return commits the box before StopEditing clears its tag.
			if(e.KeyCode == System.Windows.Forms.Keys.Return)
			{
				readparameters();
				StopEditing();
			}
		}

		private void textBoxC_Enter(object sender, System.EventArgs e)
		{
			origtxt = textBoxC.Text;
		}

		/// <summary>
		/// Reports a document change only if the text differs from when the box got focus.
		/// </summary>
		private void textBoxC_Leave(object sender, System.EventArgs e)
		{
			if (textBoxC.Text != origtxt )
				editor.DocumentChanged();
		}

		/// <summary>
		/// Clicks outside cells are ignored; a click on a cell (re)starts editing on its row.
		/// </summary>
		private void dataGrid1_Click(object sender, System.EventArgs ea)
		{
			Point p = dataGrid1.PointToClient(Control.MousePosition);
			DataGrid.HitTestInfo hti = dataGrid1.HitTest(p.X, p.Y);
			if (hti.Type != DataGrid.HitTestType.Cell)
				return;

			int selrow=dataGrid1.HitTest(p.X,p.Y).Row;
			int selcol = dataGrid1.HitTest(p.X,p.Y).Column;

			CommentBox cbStyle = (CommentBox)dataGrid1.TableStyles["Stl"].GridColumnStyles[selcol];

			DataView dv = (DataView)dataGrid1.DataSource;
			DataTable dt = dv.Table;

			// A row index past the view's rows, such as the grid's empty new row, only closes the
			// editor.
			if (selrow > dv.Count-1)
			{
				StopEditing();
			}
			else
			{
				Rectangle celfill = dataGrid1.GetCellBounds(selrow, selcol);
				par = celfill;
				reg = celfill;
				SetSelData(selrow, selcol);
			}
		}

		private void dataGrid1_Scroll(object sender, System.EventArgs e)
		{
			StopEditing();
		}

		private void dataGrid1_Resize(object sender, System.EventArgs e)
		{
			StopEditing();
		}

		private void dataGrid1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The inner rectangle leaves a 16-pixel band on each side: on a 400x300 grid it is
			// (16,16,368,268), and moving the pointer into the band closes the editor.
			Rectangle re = dataGrid1.ClientRectangle;
			re.X = re.X+16;
			re.Y = re.Y+16;
			re.Width = re.Width-32;
			re.Height = re.Height-32;
			if (!re.Contains(e.X,e.Y))
			{
				StopEditing();
			}
		}
	}
}
