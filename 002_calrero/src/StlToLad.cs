using System;
using System.Windows.Forms;
using System.Data;
using System.Collections;

namespace calrero
{
	public class StlToLad
	{
		public Editor editor;
		private DataTable dt;		// table to which the ladder circuits are written
		private DataTable st;		// table of the STL source
		private int blk;			// block number being processed
		private int circ;
		private int cStart, cCount;	// range of circuits to process

		private int maxlads = 64;

		private OutputWindow outw;
		private bool DBG = false;

		private DataTable l; 	// temp ladder table to write the circ to
		private DataTable s; 	// temp stl table to read from

		private DataView ladview;
		private DataView stlview;
		private string[] labels;
		private int szlabels = 0;
		private int[] ColHeight;

		public StlToLad(DataTable dtl, DataTable stl, int block, OutputWindow ow)
		{
			dt = dtl;
			st = stl;
			blk = block;
			outw = ow;
			// clear the ladder that matches the block
			ladview = new DataView(dt);
			ladview.RowFilter = "Block=" + blk.ToString();
			ladview.Sort = "Block,Circuit,Number";
			while (ladview.Count > 0) { 
				ladview.Delete(0);
			}
		}

		public int Conversion( StatusBarPanel sbp)
		{
			cStart = 0;   
			cCount = 1; 
			l = dt.Clone();
			s = st;
			stlview = new DataView(s);
			stlview.RowFilter = "Block=" + blk.ToString() ;
			stlview.Sort = "Block,Circuit,Number";

			cCount = -1;	// a block with no source rows has no circuit: the ladder stays empty
			if (stlview.Count > 0)
			{
				DataRowView drv = stlview[stlview.Count - 1];
				cCount = (int) drv["Circuit"];
			}
			ladview = new DataView(l);

			ArrayList JMPs = new ArrayList();

			ColHeight = new int[maxlads];
			int maxcol = 12;	// for scrolling

			for (int i=cStart;i<=cCount;i++) 
			{
				circ = i;  // circuit being processed
				sbp.Text = "Stl->Lad, Цепь " + i.ToString() + " из " + cCount.ToString();
				if (DBG) outw.WriteLine(sbp.Text);
				l.Clear();  
				JMPs.Clear();
				string lab = "";
				for (int k=0;k<maxlads;k++) ColHeight[k] = 0;
				// store the label of the stl
				stlview.RowFilter = "Block = " + blk.ToString() + "AND Circuit = " + i.ToString() + 
					" AND Number < 0";
				for (int j=0;j<stlview.Count;j++) {
					lab += ((string) stlview[j]["Label"]).TrimEnd(' ');
				}
				if (lab == "") 
					lab = "["+blk.ToString() + "," + i.ToString() +"]";
	
				// make a ladder row to store the label of the circuit
				dataTableAddRow(l, blk, i, -999);
				ladview.RowFilter = "Block = " + blk.ToString() + "AND Circuit = " + i.ToString() + 
					" AND Number = -999";
				ladview.Sort = "Block,Circuit ASC";
				ladview[0]["i0"] = lab;

				// do the body
				stlview.RowFilter = "Block = " + blk.ToString() + "AND Circuit = " + i.ToString() + 
					" AND Number > -1";
				stlview.Sort = "Block,Circuit,Number ASC";
				int lines = stlview.Count;
				if (DBG) outw.WriteLine("Тело цепи в " + stlview.Count.ToString() + " строках.");
				// make a ladder row to store the first of the circuit
				dataTableAddRow(l, blk, i, 0);
				ladview.RowFilter = "Block = " + blk.ToString() + "AND Circuit = " + i.ToString() + 
					" AND Number > -1";
				ladview.Sort = "Block,Circuit ASC";
                
				ladview[0]["Comment"] = "";
				ladview[0]["i0"] = "%05 ";
				for (int j=1;j<=maxlads;j++) {
					ladview[0]["i"+j.ToString()] = "%05 ";
				}
				int sRow = 0;	 // vertical start
				int endrow = 0;   // vertical end
				int horirow = 0;  // used in jumps
				int horistop = 1; // also used in jumps
				int col = 0; // 0 based current ladder line
				int row = 1; // 1 based current cell
				bool lastcommand = false;	// cross checking for command nest correctness  
				string error = "";		// error message
				bool erTest = false;	// condition triggered error
				labels = new string[200]; // holds jump destinations
				szlabels = 0;
				for (int j=0;j<stlview.Count;j++) {
					string mnemonic = ((string) stlview[j]["Mnemonic"]);
					if (lastcommand) {
						if (mnemonic == "TNO" || mnemonic == "TFO") {
						}
						else {
							if (mnemonic == "TNE" || mnemonic == "TFE") {
								lastcommand = false;
							} else {
								error = "### Неверная последовательность операторов Блок = " + this.blk.ToString() + "  Цепь = " + this.circ.ToString();
								erTest = true;
								MessageBox.Show(error,"Ошибка в цепи");
							}
						}
					}
					if (mnemonic == "TNO" || mnemonic == "TFO") lastcommand = true;
					string contact = ((string) stlview[j]["Contact"]);
					string cmt = ((string) stlview[j]["Comment"]);
					bool SaveData = false;   

					Resolving(mnemonic, JMPs, j, ref row, ref col, ref horistop, ref sRow, ref endrow, ref horirow); 

					if (col > ladview.Count-1) {
						for (int k=ladview.Count;k<=col;k++)
							dataTableAddRow(l, blk, i, k);
					}

					switch (mnemonic) {
						case "TNA":	
							ladview[col]["i"+row.ToString()] =
								"%20 " + contact + ";";
							string temp = (string) ladview[col]["i"+(row-1).ToString()];
							int typ = System.Convert.ToInt32(temp.Substring(1, 2),10);
							typ |= 4;
							ladview[col]["i"+(row-1).ToString()] = "%" + typ.ToString().PadLeft(2,'0') +
							temp.Substring(3);
							temp = (string) ladview[col]["i"+(row+1).ToString()];
							typ = System.Convert.ToInt32(temp.Substring(1, 2),10);
							typ |= 1;
							ladview[col]["i"+(row+1).ToString()] = "%" + typ.ToString().PadLeft(2,'0') +
								temp.Substring(3);
							ColHeight[row] = col;
							endrow = col;
							row+=2;
							break;
						case "TFA":	
							ladview[col]["i"+row.ToString()] =
								"%21 " + contact + ";";
							temp = (string) ladview[col]["i"+(row-1).ToString()];
							typ = System.Convert.ToInt32(temp.Substring(1, 2),10);
							typ |= 4;
							ladview[col]["i"+(row-1).ToString()] = "%" + typ.ToString().PadLeft(2,'0') +
								temp.Substring(3);
							temp = (string) ladview[col]["i"+(row+1).ToString()];
							typ = System.Convert.ToInt32(temp.Substring(1, 2),10);
							typ |= 1;
							ladview[col]["i"+(row+1).ToString()] = "%" + typ.ToString().PadLeft(2,'0') +
								temp.Substring(3);
							ColHeight[row] = col;
							endrow = col;
							row+=2;
							break;
						case "TNO":
							ladview[col]["i"+row.ToString()] =
								"%20 " + contact + ";";
							temp = (string) ladview[col]["i"+(row-1).ToString()];
							typ = System.Convert.ToInt32(temp.Substring(1, 2),10);
							typ |= 4;
							typ |= 8;
							if ((col)>endrow) typ |= 2;
							ladview[col]["i"+(row-1).ToString()] =
								"%" + typ.ToString().PadLeft(2,'0') +
								temp.Substring(3);
							temp = (string) ladview[col]["i"+(row+1).ToString()];
							typ = System.Convert.ToInt32(temp.Substring(1, 2),10);
							typ |= 1;
							typ |= 8;
							if ((col)>endrow) typ |= 2;
							ladview[col]["i"+(row+1).ToString()] = "%" + typ.ToString().PadLeft(2,'0') +
								temp.Substring(3);
							ColHeight[row] = col; // needed for resolving JMPS
							col++;
							break;
						case "TFO":
							ladview[col]["i"+row.ToString()] =
								"%21 " + contact + ";";
							temp = (string) ladview[col]["i"+(row-1).ToString()];
							typ = System.Convert.ToInt32(temp.Substring(1, 2),10);
							typ |= 4;
							typ |= 8;
							if ((col)>endrow) typ |= 2;
							ladview[col]["i"+(row-1).ToString()] =
								"%" + typ.ToString().PadLeft(2,'0') +
								temp.Substring(3);
							temp = (string) ladview[col]["i"+(row+1).ToString()];
							typ = System.Convert.ToInt32(temp.Substring(1, 2),10);
							typ |= 1;
							typ |= 8;
							if ((col)>endrow) typ |= 2;
							ladview[col]["i"+(row+1).ToString()] = "%" + typ.ToString().PadLeft(2,'0') +
								temp.Substring(3);
							ColHeight[row] = col; // needed for resolving JMPS
							col++;
							break;
						case "TNE":
							ladview[col]["i"+row.ToString()] =
								"%20 " + contact + ";";
							temp = (string) ladview[col]["i"+(row-1).ToString()];
							typ = System.Convert.ToInt32(temp.Substring(1, 2),10);
							typ |= 6;
							ladview[col]["i"+(row-1).ToString()] =
								"%" + typ.ToString().PadLeft(2,'0') +
								temp.Substring(3);
							temp = (string) ladview[col]["i"+(row+1).ToString()];
							typ = System.Convert.ToInt32(temp.Substring(1, 2),10);
							typ |= 3;
							ladview[col]["i"+(row+1).ToString()] = "%" + typ.ToString().PadLeft(2,'0') +
								temp.Substring(3);

							ColHeight[row] = col;
							horirow = col;
							col = endrow;
							row += 2; 
							break;
						case "TFE":
							ladview[col]["i"+row.ToString()] =
								"%21 " + contact + ";";
							temp = (string) ladview[col]["i"+(row-1).ToString()];
							typ = System.Convert.ToInt32(temp.Substring(1, 2),10);
							typ |= 6;
							ladview[col]["i"+(row-1).ToString()] =
								"%" + typ.ToString().PadLeft(2,'0') +
								temp.Substring(3);
							temp = (string) ladview[col]["i"+(row+1).ToString()];
							typ = System.Convert.ToInt32(temp.Substring(1, 2),10);
							typ |= 3;
							ladview[col]["i"+(row+1).ToString()] = "%" + typ.ToString().PadLeft(2,'0') +
								temp.Substring(3);

							ColHeight[row] = col;
							horirow = col;
							col = endrow;
							row += 2;
							break;
		                        
						case "JMN":
							horirow=endrow=col;	// save for parallel
							break;
						case "JMY":
							horirow=endrow=col;// save for parallel
							break;

						case "":	// a circuit with no output element ends here too
							SaveData = true;
							break;
						case "YON":
							ladview[0]["i"+maxlads.ToString()] =
								"%30 " + contact+ ";";
							ladview[0]["Data"] = cmt;
							SaveData = true;
							break;
						case "TIM":
							ladview[0]["i"+maxlads.ToString()] =
								"%31 " + contact+ ";";
							ladview[0]["Data"] = cmt;
							SaveData = true;
							break;
						case "CTR":
							ladview[0]["i"+maxlads.ToString()] =
								"%32 " + contact+ ";";
							ladview[0]["Data"] = cmt;
							SaveData = true;
							break;
						case "FON":
							ladview[0]["i"+maxlads.ToString()] =
								"%33 " + contact+ ";";
							ladview[0]["Data"] = cmt;
							SaveData = true;
							break;
						default:
							System.Windows.Forms.MessageBox.Show("Unknown op " + mnemonic +
								"  COP: " + stlview[j]["COP"]);
							SaveData = true;
							break;
					} 

					if (SaveData) {  // special case for non contact data
						if (maxcol < row+2) maxcol = row+2;  // track scroll requirements
						if (erTest) {
							ladview.RowFilter = "Block = " + blk.ToString() + "AND Circuit = " + i.ToString() + 
								" AND Number = -999";
							ladview.Sort = "Block,Circuit ASC";
							string a = (string)
								ladview[0]["i0"];
							ladview[0]["i0"] = error + a;
							ladview.RowFilter = "Block = " + blk.ToString() + "AND Circuit = " + i.ToString() + 
								" AND Number > -1";
							ladview.Sort = "Block,Circuit ASC";
						}
						for (int k=0;k<l.Rows.Count;k++) {
							DataRow newrow = dt.NewRow();
							newrow["Block"] = (int) l.Rows[k]["Block"];
							newrow["Circuit"] = (int) l.Rows[k]["Circuit"];
							newrow["Number"] = (int) l.Rows[k]["Number"];
							newrow["Data"] = (string) l.Rows[k]["Data"];
							newrow["Comment"] = (string) l.Rows[k]["Comment"];
							for (int m=0;m<=maxlads;m++) {
								newrow["i"+m.ToString()] = (string) l.Rows[k]["i"+m.ToString()];
							}
							dt.Rows.Add(newrow);
						}
						break; // circuit done 
					}
				}
			}
			sbp.Text = "Stl->Lad закончено. Цепей " + cCount.ToString();
			if (maxcol%2 == 0) maxcol++; // scroll must end on a	full col
			return maxcol; 

		}

		private void Resolving(string mnemonic, ArrayList a, int pos, 
			ref int col, ref int row, 
			ref int startcol, ref int startrow, 
			ref int orow, ref int endrow) 
			// a holds the pending jumps, pos is the stl code pos
			// col and row are the current position in the ladder w and h
			// startcol and startrow are the pos post preceding combo that jumps will build from
			// steal startrow to get current row for or operator
		{
			bool isJmn = (mnemonic == "JMN");
			bool isJump = isJmn || (mnemonic == "JMY");
			string mylab = "";
			string to = "";
			Dpoint fm = new Dpoint();

			if (isJump) {
				to = GetDestination((string)stlview[pos]["Contact"]);
				AddReference(to);
				fm.Jmpto = to;
				fm.Opcode = mnemonic;
				fm.Row = row;
				fm.Col = col;
				fm.sRow = startrow;
				fm.sCol = startcol;
				a.Add(fm);
				// Set up to resolve if possible
				mylab = (string)stlview[pos+1]["Label"];
				if (!Referred(mylab)) { // no one needs me
					if (isJmn) { // vertical from here to where we were
						LineVert(startrow, row, startcol, ladview);
						// continue from here
						startcol = col;
						startrow = row;
					} else { // forward is only one pos
						endrow = 0;
						int tempRowOne = row;   // save the height pos
						if (col > startcol) { // scan for a max height to put the line at
							for (int i=col;i>=startcol;i--) {
								if (ColHeight[i] > endrow) endrow = ColHeight[i];
							}
						} else {
							for (int i=col;i<=startcol;i++) {
								if (ColHeight[i] > endrow) endrow = ColHeight[i];
							}
						}	
						col = startcol;
						endrow++;  // starting row is bad here
						row = endrow;
						LineVert(tempRowOne, row, col, ladview);
					}
					return;
				}
			} else { // is a label
				mylab = (string)stlview[pos]["Label"];
				if (!Referred(mylab)) return; // is still just a label, keep going
			}
            
			// make a line back to the beginning of the current circuit
			int currentcol = col;
			int currentrow = row;
			int maxcol = 0; // always at least have room for input
			int earlycol = 999;
			int earlyrow = 999;	
			ArrayList temps = new ArrayList();
			for (int i=0;i<a.Count;i++) {
				Dpoint dp = (Dpoint) a[i];
				if (dp.Jmpto != mylab) continue;
				maxcol = Math.Max(maxcol,dp.Col);
				earlycol = Math.Min(earlycol,dp.sCol);
				earlyrow = Math.Min(earlyrow,dp.sRow);
				temps.Add(dp);
			}
			if (temps.Count == 0) return; 
			maxcol = Math.Max(maxcol,col);
			int tempRow = row;
			for (int i=temps.Count-1;i>=0;i--) {
				Dpoint dp = (Dpoint)temps[i];
				if (dp.Opcode == "JMY") {
					if (i==temps.Count-1) {
						tempRow = dp.Row;
					}
					LineHoriz(dp.Row,dp.Col,maxcol,ladview);
					startrow = dp.sRow;
					col=maxcol;
					tempRow = dp.Row;
				} else{
					startcol = dp.sCol;
					row = startrow = dp.sRow; // always relocate to current top
				}
			}
			LineHoriz(currentrow,
				currentcol,maxcol,ladview);
			LineVert(tempRow,currentrow,
				maxcol, ladview);
			for (int i=0;i<temps.Count;i++) {
				a.Remove(temps[i]);
			}
			if (isJump) {
				if (isJmn) { // get from the previous pos to here, but reset to model
					startcol = col;
					row = startrow = tempRow;
				}
				else {
					endrow = 0;
					int tempRowTwo = row;   // save the height pos
					if (col > startcol) { // scan for a max height to put the line at
						for (int i=col;i>=startcol;i--) {
							if (ColHeight[i] > endrow) endrow = ColHeight[i];
						}
					} else {
						for (int i=col;i<=startcol;i++) {
							if (ColHeight[i] > endrow) endrow = ColHeight[i];
						}
					}	
					col = startcol;
					endrow++;  // starting row is bad here
					row = endrow;
					LineVert(tempRowTwo, row, col, ladview);
				}
			} else {
				orow = endrow = row = tempRow;
			}

		}

		bool Referred( string name)
		{
			if (name == "") return false;
			for (int i=0;i<szlabels;i++) {
				if (labels[i] == null) continue;
				if (labels[i] == name) return true;
			}
			return false;
		}

		void AddReference(string dest)
		{
			if (Referred(dest)) return;
			labels[szlabels++]= dest;
		}

		string GetDestination(string src)
		{
			string dest = "";
			int recpart = src.IndexOf("C:");
			int rem = src.IndexOf(";");
			if (rem == -1) { 
				dest = src.Substring(recpart + 2);
			}
			else {
				dest = src.Substring(recpart + 2, rem - recpart - 2);
			}
			return dest;
		}

		void LineVert(int r0, int rx, int c0, DataView d)
		{
			if (r0 > d.Count-1) return; // defensive
			if (rx > d.Count-1) {
				// add rows
				for (int k=d.Count;k<=rx;k++)
					dataTableAddRow(l, blk, circ, k);
			}

			for (int i=r0;i<=rx;i++) { 
				string temp = (string) d[i]["i"+(c0-1).ToString()];
				int typ = System.Convert.ToInt32(temp.Substring(1, 2),10);
				if (i>r0) typ |= 2;
				if (i<rx) typ |= 8;
				d[i]["i"+(c0-1).ToString()] = "%" + typ.ToString().PadLeft(2,'0') + temp.Substring(3);
			}
		}
		void LineHoriz(int row, int c0, int cx, DataView d)
		{
			if (row > d.Count-1) return; // defensive
			for (int i=c0;i<=cx;i++) { 
				string temp = (string) d[row]["i"+(i-1).ToString()];
				int typ = System.Convert.ToInt32(temp.Substring(1, 2),10);
				if (typ < 20) {
					typ |= 1;
					if (i<cx) typ |= 4;
					d[row]["i"+(i-1).ToString()] = "%" + typ.ToString().PadLeft(2,'0') + temp.Substring(3);
				}
			}
		}

		void dataTableAddRow( DataTable dt, int nBlk, int nCirc, int nLine)
		{
			// only required outside normal sequence gaps
			DataRow newrow = dt.NewRow();
			newrow["Comment"] = "";
			newrow["Data"] = "";
			newrow["Block"] = nBlk;
			newrow["Circuit"] = nCirc;
			if (nLine != -1)
				newrow["Number"] = nLine;
			else {
				if (dt.Rows.Count > 0) newrow["Number"] = 1 + (int)dt.Rows[dt.Rows.Count-1]["Number"];
				else newrow["Number"] = 0;
			}
			for (int i=0;i<=maxlads;i++) {
				newrow["i"+i.ToString()] = "%00 ";
			}
			dt.Rows.Add (newrow);
		}
	}
	public class Dpoint 
	{
		public string Opcode = "";
		public string Jmpto = "";
		public int sCol = 0;
		public int sRow = 0;
		public int Row = 0;
		public int Col = 0;
	}
}
