/*
 * Holds a 32-slot opcode table and turns a circuit's instruction list into a ladder grid. Opcodes
 * keeps four parallel arrays indexed by the slot that COP derives from an opcode byte. OpIndex
 * finds a mnemonic's slot, and CreateTables copies the named slots into a DataTable. ImpLAD takes
 * an instruction table, an output grid table and a range of circuits. Its ThreadProc reads each
 * circuit's instructions in Number order and draws them into a scratch clone of the output through
 * LineVert, LineHoriz and dataTableAddRow, copying the rows out when an output instruction is
 * reached.
 */
using System;
using System.Data;
using System.Collections;
using System.Windows;
using System.Windows.Forms;
using System.Resources;
using System.Drawing.Imaging;

namespace calrero
{
    /// <summary>
    /// All four arrays have 32 entries, and slot i in each describes the same opcode; an empty
    /// mnemonic marks an unused slot.
    /// </summary>
    public class Opcodes
    {

        /// <summary>
        /// Returns the slot of the first entry equal to the mnemonic, or -1 when none matches.
        /// </summary>
        public int OpIndex(string mnemonic)
        {
            // An empty string is refused up front; otherwise it would match unused slot 14 instead
            // of giving -1.
            if (mnemonic == "")
                return -1;
            else
            {
                int i = 0;
                for (; i < OpMnemonic.Length; i++)
                {
                    if (mnemonic == OpMnemonic[i])
                    {
                        break;
                    }
                }

                // i reaches OpMnemonic.Length only when the loop ran out without a break.
                if (i < OpMnemonic.Length)
                    return i;
                else
                    return -1;
            }
        }

        /// <summary>
        /// Builds a fresh table with one row per named slot, in slot order; slot 11, for example,
        /// gives a row FON with length 10 and params CFSDR. ID comes from AutoIncrement, and
        /// columns not assigned keep their DefaultValue.
        /// </summary>
        public DataTable CreateTables()
        {
            DataTable dtTable = new DataTable("Opcodes");

            DataColumn dtID = new DataColumn("ID", typeof(int));
            dtID.AutoIncrement = true;
            dtTable.Columns.Add(dtID);

            DataColumn dtColumn = new DataColumn("Cop", typeof(int));
            dtColumn.DefaultValue = 0;
            dtTable.Columns.Add(dtColumn);

            dtColumn = new DataColumn("Mnemonic", typeof(string));
            dtColumn.DefaultValue = "";
            dtTable.Columns.Add(dtColumn);

            dtColumn = new DataColumn("Length", typeof(int));
            dtColumn.DefaultValue = 2;
            dtTable.Columns.Add(dtColumn);

            dtColumn = new DataColumn("Params", typeof(string));
            dtColumn.DefaultValue = "C";
            dtTable.Columns.Add(dtColumn);

            dtColumn = new DataColumn("Comment", typeof(string));
            dtColumn.DefaultValue = "";
            dtTable.Columns.Add(dtColumn);

            // The bound 32 matches every array's length; the empty slots 14, 17-19, 21-23, 25-28
            // and 31 are skipped, leaving 20 rows.
            for (int i = 0; i < 32; i++)
            {
                if (OpMnemonic[i] != "")
                {
                    DataRow dtRow = dtTable.NewRow();
                    dtRow.BeginEdit();
                    dtRow["Mnemonic"] = OpMnemonic[i];
                    dtRow["Length"] = OpLength[i];
                    dtRow["Params"] = OpParameters[i];
                    dtRow["Comment"] = OpComments[i];
                    dtRow.EndEdit();
                    dtTable.Rows.Add(dtRow);
                }
            }
            return dtTable;
        }
        /// <summary>
        /// Maps an opcode byte to an array slot; the top five bits select a group from 0 to 31.
        /// </summary>
        public static int COP(byte opcode)
        {
            int i = opcode >> 3;

            // Groups 0-14, 29 and 30 map straight to the slot of the same number.
            if (i < 15 || i == 29 || i == 30)
                return i;

            // For the remaining groups, clearing the low two bits folds each block of four onto
            // its first member. Opcode 0x93 gives group 18, and 18 & 28 = 16, the JMY slot; groups
            // 20-23 give JMN and 24-27 give JMP. Any other result, such as group 28 or 31, gives
            // -1.
            i &= 28;
            switch (i)
            {
                case 16:
                case 20:
                case 24:
                    break;
                default:
                    return -1;
            }

            return i;

        }

        /// <summary>
        /// Slot names; the position is the value COP returns, so entries must keep their places.
        /// </summary>
        public string[] OpMnemonic = new string[]
        {
            "NOP",
            "TNA",
            "TFA",
            "TNO",
            "TFO",
            "TNE",
            "TFE",
            "SKP",
            "SON",
            "SOF",
            "YON",
            "FON",
            "TIM",
            "CTR",
            "",
            "HLT",
            "JMY",
            "",
            "",
            "",
            "JMN",
            "",
            "",
            "",
            "JMP",
            "",
            "",
            "",
            "",
            "PTS",
            "NTS",
            ""
        };

        /// <summary>
        /// Slot descriptions in Russian, copied into the Comment column by CreateTables.
        /// </summary>
        public string[] OpComments = new string[]
        {
            "Нет операций",
            "AND(И)",
            "NOT AND(И)",
            "OR(ИЛИ)",
            "NOT OR(ИЛИ)",
            "OR в конце цепи",
            "NOT OR в конце цепи",
            "Пропуск следующей команды",
            "Включение катушки",
            "Выключение катушки",
            "Включение катушки по условию",
            "Прикладная команда",
            "Таймер",
            "Счетчик",
            "???",
            "Стоп",
            "Условный переход",
            "",
            "",
            "",
            "Переход по неудовлетворению условия",
            "",
            "",
            "",
            "Безусловный переход",
            "",
            "",
            "",
            "",
            "Дифференциал включения",
            "Дифференциал выключения",
            ""
        };

        /// <summary>
        /// Parameter letters per slot, copied into Params; NOP, SKP, HLT and the unused slots have
        /// none.
        /// </summary>
        public string[] OpParameters = new string[]
        {
            "",
            "C",
            "C",
            "C",
            "C",
            "C",
            "C",
            "",
            "C",
            "C",
            "C",
            "CFSDR",
            "CN",
            "CN",
            "",
            "",
            "L",
            "",
            "",
            "",
            "L",
            "",
            "",
            "",
            "L",
            "",
            "",
            "",
            "",
            "C",
            "C",
            ""
        };

        /// <summary>
        /// Instruction length per slot: 10 for FON, 4 for TIM and CTR, and 2 for the other named
        /// slots. Unused slots have 0, except slot 14, which has 2.
        /// </summary>
        public int[] OpLength = new int[]
        {
            2,
            2,
            2,
            2,
            2,
            2,
            2,
            2,
            2,
            2,
            2,
            10,
            4,
            4,
            2,
            2,
            2,
            0,
            0,
            0,
            2,
            0,
            0,
            0,
            2,
            0,
            0,
            0,
            0,
            2,
            2,
            0
        };
    }

    /// <summary>
    /// A grid cell is a string of '%' plus two decimal digits plus text. Below 20 the number is a
    /// set of link bits (1, 2, 4, 8); from 20 up it is an element code: 20 and 21 for contacts, 30
    /// to 33 for outputs.
    /// </summary>
    public class ImpLAD
    {
        private ProjectCallback callback;
        /// <summary>
        /// Output grid; it is cleared when ThreadProc starts and receives the rows of each circuit
        /// that reaches an output instruction.
        /// </summary>
        DataTable dt;
        /// <summary>
        /// Instruction source, read through its Block, Circuit, Number, Label, Mnemonic, Address,
        /// Addr, Contact and Comment columns.
        /// </summary>
        DataTable st;
        int blk;
        /// <summary>
        /// Circuits cStart up to cCount-1 are processed, so cCount is an end bound rather than a
        /// count from cStart.
        /// </summary>
        int cStart;
        int cCount;
        /// <summary>
        /// Number of cell columns, i0 to i(maxlads-1), in both tables; it is also the size of the
        /// contacts array.
        /// </summary>
        int maxlads;

        /// <summary>
        /// Only stores its arguments; nothing is read until ThreadProc runs.
        /// </summary>
        public ImpLAD(
            ProjectCallback callbackDelegate,
            DataTable dtl,
            DataTable stl,
            int b,
            int cS,
            int cC,
            int mlads
            )
        {
            callback = callbackDelegate;
            dt = dtl;
            st = stl;
            blk = b;
            cStart = cS;
            cCount = cC;
            maxlads = mlads;
        }

        /// <summary>
        /// Draws a vertical run in cell column c0-1 from row r0 to row rx. Every row after r0 gets
        /// bit 2 and every row before rx gets bit 8, and the text after the code is kept. For r0=1
        /// and rx=3, cells at %00 become %08, %10 and %02; with r0 &gt; rx nothing is drawn.
        /// </summary>
        private void LineVert(int r0, int rx, int c0, DataView d)
        {
            // A run that starts or ends past the last grid row is dropped entirely rather than
            // clipped.
            if (r0 > d.Count - 1) return;
            if (rx > d.Count - 1) return;

            for (int y = r0; y <= rx; y++)
            {
                string cval = (string)d[y]["i" + (c0 - 1).ToString()];
                int value = Convert.ToInt32(cval.Substring(1, 2), 10);
                if (y > r0)
                    value |= 2;
                if (y < rx)
                    value |= 8;

                d[y]["i" + (c0 - 1).ToString()] = "%" + value.ToString().PadLeft(2, '0') + cval.Substring(3);
            }

        }

        /// <summary>
        /// Draws a horizontal run along a row in cell columns c0-1 to cx-1. Each cell gets bit 1
        /// and all but the last also get bit 4; these are the same bits a contact sets on its right
        /// and left neighbours. For c0=3 and cx=5, cells i2 and i3 become %05 and cell i4 becomes
        /// %01.
        /// </summary>
        private void LineHoriz(int row, int c0, int cx, DataView d)
        {
            if (row > d.Count - 1) return;

            for (int x = c0; x <= cx; x++)
            {
                string cval = (string)d[row]["i" + (x - 1).ToString()];
                int val = Convert.ToInt32(cval.Substring(1, 2), 10);
                // Element cells (code 20 and up) are passed over, so a wire never overwrites a
                // contact or an output.
                if (val < 20)
                {
                    val |= 1;
                    if (x < cx)
                        val |= 4;

                    d[row]["i" + (x - 1).ToString()] = "%" + val.ToString().PadLeft(2, '0') + cval.Substring(3);
                }
            }

        }

        /// <summary>
        /// Appends one grid row with every cell at '%00 ' (no links). An nLine below 0 numbers the
        /// row one past the last row's Number, or 0 in an empty table.
        /// </summary>
        private void dataTableAddRow(DataTable dt, int nBlk, int nCirc, int nLine)
        {
            DataRow dtRow = dt.NewRow();
            dtRow["Comment"] = "";
            dtRow["Data"] = "";
            dtRow["Block"] = nBlk;
            dtRow["Circuit"] = nCirc;
            if (nLine > -1)
                dtRow["Number"] = nLine;
            else
            {
                if (dt.Rows.Count > 0)
                    dtRow["Number"] = (int)dt.Rows[dt.Rows.Count - 1]["Number"] + 1;
                else
                    dtRow["Number"] = 0;
            }

            for (int i = 0; i < maxlads; i++)
            {
                dtRow["i" + i.ToString()] = "%00 ";
            }

            dt.Rows.Add(dtRow);
        }

        /// <summary>
        /// Runs the whole import in one call. Per circuit it keeps a cursor: y0 is the row and
        /// xCurr the cell column for the next element, y1 is the row a parallel group returns to,
        /// and yLast/xLast mark the point of the last jump. Element columns start at 1 and advance
        /// by 2, so elements sit in odd cells and links in even ones.
        /// </summary>
        public void ThreadProc()
        {
            // The output is emptied first, so each run replaces all earlier rows.
            dt.Clear();
            // lad is a scratch grid with the output's columns, and it is rebuilt for each circuit.
            DataTable lad = this.dt.Clone();
            DataView ds = new DataView(st);
            DataView dv = new DataView(lad);
            // Pending jumps; each entry is [Addr, kind, y0, xCurr, yLast, xLast], taken when the
            // jump was read.
            ArrayList jLines = new ArrayList();
            // contacts[x] holds the row of the last contact placed in cell column x; JMY uses it
            // to find the deepest row in use.
            int[] contacts = new int[maxlads];
            // Grid width reported at the end; it starts at 12 and grows to xCurr+2 for any wider
            // circuit.
            int maxstring = 12;
            for (int ci = cStart; ci < cCount; ci++)
            {
                lad.Clear();
                jLines.Clear();
                string header = " {" + ci.ToString() + "} ";
                for (int i = 0; i < maxlads; i++)       contacts[i] = 0;

                if (callback != null)
                    callback("Import LAD C:" + ci.ToString() + " of " + cCount.ToString());

                // Rows with a negative Number carry circuit data rather than instructions. The row
                // numbered -2 supplies a label whose first character is dropped before it is
                // appended to a header such as ' {3} '.
                ds.RowFilter = "Block = " + blk.ToString() + "AND Circuit = " + ci.ToString() + " AND Number < 0";
                for (int i = 0; i < ds.Count; i++)
                {
                    if ((int)ds[i]["Number"] == -2)
                    {
                        header += ((string)ds[i]["Label"]).Substring(1);
                        break;
                    }
                }

                ds.RowFilter = "Block = " + blk.ToString() + "AND Circuit = " + ci.ToString() + " AND Number > -1";
                ds.Sort = "Block,Circuit,Number ASC";
                int dsc = ds.Count;
                if (dsc == 0) continue;     // в цепи нет команд

                // комментарий
                dataTableAddRow(lad, blk, ci, 0);

                dv.RowFilter = "Block = " + blk.ToString() + "AND Circuit = " + ci.ToString();
                dv.Sort = "Block,Circuit ASC";
                // Row 0 carries the header and starts as a full horizontal wire (code 05, bits 1
                // and 4) in every cell, with i0 also showing the first instruction's Addr.
                // Contacts on row 0 and the output in the last cell overwrite these values.
                dv[0]["Comment"] = header;
                dv[0]["i0"] = "%05 A:" + ds[0]["Addr"];
                for (int i = 1; i < maxlads; i++)
                {
                    dv[0]["i" + i.ToString()] = "%05 ";
                }

                int yMax = 0, y0 = 0, yLast = 0, y1 = 0;
                int xCurr = 1;
                int xLast = 1;
                for (int dsr = 0; dsr < ds.Count; dsr++)
                {
                    String mnemonic = (string)ds[dsr]["Mnemonic"];
                    String address = (string)ds[dsr]["Address"];
                    String addr = (string)ds[dsr]["Addr"];
                    String contact = (string)ds[dsr]["Contact"];
                    String comment = (string)ds[dsr]["Comment"];
                    bool comment_added = false;
                    // Collects the pending jumps whose recorded Addr equals this instruction's
                    // Address, that is, jumps that land here; the entries stay in jLines
                    // afterwards.
                    ArrayList jList = new ArrayList();
                    for (int j = 0; j < jLines.Count; j++)
                    {
                        ArrayList l = (ArrayList)jLines[j];
                        string ja = (string)l[0];
                        if (ja == address)
                        {
                            jList.Add(l);
                        }
                    }

                    // When jumps land here, their branches are wired to the current position
                    // before the instruction itself is drawn.
                    if (jList.Count > 0)
                    {
                        // 100 is a starting value above any row or column: ym and xm track minima,
                        // yb and xb track maxima, and xa stays at 100 until the first record sets
                        // it.
                        int ym = 100, yb = 0, xm = 100, xb = 1;
                        bool jmn = false;
                        int yfrom = 0;
                        int yto = 0;
                        int xfrom = 0;
                        int xto = 100;
                        int xa = 100;
                        for (int j = 0; j < jList.Count; j++)
                        {
                            ArrayList l = (ArrayList)jList[j];
                            if ((string)l[1] == "JMN")
                            {
                                jmn = true;
                            }
                            // Record positions matter here: yto takes the recorded y0, ybyte the
                            // recorded xCurr, xto the recorded yLast and xbyte the recorded xLast.
                            yfrom = yto;
                            xfrom = xto;
                            yto = (int)l[2];
                            int ybyte = (int)l[3];
                            xto = (int)l[4];
                            int xbyte = (int)l[5];
                            // When consecutive records share the same recorded yLast, a vertical
                            // run joins their y0 rows at the recorded xLast column.
                            if (xto == xfrom) LineVert(yfrom, yto, xbyte, dv);
                            // xa keeps the y0 of the first landing jump.
                            if (xa == 100) xa = yto;

                            // yb and xb become the largest row and column any branch reached; ym
                            // and xm become the smallest recorded yLast and xLast.
                            if (yto > yb) yb = yto;
                            if (ybyte > xb) xb = ybyte;
                            if (xto < ym) ym = xto;
                            if  (xbyte < xm) xm = xbyte;
                        }

                        // Without a JMN among the records, the wire drops from the last jump row
                        // to the cursor row at xLast. With one, it drops from the smallest
                        // recorded yLast at the smallest recorded xLast.
                        if (!jmn) 
                        {
                            LineVert(yLast, y0, xLast, dv);
                        }
                        else LineVert(ym, y0, xm, dv);

                        if (xLast == xm) LineVert(yLast, y0, xLast, dv);
                        
                        // The merge column xb is at least the cursor column, and yb is at least
                        // the cursor row.
                        if (xCurr > xb) xb = xCurr;
                        if (y0 > yb) yb = y0;
                        if (!jmn)
                            LineVert(xa, y0, xb, dv);

                        // The cursor row and each non-JMN branch row are wired right to column xb
                        // so that all of them meet there. For example, a branch recorded at xCurr
                        // 3 with xb 7 gets cells i2 to i6.
                        if (xb > xCurr)
                        {
                                LineHoriz(y0, xCurr, xb, dv);
                        }

                        for (int j = 0; j < jList.Count; j++)
                        {
                            ArrayList l = (ArrayList)jList[j];
                            if ((string)l[1] == "JMN")
                                continue;
                            int ja = (int)l[2];
                            int xbyte = (int)l[3];
                            if (xb > xbyte)
                            {
                                LineHoriz(ja, xbyte, xb, dv);
                            }
                        }

                        // After a JMN the cursor moves to the largest branch row at the smallest
                        // recorded column. Otherwise it returns to the first jump's row at the
                        // merge column, and y1 moves there too.
                        if (jmn)
                        {
                            y0 = yb;
                            yLast = yb;
                            yMax = y0;
                            xCurr = xm;
                            xLast = xCurr;
                        }
                        else
                        {
                            yLast = ym;
                            y0 = xa;
                            xCurr = xb;
                            y1 = y0;
                        }
                    }

                    // Rows are added on demand so that row y0 exists before any of its cells is
                    // written.
                    if (y0 > dv.Count - 1)
                    {
                        for (int y = dv.Count; y <= y0; y++)
                            dataTableAddRow(lad, blk, ci, y);
                    }

                    switch (mnemonic)
                    {
                        // Series contacts (TNA code 20, TFA code 21) go at (y0, xCurr), with bit 4
                        // on the left neighbour and bit 1 on the right. The cursor then moves two
                        // columns right on the same row, which becomes the new y1.
                        case "TNA":
                            dv[y0]["i" + xCurr.ToString()] = "%20 " + contact + ";";
                            int val = Convert.ToInt32(((string)dv[y0]["i" + (xCurr - 1).ToString()]).Substring(1, 2), 10);
                            val |= 4;
                            dv[y0]["i" + (xCurr - 1).ToString()] = "%" + val.ToString().PadLeft(2, '0') + ((string)dv[y0]["i" + (xCurr - 1).ToString()]).Substring(3);
                            val = Convert.ToInt32(((string)dv[y0]["i" + (xCurr + 1).ToString()]).Substring(1, 2), 10);
                            val |= 1;
                            dv[y0]["i" + (xCurr + 1).ToString()] = "%" + val.ToString().PadLeft(2, '0') + ((string)dv[y0]["i" + (xCurr + 1).ToString()]).Substring(3);
                            contacts[xCurr] = y0;
                            y1 = y0;
                            xCurr += 2;
                            break;
                        case "TFA":
                            dv[y0]["i" + xCurr.ToString()] = "%21 " + contact + ";";
                            val = Convert.ToInt32(((string)dv[y0]["i" + (xCurr - 1).ToString()]).Substring(1, 2), 10);
                            val |= 4;
                            dv[y0]["i" + (xCurr - 1).ToString()] = "%" + val.ToString().PadLeft(2, '0') + ((string)dv[y0]["i" + (xCurr - 1).ToString()]).Substring(3);
                            val = Convert.ToInt32(((string)dv[y0]["i" + (xCurr + 1).ToString()]).Substring(1, 2), 10);
                            val |= 1;
                            dv[y0]["i" + (xCurr + 1).ToString()] = "%" + val.ToString().PadLeft(2, '0') + ((string)dv[y0]["i" + (xCurr + 1).ToString()]).Substring(3);
                            contacts[xCurr] = y0;
                            y1 = y0;
                            xCurr += 2;
                            break;
                        // Parallel contacts (TNO, TFO) also put bit 8 on both neighbours, plus bit
                        // 2 when below the group's first row y1, and then the cursor drops one
                        // row. Starting from %00 cells with y1=2, a TNO on row 2 makes its
                        // neighbours %12 and %09, and the next on row 3 makes them %14 and %11.
                        case "TNO":
                            dv[y0]["i" + xCurr.ToString()] = "%20 " + contact + ";";
                            val = Convert.ToInt32(((string)dv[y0]["i" + (xCurr - 1).ToString()]).Substring(1, 2), 10);
                            val |= 4;
                            val |= 8;
                            if(y0 > y1)  val |= 2;
                            dv[y0]["i" + (xCurr - 1).ToString()] = "%" + val.ToString().PadLeft(2, '0') + ((string)dv[y0]["i" + (xCurr - 1).ToString()]).Substring(3);
                            val = Convert.ToInt32(((string)dv[y0]["i" + (xCurr + 1).ToString()]).Substring(1, 2), 10);
                            val |= 1;
                            val |= 8;
                            if(y0 > y1)  val |= 2;
                            dv[y0]["i" + (xCurr + 1).ToString()] = "%" + val.ToString().PadLeft(2, '0') + ((string)dv[y0]["i" + (xCurr + 1).ToString()]).Substring(3);
                            contacts[xCurr] = y0;
                            y0++;
                            break;
                        case "TFO":
                            dv[y0]["i" + xCurr.ToString()] = "%21 " + contact + ";";
                            val = Convert.ToInt32(((string)dv[y0]["i" + (xCurr - 1).ToString()]).Substring(1, 2), 10);
                            val |= 4; val |= 8;
                            if(y0 > y1)  val |= 2;
                            dv[y0]["i" + (xCurr - 1).ToString()] = "%" + val.ToString().PadLeft(2, '0') + ((string)dv[y0]["i" + (xCurr - 1).ToString()]).Substring(3);
                            val = Convert.ToInt32(((string)dv[y0]["i" + (xCurr + 1).ToString()]).Substring(1, 2), 10);
                            val |= 1;
                            val |= 8;
                            if(y0 > y1)  val |= 2;
                            dv[y0]["i" + (xCurr + 1).ToString()] = "%" + val.ToString().PadLeft(2, '0') + ((string)dv[y0]["i" + (xCurr + 1).ToString()]).Substring(3);
                            contacts[xCurr] = y0;
                            y0++;
                            break;

                        // TNE and TFE close a parallel group: the left neighbour gets bits 4 and 2
                        // and the right gets bits 1 and 2. Then y0 returns to y1 and xCurr moves
                        // two columns right.
                        case "TNE":
                            dv[y0]["i" + xCurr.ToString()] = "%20 " + contact + ";";
                            val = Convert.ToInt32(((string)dv[y0]["i" + (xCurr - 1).ToString()]).Substring(1, 2), 10);
                            val |= 6;
                            dv[y0]["i" + (xCurr - 1).ToString()] = "%" + val.ToString().PadLeft(2, '0') + ((string)dv[y0]["i" + (xCurr - 1).ToString()]).Substring(3);
                            val = Convert.ToInt32(((string)dv[y0]["i" + (xCurr + 1).ToString()]).Substring(1, 2), 10);
                            val |= 3;
                            dv[y0]["i" + (xCurr + 1).ToString()] = "%" + val.ToString().PadLeft(2, '0') + ((string)dv[y0]["i" + (xCurr + 1).ToString()]).Substring(3);
                            contacts[xCurr] = y0;
                            yMax = y0;
                            y0 = y1;
                            xCurr += 2;
                            break;
                        case "TFE":
                            dv[y0]["i" + xCurr.ToString()] = "%21 " + contact + ";";
                            val = Convert.ToInt32(((string)dv[y0]["i" + (xCurr - 1).ToString()]).Substring(1, 2), 10);
                            val |= 6;
                            dv[y0]["i" + (xCurr - 1).ToString()] = "%" + val.ToString().PadLeft(2, '0') + ((string)dv[y0]["i" + (xCurr - 1).ToString()]).Substring(3);
                            val = Convert.ToInt32(((string)dv[y0]["i" + (xCurr + 1).ToString()]).Substring(1, 2), 10);
                            val |= 3;
                            dv[y0]["i" + (xCurr + 1).ToString()] = "%" + val.ToString().PadLeft(2, '0') + ((string)dv[y0]["i" + (xCurr + 1).ToString()]).Substring(3);
                            contacts[xCurr] = y0;
                            yMax = y0;
                            y0 = y1;
                            xCurr += 2;
                            break;
                        // A JMN is recorded for the instruction at its Addr, and a vertical wire
                        // joins the previous jump point to the cursor. The jump point then moves
                        // to the cursor, while the cursor itself stays put.
                        case "JMN":
                            jList = new ArrayList();
                            jList.Add(addr);
                            jList.Add("JMN");
                            jList.Add(y0);
                            jList.Add(xCurr);
                            jList.Add(yLast);
                            jList.Add(xLast);
                            jLines.Add(jList);
                            LineVert(yLast, y0, xLast, dv); 
                            xLast = xCurr;
                            yMax = yLast = y0;
                            y1 = y0;
                            break;
                        // JMY is recorded the same way, then restarts the cursor at column xLast
                        // on the row below the deepest contact placed between xLast and xCurr. For
                        // example, contacts at rows 0 and 2 in that span put y0 at 3.
                        case "JMY":
                            jList = new ArrayList();
                            jList.Add(addr);
                            jList.Add("JMY");
                            jList.Add(y0);
                            jList.Add(xCurr);
                            jList.Add(yLast);
                            jList.Add(xLast);
                            LineVert(yLast, y0, xLast, dv); 
                            jLines.Add(jList);
                            yMax = 0;
                            if (xCurr > xLast)
                            {
                                for (int i = xCurr; i >= xLast; i--)
                                    if (contacts[i] > yMax)
                                        yMax = contacts[i];
                            }
                            else
                            {
                                for (int i = xCurr; i <= xLast; i++)
                                    if (contacts[i] > yMax)
                                        yMax = contacts[i];
                            }
                            xCurr = xLast;
                            yMax++;
                            y0 = yMax;
                            if (y0 > dv.Count - 1)
                            {
                                for (int y = dv.Count; y <= y0; y++)
                                    dataTableAddRow(lad, blk, ci, y);
                            }
                            y1 = y0;
                            break;
                        // Outputs put code 30 (YON), 31 (TIM), 32 (CTR) or 33 (FON) in the last
                        // cell of row 0, and the instruction's comment goes into row 0's Data.
                        // Mnemonics with no case here draw nothing.
                        case "YON":
                            dv[0]["i" + (maxlads-1).ToString()] = "%30 " + contact + ";";
                            dv[0]["Data"] = comment;
                            comment_added = true;
                            break;
                        case "TIM":
                            dv[0]["i" + (maxlads-1).ToString()] = "%31 " + contact + ";";
                            dv[0]["Data"] = comment;
                            comment_added = true; 
                            break;
                        case "CTR":
                            dv[0]["i" + (maxlads-1).ToString()] = "%32 " + contact + ";";
                            dv[0]["Data"] = comment;
                            comment_added = true;
                            break;
                        case "FON":
                            dv[0]["i" + (maxlads-1).ToString()] = "%33 " + contact + ";";
                            dv[0]["Data"] = comment;
                            comment_added = true;
                            break;
                    }

                    // The first output finishes the circuit: the scratch rows are copied into dt
                    // and the instruction loop stops. Later instructions of the circuit are not
                    // drawn, and a circuit with no output adds no rows.
                    if(comment_added)
                    {
                        if (maxstring < (xCurr+2))
                            maxstring = (xCurr+2);
                        for (int k = 0; k < lad.Rows.Count; k++)
                        {
                            // Rows are rebuilt with dt.NewRow because a DataRow belongs to one
                            // table, and lad's rows are cleared for the next circuit.
                            System.Data.DataRow dr = this.dt.NewRow();

                            dr["Block"] = (int)lad.Rows[k]["Block"];
                            dr["Circuit"] = (int)lad.Rows[k]["Circuit"];
                            dr["Number"] = (int)lad.Rows[k]["Number"];
                            dr["Data"] = (string)lad.Rows[k]["Data"];
                            dr["Comment"] = (string)lad.Rows[k]["Comment"];
                            for (int z = 0; z < maxlads; z++)
                            {
                                dr["i" + z.ToString()] = (string)lad.Rows[k]["i" + z.ToString()];
                            }

                            this.dt.Rows.Add(dr);
                        }
                        break;
                    }
                }
            }

            // Two messages end the run: first the grid width maxstring as a decimal string, then
            // the completion text.
            if (callback != null)
            {
                callback.Invoke(maxstring.ToString());
                callback.Invoke("Import LAD Ok.");
            }
        }
    }
}
