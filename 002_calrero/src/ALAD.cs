/*
 * Translates one ladder-diagram circuit into statement-list rows appended to a second DataTable.
 * The circuit is held as rows of coded cell strings in a sorted DataView. The constructor writes
 * label rows for the grid rows just before the circuit and counts the circuit's consecutive rows.
 * Analyze then indexes every contact, breaks the contact network into nested series and parallel
 * groups in the Circuit array, and emits contact, jump and coil instructions through WriteTable.
 * Each cell string starts with '%' and a two-digit type: bits 1, 4, 8 and 2 mark wire ends from
 * the left, to the right, down and up; 20/21 are contacts and 30-33 are coils. WriteTable reads
 * the shared label, mnemonic, symb and data fields, so callers set all four first.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;

namespace calrero
{
	public class ALAD
	{
		/// <summary>
		/// Number of ladder cells per grid row. The coil is read from cell index maxlads on the
		/// first row, and dim (half of it) caps how many entries of each group the result listing
		/// prints.
		/// </summary>
		private int maxlads;
		private int dim;

		/// <summary>
		/// Every contact cell found by Analyze, stored as row*65536+column in row-major order. A
		/// contact's number in Circuit and in the listing is its index here plus one.
		/// </summary>
		private ArrayList HashLads;

		/// <summary>
		/// Starts negative so the constructor's label rows get an empty Address and a negative
		/// Number. The constructor then sets it to 0, and WriteTable increments it once per written
		/// row.
		/// </summary>
		int linenumber = -999;
		int blk;
		int circ;

		/// <summary>
		/// startl is the view index of the circuit's first row. The row arguments of the cell
		/// readers are offsets from it, and cRows counts the rows of the circuit.
		/// </summary>
		int startl = 0;
		int endl = 0;

		DataView d;

		int cRows;

		/// <summary>
		/// One slot per group row of Circuit: Code holds the generated text, and TCode holds the
		/// same instructions as flat 4-tuples of label, mnemonic, symb and data.
		/// </summary>
		string[] Code;
		ArrayList[] TCode;
		byte[] BCode;
		DataTable stlTable;

		// DataTable-Zeilendaten
		private string comment, tlabel, mnemonic, symb, data;
		// Array((Block),(Circuit))....

		int[][] Circuit;

		bool dbg1 = false;

		/// <summary>
		/// Find needs the view sorted on three keys: block, circuit, and the row offset within the
		/// circuit. pos is the view index of the circuit's first row.
		/// </summary>
		public ALAD(DataView b, DataTable st, int block, int circuit, int maxl, int pos)
		{
			blk = block;
			circ = circuit;

			maxlads = maxl;
			dim = maxl/2;
			stlTable = st;

			DataRowView drv;
			// Walks backwards from the row before pos while rows carry the same circuit number,
			// writing one label row per such row. These rows therefore reach the table in reverse
			// view order, and the first row of another circuit ends the walk.
			for (int i = pos-1; i > -1; i--)
			{
				if (circ == (int) b[i]["Circuit"])
				{
					drv = b[i];
				}
				else
				{
					break;
				}
			
				// The label comes from the cell i0. An empty cell yields a placeholder such as
				// "[3,7]" for block 3, circuit 7.
				tlabel = (string) drv["i0"];
				if (tlabel == "") tlabel = "[" + blk + "," + circ + "]";
				comment = ""; mnemonic = ""; symb = ""; data = "";
				WriteTable();
			}
			tlabel = ""; mnemonic = ""; symb = ""; data = ""; comment = "";

			linenumber = 0;
			startl = pos;
			endl = startl+1;

			// Counts the consecutive offsets 1, 2, ... that Find still locates for this block and
			// circuit, stopping at the first missing one. Example: pos 40 with offsets 1 to 4
			// present and 5 missing gives endl 45 and cRows 5.
			for (; endl < b.Count; endl++)
			{
				int test = b.Find(new object[]{block, circuit, endl-startl});
				if (test == -1)
				{
					break;
				}
			}

			if (endl == -1) endl = b.Count;
			cRows = endl - startl;

			d = b;
		}


	

		/// <summary>
		/// Returns 1 when columns col0 and col1 close a bracket over rows row0..row1. At col0, the
		/// rows down to the last row with a wire going right (bit 4) must form an unbroken vertical
		/// line; at col1, the same holds down to the last row with a wire coming from the left (bit
		/// 1). A single row, or a column whose only such wire is on row0, counts as closed; any gap
		/// returns 0.
		/// </summary>
		private int ASerial(int row0, int row1, int col0, int col1)
		{
			// Ist keine Schließerzweigung vor/hinter der Senkrechten, oder ist es genau einer?
            if (row0 == row1) return 1;

			// Ist das horizontale Verbindungsstück oben lückenlos?
            int ladType = 10;
			int ab = row0, v=row0;
			int LT;
			for (; v <= row1; v++)
			{
				LT = GetLadType(v, col0);
				if ((LT & 4) != 0) ab = v;
			}
			if (row0 == ab) return 1;		// Konduktor??

			// Rows row0 to ab-1 need the downward bit 8 and row ab the upward bit 2; the starting
			// mask 10 is replaced on the first pass. Example: row0 0 and ab 2 require bit 8 on
			// rows 0 and 1 and bit 2 on row 2.
			for (v = row0; v <= ab; v++)
			{
				if (v == row0) {ladType = 8;}
				if (v == ab) {ladType = 2;}

				LT = GetLadType(v, col0);
				if ((LT & ladType) != ladType) return 0;
			}

			// Ist das horizontale Verbindungsstück unten lückenlos?
			ladType = 10;
            ab = row0; v=row0;
			for (; v <= row1; v++)
			{
				LT = GetLadType(v, col1);
				if ((LT & 1) != 0) ab = v;
			}

			if (row0 == ab) return 1;		// Konduktor??

			for (v = row0; v <= ab; v++)
			{
				if (v == row0) {ladType = 8;}
				if (v == ab) {ladType = 2;}

				LT = GetLadType(v, col1);
				if ((LT & ladType) != ladType) return 0;
			}

			// Die Klammer ist lückenlos.
			return 1;
            
        }

		/// <summary>
		/// Returns 1 when the branch ending on row row1 is closed between col0 and col1. That holds
		/// if the span has a single cell column, or if no inner junction column (col0+2, col0+4,
		/// ... below col1) of row1 has a wire going down (bit 8). Example: col0 0 and col1 6 check
		/// columns 2 and 4; row0 is not read.
		/// </summary>
		private int AParall(int row0, int row1, int col0, int col1)
		{
			if (col0 + 2 == col1)
			{
				return 1;
			}
			else
			{
				for (int j = col0+2; j < col1; j+=2)
				{
					int ladType = GetLadType(row1, j);
					if ((ladType & 8) > 0) return 0;
				}
				return 1;
			}
		}



		/// <summary>
		/// The row goes into the high 16 bits and the column into the low 16. Example: row 3,
		/// column 5 gives 196613, which GetHashI and GetHashJ split back into 3 and 5. IndexOf
		/// returns the first equal key, or -1.
		/// </summary>
		private void AddHash(int i, int j)
		{
			HashLads.Add ((i*65536) + j);
		}

		private int GetHashIndex(int i, int j)
		{
			return HashLads.IndexOf ((i*65536) + j);
		}

		private int GetHashI(int idx)
		{
			return (((int) HashLads[idx]) & 0x7FFF0000)/65536;
		}

		private int GetHashJ(int idx)
		{
			return ((int) HashLads[idx]) & 0x0000FFFF;
		}

		/// <summary>
		/// Row0 is an offset from startl, and Col indexes the row's columns by position. The type
		/// is the two decimal digits after the leading '%', so "%21..." yields 21.
		/// </summary>
		private int GetLadType(int Row0, int Col)
		{
			int Row = startl + Row0;
			string sss = (string) d[Row][Col];
			return System.Convert.ToInt32(sss.Substring(1,2));
		}

		// Laufenden Kontaktbezeichner zurückgeben
		private string GetLadName(int Row0, int Col)
		{
			int Row = startl + Row0;
			string sss = (string) d[Row][Col];
			// The name runs from index 6 up to the next ';' after it.
			return sss.Substring(6, sss.IndexOf(";",6)-6);
		}

		/// <summary>
		/// Returns the "C:" field with its prefix and without the closing ';', for example "C:X1"
		/// from "...C:X1;...". Without the tag or a closing ';' it returns "Unknown".
		/// </summary>
		private string GetContact(int row0, int col)
		{
			int Row = startl + row0;
			string buffer = (string) d[Row][col];
			string retcontact;
			int start = buffer.IndexOf("C:");
			if (start > 0)
			{
				int stop = buffer.IndexOf (";", start);
				if (stop > 0)
				{
					retcontact = buffer.Substring(start, stop-start);
				}
				else
				{
					retcontact = "Unknown";
				}
			}
			else 
			{
				retcontact = "Unknown";
			}

			return retcontact;
		}

		/// <summary>
		/// Same extraction as GetContact, but for the "N:" field, which timer and counter coils
		/// use.
		/// </summary>
		private string GetCount(int row0, int col)
		{
			int Row = startl + row0;
			string buffer = (string) d[Row][col];
			string retcount;
			int start = buffer.IndexOf("N:");
			if (start > 0)
			{
				int stop = buffer.IndexOf (";", start);
				if (stop > 0)
				{
					retcount = buffer.Substring(start, stop-start);
				}
				else
				{
					retcount = "Unknown";
				}
			}
			else 
			{
				retcount = "Unknown";
			}

			return retcount;
		}

		/// <summary>
		/// Starts at "F:", or at "N:" when there is no "F:". It ends at a ';' searched only from
		/// the second-to-last character, so the result can span several fields. Example:
		/// "...F:a;b;" returns "F:a;b".
		/// </summary>
		private string GetFunction(int row0, int col)
		{
			int Row = startl + row0;
			string buffer = (string) d[Row][col];
			string retfunction;
			int start = buffer.IndexOf("F:");
			if (start == -1) start = buffer.IndexOf("N:");
			int vstart = buffer.Length -2;
			if (start > 0)
			{
				int stop = buffer.IndexOf (";", vstart);
				if (stop > 0)
				{
					retfunction = buffer.Substring(start, stop-start);
				}
				else
				{
					retfunction = "Unknown";
				}
			}
			else 
			{
				retfunction = "Unknown";
			}

			return retfunction;
		}

		/// <summary>
		/// Appends one statement row from the shared fields. Address is the current linenumber in
		/// octal, padded to five digits, so 10 gives "00012". Number gets the same value, and
		/// linenumber is then incremented.
		/// </summary>
		private void WriteTable()
		{
			DataRow drow = stlTable.NewRow();
			drow["Comment"] = comment;
			if (linenumber < 0)
			{
				drow["Address"] = "";
			}
			else
			{
				drow["Address"] = Convert.ToString(linenumber, 8).PadLeft(5, '0');
			}
			drow["Label"] = tlabel;
			// Contact mnemonics carry a trailing space for the text listing; it is removed here.
			drow["Mnemonic"] = mnemonic.TrimEnd(new char[]{' '});
			// Symb keeps only the text between the first ':' and the following ';', so "C:X1;N:5;"
			// gives "X1"; Contact keeps the full string.
			int pos = symb.IndexOf (":");
			if (pos > 0)
			{
				int pos2 = symb.IndexOf(";", pos);
				if (pos2 > 0)
				{
					drow["Symb"] = symb.Substring (pos+1, pos2-pos-1);
				}
				else
				{
					drow["Symb"] = symb.Substring (pos+1);
				}
			}
			else 
			{
				drow["Symb"] = symb;
			}
			drow["Contact"] = symb;
			drow["Data"] = data;
			drow["Block"] = blk;
			drow["Circuit"] = circ;
			drow["Number"] = linenumber++;

			stlTable.Rows.Add(drow);
		}

		/// <summary>
		/// Appends an empty grid row with every ladder cell set to type 00. With nLine -1, Number
		/// continues from the table's last row, or starts at 0 for an empty table.
		/// </summary>
		private void dataTableAddRow(DataTable dt, int nBlk, int nCirc, int nLine)
		{
			DataRow row = dt.NewRow();
			row["Comment"] = "";
			row["Data"] = "";
			row["Block"] = nBlk;
			row["Circuit"] = nCirc;
			if (nLine != -1)
				row["Number"] = nLine;
			else 
			{
				if (dt.Rows.Count > 0)
					row["Number"] = 1 + (int) dt.Rows[dt.Rows.Count-1]["Number"];
				else
					row["Number"] = 0;
			}

			for (int i = 0; i < maxlads; i++)
			{
				row["i" + i.ToString()] = "%00 ";
			}

			dt.Rows.Add (row);
		}


		/// <summary>
		/// Draws a vertical wire in cell column c0-1 (c0 counts from 1) over view rows r0..rx,
		/// stopping at the last row that has a horizontal wire end. Rows above that end get bit 8,
		/// rows below r0 get bit 2, and the text after the type is kept. Example: wires on rows 0
		/// and 2 give 8, 10 and 2. Rows here are absolute view indices, not offsets from startl.
		/// </summary>
		private void LineVert(int r0, int rx, int c0, DataView d)
		{
			if (r0 > d.Count-1) return;
			if (rx > d.Count-1) return;

			const int
				horiz1       = 1,
				horiz2       = 4,
				vert1        = 8,
				vert2        = 2;
				
			int low, high;
			string sss;
			int lty;

			low = r0;
			high = r0;

			for (int j = r0; j <= rx; j++)
			{
				sss = (string) d[j]["i" + (c0-1).ToString()];
				lty = System.Convert.ToInt32(sss.Substring(1,2),10);
				if ( (lty & (horiz1 + horiz2)) != 0) high = j;
			}

			for (int j = r0; j <= high; j++)
			{
				sss = (string) d[j]["i" + (c0-1).ToString()];
				lty = System.Convert.ToInt32(sss.Substring(1,2),10);

				if (j > r0) lty |= vert2;
				if (j < high) lty |= vert1;

				d[j]["i" + (c0-1).ToString()] = "%" + lty.ToString().PadLeft(2, '0') + sss.Substring(3);
			}
		}
	
		/// <summary>
		/// Sets horizontal wire ends in cells c0..cx (counting from 1) of one row: bit 1 on every
		/// cell after the first and bit 4 on every cell before the last. Contacts and coils (type
		/// 20 and up) are skipped. The first cell of row 0 also gets bit 1. Example: c0 2 and cx 4
		/// add 4, 5 and 1.
		/// </summary>
		private void LineHoriz(int row, int c0, int cx, DataView d)
		{
			if (row > d.Count-1) return;

			const int
				horiz1       = 1,
				horiz2       = 4;
				
			string sss;
			int lty;
			for (int j = c0; j <= cx; j++)
			{
				sss = (string) d[row]["i" + (j-1).ToString()];
				lty = System.Convert.ToInt32(sss.Substring(1,2),10);

				if (lty < 20)
				{
				if (j > c0 || (j == 1 && row == 0)) lty |= horiz1;
				if (j < cx) lty |= horiz2;

				d[row]["i" + (j-1).ToString()] = "%" + lty.ToString().PadLeft(2, '0') + sss.Substring(3);
				}
			}
		}

		/// <summary>
		/// Bit 8 on row 0 marks a junction column whose wire turns down. The other constants are
		/// the coil types read at the end of the first row.
		/// </summary>
		const int cPosleft = 8;

		const int
			cYON         = 30,
			cTalTime     = 31,
			cTalCounter  = 32,
			cTalFunction = 33;

		/// <summary>
		/// Builds the statement list in three stages: indexing contacts, breaking the network into
		/// groups, and generating code from the groups, last group first. It relies on the startl,
		/// cRows and linenumber values set by the constructor.
		/// </summary>
		public void Analyze()
		{
			// Scans the odd cell columns 1..maxlads of every row. Types 20 and 21 are the two
			// contact kinds, printed as "-| |-" and "-|/|-" in the listing.
			HashLads = new ArrayList();
	
			// Stromlaufplananalyse
			for (int j = 0; j < cRows; j++)
			{
			    for (int i = 1; i <= maxlads; i+=2)
				{
					int ladType = GetLadType(j, i);
					if (ladType == 20 || ladType == 21)
					{
							AddHash (j, i);
					}				
				}
			}

			// Each row of Circuit is one group. Entry 0 is the group's own row plus 2000 for a
			// series group, or plus 1000 for a parallel group. Later entries are a signed contact
			// number (negative for type 21) or a child group's row plus 1000 (parallel) or plus
			// 2000 (series). A 0 ends the list, so at most 128 groups with 63 entries each fit.
			Circuit = new int[128][];
			for (int i = 0; i < 128; i++)
			{
				Circuit[i] = new int[64];
			}

			ArrayList structCollector = new ArrayList();
			ArrayList structures02 = new ArrayList();

			// The whole circuit is the first series structure: id 2000 (row 0), rows 0..cRows-1,
			// columns 0..v2. Every structure takes five list slots: id, first row, last row, first
			// column, last column.
			structures02.Add(2000);
			structures02.Add(0);
			structures02.Add(cRows-1);
			structures02.Add(0);
			int v2 = 0;
			// v2 becomes the rightmost junction column of row 0 that follows a contact or has a
			// wire going down. Example: a contact in cell 5 and nothing further right gives v2 6.
			for (int i = 1; i < maxlads; i+=2)
			{
				int ladType = GetLadType(0, i);
				if (ladType == 20 || ladType == 21) v2 = i+1;
				ladType = GetLadType(0, i+1) & cPosleft;
				if (ladType > 0) v2 = i+1;					
			}
			structures02.Add(v2);
			
			int v = 0;
			int arrPos = 0;
			int cCirc = 0;
			// Alternates a series pass over structures02 with a parallel pass over
			// structCollector. Each pass queues its multi-contact sub-structures for the other, so
			// the loop ends once a parallel pass finds no branch with more than one contact.
			do 
			{
				for (int s02 = 0; s02 < structures02.Count/5; s02++)
				{

						// arrPos carries the last group row handed out, passed on through v at the
						// end of each iteration, so each new group gets the next free row.
						arrPos = v;
						cCirc = 0;
						v = (int) structures02[s02*5];
						if (v >= 2000) v = v - 2000;
						Circuit[v][cCirc++] = v+2000;
						int r0 = (int) structures02[s02*5+1];
						int rx = (int) structures02[s02*5+2];
						int c0 = (int) structures02[s02*5+3];
						int cx = (int) structures02[s02*5+4];
						int s0 = c0;
						int sx = cx;
						int c;

						c = c0+2;
						do 
						{
							// Widens the column range by two until s0 and c close a bracket. The
							// cells inside form one series element: several contacts become a
							// parallel child group, one contact becomes an entry, and none adds
							// nothing. The next element starts at c.
							if (ASerial(r0, rx, s0, c) == 1)
							{
								int nContacts = 0;
								int oneContact = 0;

								for (int row = r0; row <= rx; row++)
								{
									for (int col = s0+1; col < c; col+=2)
									{
										int ladType = GetLadType(row, col);
										if (ladType == 20 || ladType == 21)
										{
											int sign = 1;
											if (ladType == 21) sign = -1;
											nContacts++;
											int idx = GetHashIndex (row, col);
											oneContact = sign * (idx+1);
										}
									}
								}

								if (nContacts > 1)
								{
									arrPos++;
									Circuit[v][cCirc++] = arrPos+1000;
									structCollector.Add(arrPos);
									structCollector.Add(r0);
									structCollector.Add(rx);
									structCollector.Add(s0);
									structCollector.Add(c);
								}
								if (nContacts == 1)
								{
									Circuit[v][cCirc++] = oneContact;
								}

								s0 = c;
								c = s0+2;
							}
							else c+=2;

						} while (c <= sx);
						v = arrPos;
				}
				structures02.Clear();
	
				// Splits the structure's rows into branches, growing the end row c until AParall
				// reports the branch closed. A branch with several contacts becomes a series child
				// over the same columns, and a branch with one contact becomes that contact's
				// entry.
				for (int s = 0; s < structCollector.Count/5; s++)
				{
					cCirc = 0;
					arrPos = v;
					v = (int) structCollector[s*5];
					if (v > 1000) v = v - 1000;
					Circuit[v][cCirc++] = v+1000;
					int r0 = (int) structCollector[s*5 + 1];
					int rx = (int) structCollector[s*5 + 2];
					int c0 = (int) structCollector[s*5 + 3];
					int cx = (int) structCollector[s*5 + 4];
					int s0 = r0;
					int sx = rx;
					int c = s0;

					do
					{
						if (AParall(s0, c, c0, cx) == 1)
						{
							int nContacts = 0;
							int oneContact = 0;

							for (int row = s0; row <= c; row++)
							{
								for (int col = c0+1; col < cx; col+=2)
								{
									int ladType = GetLadType(row, col);
									if (ladType == 20 || ladType == 21)
									{
										int sign = 1;
										if (ladType == 21) sign = -1;
										nContacts++;
										int idx = GetHashIndex (row, col);
										oneContact = sign * (idx+1);
									}
								}
							}

							if (nContacts > 1)
							{
								arrPos++;
								Circuit[v][cCirc++] = arrPos+2000;
								structures02.Add(arrPos);
								structures02.Add(s0);
								structures02.Add(c);
								structures02.Add(c0);
								structures02.Add(cx);
							}
							if (nContacts == 1)
							{
								Circuit[v][cCirc++] = oneContact;
							}
							s0 = c+1;
							c = s0;
						}
						else c ++;
					} while (c <= sx);
					v = arrPos;
				}
				structCollector.Clear();
			} while (structures02.Count > 0);


			// Baustein (Block) bestimmen, bzw. Label zuweisen.
			tlabel = "";
			mnemonic = "";
			symb = "";
			data = "";
			

			StringBuilder resultbuild = new StringBuilder();
			int cr = 0;

			resultbuild.Append("\r\n");
			resultbuild.Append("Result:\r\n");
			resultbuild.Append("\r\n");
			// Prints each group with child references in brackets and contacts as symbol and
			// number. The loop stops after printing the first row whose entry 0 is 0, and cr ends
			// as that row's index, which is the number of groups.
			for (int i = 0; i < 128; i++)
			{
				resultbuild.AppendFormat ("{0, 4}", i);
				for (int j = 0; j < dim; j++)
				{

					cr = i;
					int val = Circuit[i][j];
					if (val == 0)
					{
						break;
					}
					if (val >= 1000)
					{
						resultbuild.AppendFormat("-[{0,-10}]-", val);
					}
					else
					{
						string pm = "-| |-";
						if (Math.Sign (val) < 0)
							pm = "-|/|-";

						resultbuild.AppendFormat("{0}{1,10}", pm, Math.Abs(val));						
					}
				}
				resultbuild.Append("\r\n");
				if (Circuit[i][0] == 0)
				{
					break;
				}
			}
			resultbuild.Append("------------------------------\r\n");
			// The legend maps each contact number to its cell text after the type digits.
			for (int i = 0; i < HashLads.Count; i++)
			{
				string name = ((string) d[startl+GetHashI(i)][GetHashJ(i)]).Substring(3);
				resultbuild.Append((i+1).ToString().PadLeft(3) + " " + name + "\r\n");
			}
			resultbuild.Append("\r\n");

			Code = new string[cr];
			BCode = new byte[1024];
			TCode = new ArrayList[cr];
			for (int i = 0; i < cr; i++)
			{
				TCode[i] = new ArrayList();
			}

			bool offReset = false;
			ArrayList iLabels = new ArrayList();
			ArrayList lineData;
			ArrayList subLine;
			StringBuilder sb;
			string result = resultbuild.ToString();
			tlabel = "";
			// Groups are generated from the highest row down. Every child has a higher row than
			// its parent, so its code is ready to inline. Every jump label points to a lower row,
			// so it is requested before the row that defines it is generated.
			for (int i = cr-1; i >= 0; i--)
			{
				int val = Circuit[i][0];

				bool lastInGroupIsZero = false;

				sb = new StringBuilder();
				lineData = new ArrayList();
				string contactMnemonic = "";
				int lastInGroup = 0;
				// lastInGroup is the index of the group's last entry.
				for (int j = 1; j < 64; j++)
				{
					if (Circuit[i][j] == 0) break;
					lastInGroup = j;
				}

				for (int j = 1; j < 64; j++)
				{
					int val2 = Circuit[i][j];
					int prevval = Circuit[i][j-1];
					int nextval = Circuit[i][j+1];

					if (val2 == 0) break;		//Don't loop further than necessary...

					// Inside a parallel group, before a child reference and before the entry after
					// one (never the first entry), a JMY is emitted. Its target is found by
					// climbing parent to parent: find the row referencing the current group and
					// step one entry past it. The climb stops there if that slot holds an entry
					// and the group is parallel; otherwise it continues with the parent's header,
					// or stops at row 0.
					if (j > 1 && (val2 >= 1000  || prevval >= 1000))
					{
						if (val >= 1000 && val < 2000)
						{
							int vstop = val;
							int row3 = i-1;
							int col3 = 0;
							int val3 = 0;
							for (; row3 >= 0; row3--)
							{
								for (col3 = 1; col3 < 64; col3++)
								{
									val3 = Circuit[row3][col3];
									if (val3 == 0) break;
									if (val3 == vstop)
									{
										break;
									}
								}
								if (val3 == vstop)
								{
									col3++;
									if (Circuit[row3][col3] != 0 && vstop < 2000) break;
									if (row3 == 0) break;	// Dies kann auftreten, wenn eine Serieschaltung von hinten beginnt.
									vstop = Circuit[row3][0];
									if (vstop == 0) break;
								}
			
							}
							if (row3 < 0) row3 = 0;
							// The label encodes the target row and entry position in two digits
							// each, so row 1, entry 3 gives "lab0103". It is recorded in iLabels
							// so the target row emits it.
							string ilabel = "lab" + row3.ToString().PadLeft(2, '0') + col3.ToString().PadLeft(2, '0');
							sb.Append ("          ");
							sb.Append ("JMY " + ilabel);
							sb.Append("\r\n");

							mnemonic = "JMY";
							symb = "C:lab" + row3.ToString().PadLeft(2, '0') + col3.ToString().PadLeft(2, '0') + ";";
							data = "";
							lineData.Add("");
							lineData.Add(mnemonic);
							lineData.Add(symb);
							lineData.Add(data);
							iLabels.Add(ilabel);
						}
					}

					// Inside a series group, a reference to a child that itself holds a child
					// reference is preceded by a JMN. Its target is found by the same climb,
					// without the parallel-group condition.
					if (j > 1 && val2 >= 1000 && val >= 2000)
					{
						int ncval = val2 % 1000;
						bool nonCon = true;
						int j2;
						for (j2 = 1; j2 < 64; j2++)
						{
							int val3 = Circuit[ncval][j2];
							if (val3 == 0) break;
							if (val3 >= 1000) nonCon = false;
						}
						if (!nonCon)
						{
							int vstop = val;
							int row3 = i-1;
							int col3 = 0;
							int val3 = 0;
							if (row3 >= 0)
							{
								for (; row3 >= 0; row3--)
								{
									for (col3 = 1; col3 < 64; col3++)
									{
										val3 = Circuit[row3][col3];
										if (val3 == 0) break;
										if (val3 == vstop)
										{
											break;
										}
									}
									if (val3 == vstop)
									{
										col3++;
										if (Circuit[row3][col3] != 0) break;
										if (row3 == 0) break;	// Dies kann auftreten, wenn eine Serieschaltung von hinten beginnt.
										vstop = Circuit[row3][0];
										if (vstop == 0) break;
									}
			
								}
							}
							else row3 = 0;
							// A target on row 0, or a group on row 0 with nothing above it, jumps
							// to off00 instead. offReset then makes the method's end emit the SKP
							// and off00 rows.
							if (row3 == 0) 
							{			// Rüszsprung nach Ganz oben. Label: "off00"
								offReset = true;
								sb.Append ("          ");
								sb.Append ("JMN off00");
								sb.Append("\r\n");

								mnemonic = "JMN";
								symb = "C:off00;";
								data = "";

								lineData.Add("");
								lineData.Add(mnemonic);
								lineData.Add(symb);
								lineData.Add(data);
							}
							else
							{
								string ilabel = "lab" + row3.ToString().PadLeft(2, '0') + col3.ToString().PadLeft(2, '0');
								sb.Append ("          ");
								sb.Append ("JMN " + ilabel);
								sb.Append("\r\n");
								mnemonic = "JMN";
								symb = "C:" + ilabel + ";";
								data = "";
								lineData.Add(tlabel);
								lineData.Add(mnemonic);
								lineData.Add(symb);
								lineData.Add(data);
								iLabels.Add(ilabel);
							}
						}
					}

					// A label requested earlier for this exact position is emitted here. For a
					// child reference it is appended to the label of the child's first
					// instruction; for a contact it becomes that instruction's label.
					string ilabel2 = "lab" + i.ToString().PadLeft(2, '0') + j.ToString().PadLeft(2, '0');
					if (iLabels.Contains (ilabel2))
					{
						tlabel = ilabel2;
						sb.Append (ilabel2);
						sb.Append (": \r\n");
					}
					else tlabel = "";

					// A child group is inlined by copying its finished text and 4-tuples.
					if (val2 >= 1000)
					{
						lastInGroupIsZero = false;
						sb.Append(Code[val2 % 1000]);
						subLine = TCode[val2 % 1000];
						if (tlabel != "")
						{
							subLine[0] = (string) subLine[0] + tlabel;
							tlabel = "";
						}
						
						for (int x = 0; x < subLine.Count; x++)
						{
							lineData.Add ((string) subLine[x]);
						}
					}
					else
					{
						sb.Append ("          ");
						int rref = GetHashI(Math.Abs(val2)-1);
						int cref = GetHashJ(Math.Abs(val2)-1);
						int ltcref = GetLadType (rref, cref);
						// In a parallel group, a contact followed by another contact gets TNO/TFO
						// and marks a run. The contact closing that run gets TNE/TFE, and a lone
						// contact gets TNA/TFA; series groups always use TNA/TFA. N or F follows
						// contact type 20 or 21. Example: entries 3, 5, then a child give TNO and
						// TNE for type 20.
						if (val >= 1000 && val < 2000)
						{
							if (j < lastInGroup)
							{
								if (nextval != 0 && nextval < 1000)
								{
									if (ltcref == 20) contactMnemonic = "TNO ";
									if (ltcref == 21) contactMnemonic = "TFO ";
									lastInGroupIsZero = true;
								}
								else 
								{
									if (lastInGroupIsZero)
									{
										if (ltcref == 20) contactMnemonic = "TNE ";
										if (ltcref == 21) contactMnemonic = "TFE ";
									}
									else
									{
										if (ltcref == 20) contactMnemonic = "TNA ";
										if (ltcref == 21) contactMnemonic = "TFA ";
									}
								}
							}
							else
							{
								if (lastInGroupIsZero)
								{
									if (ltcref == 20) contactMnemonic = "TNE ";
									if (ltcref == 21) contactMnemonic = "TFE ";
								}
								else
								{
									if (ltcref == 20) contactMnemonic = "TNA ";
									if (ltcref == 21) contactMnemonic = "TFA ";
								}
							}
						}
						else
						{
							if (ltcref == 20) contactMnemonic = "TNA ";
							if (ltcref == 21) contactMnemonic = "TFA ";
						}
						mnemonic = contactMnemonic;
						symb = GetContact(rref, cref) + ";";
						data = "";

						lineData.Add(tlabel);
						lineData.Add(mnemonic);
						lineData.Add(symb);
						lineData.Add(data);
						tlabel = "";
					}

					// Code[i] and TCode[i] are refreshed after every entry, so they hold the
					// complete group once the loop ends.
					Code[i] = sb.ToString();
					subLine = TCode[i];
					subLine.Clear();
					for (int x = 0; x < lineData.Count; x++)
					{
						subLine.Add(lineData[x]);
					}
				}
			}

			// Feststellen: Auf der obersten Zeile ist das 1. Element eine Talonspule.
			// diese Spule bestimmt den Baustein (Block).
			int lastincol = 0;

			for (int j = 1; j < 64; j++)
			{
				if (Circuit[0][j] == 0) break;
				lastincol = j;
			}
			// This label addresses the position after the last entry of row 0, where jumps leaving
			// the top-level chain land; the coil row carries it.
			string sclabel = "lab00" + (lastincol+1).ToString().PadLeft(2, '0');

			if (iLabels.Contains (sclabel))
			{
				Code[0] = Code[0] + sclabel;
				Code[0] = Code[0] + ": \r\n";
			}

			sb = new StringBuilder();
			sb.Append(result);
			sb.Append ("; *\r\n");
			sb.Append (String.Format("; * Block ={0}, Circuit ={1}\r\n", blk, circ));
			sb.Append ("; *\r\n");
			sb.Append ("; **********************\r\n");
			sb.Append(Code[0]);
			lineData = TCode[0];
			// Only the top group's tuples are written, because every other group is inlined into
			// it directly or through its parent.
			for (int x = 0; x < lineData.Count; x+=4)
			{
				tlabel = (string) lineData[x];
				mnemonic = (string) lineData[x+1];
				symb = (string) lineData[x+2];
				data = (string) lineData[x+3];

				WriteTable();
			}

			// The coil sits in cell maxlads of the first row, and its type picks the mnemonic.
			// Timers and counters add their N: field and function coils their F: field. Example:
			// contact "C:X" with "N:5" yields symb "C:X;N:5;".
			int ladType2 = GetLadType(0, maxlads);
			string aContact = GetContact(0, maxlads);
			string mn = "";
			string sym = "";


			switch (ladType2)
			{
				case cYON:

					mn = "YON";
					break;

				case cTalTime:
				case cTalCounter:
				case cTalFunction:
					if (ladType2 == cTalTime) {mn = "TIM"; sym = GetCount(0, maxlads);}
					if (ladType2 == cTalCounter) {mn = "CTR"; sym = GetCount(0, maxlads);}
					if (ladType2 == cTalFunction) {mn = "FON"; sym = GetFunction(0, maxlads);}
					break;
			}

			// The coil row is always labelled sclabel, whether or not any jump uses it.
			tlabel = sclabel;
			mnemonic = mn;
			if (sym != "")
				symb = aContact + ";" + sym + ";";
			else
				symb = aContact + ";";
			data = "";
			WriteTable();

			sb.Append("          ");
			sb.Append(mn + aContact + ";\r\n");

			// When any jump targets off00, a SKP row follows the coil. Then an SOF row labelled
			// off00 repeats the coil contact, with the coil's N: or F: field as data.
			if (offReset)
			{
				sb.Append ("          ");
				sb.Append ("SKP\r\n");
				sb.Append ("off00:    ");
				sb.Append ("SOF " + aContact + ";\r\n");
				tlabel = "";
				mnemonic = "SKP";
				symb = "";
				data = "";
				WriteTable();

				tlabel = "off00";
				mnemonic = "SOF";
				symb = aContact + ";";
				data = sym;
				WriteTable();
			}

			sb.Append ("\r\n; **********************\r\n");

		}


	}
}
