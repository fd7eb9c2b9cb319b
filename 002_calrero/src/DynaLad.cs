using System;
using System.Data;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
#pragma warning disable 219,108

namespace calrero
{
	/// <summary>
	/// Summary description for DynaLad.
	/// </summary>
	public class DynaLad
	{
		private LadEditor ed;
		private DataTable			tOut;
		private DataView			d;
		private DataView			x;
		private int					cRows;
		private ArrayList			HashLads = new ArrayList();
		private ArrayList			LadNames = new ArrayList();
		private ArrayList			ClipNames = new ArrayList();
		int[][]						Circuit;
		int[][]						Clipped;
		private int					srow			= 0;
		private int					scol			= 0;
		private int					selrow			= 0;
		private int					selcol			= 0;
		private int					selwidth		= 0;
		private int					selheight		= 0;
		public  const int			ptsize			= 10;
		private int					selObject		= -1;
		private int					selElement		= -1;
		private int					ci				= -1;
		private int					cj				= -1;
		private int					laditems		=  0;
		private int					seltype			=  0;
		private int[]				SelectedItems;
		private int					SelectedCount	= 0;
		public	int[]				ptels;
		public	int					ptcount			= 0;
		private int					blk				= -1;
		private int					blkx			= -1;
		private int					circ			= 0;
		public	bool				fromclip		= false;
		private int					maxlads			= 64;
		private int					[]SubX;
		private int					[]SubY;
		public	bool				errlad			= false;
		public	string				errtxt			= "";
		private int					[]cResult;
		public	string				crlf			= "\r\n";
		private Queue				edqueue;
		private Random				random;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="ed">Reference to LadEditor window</param>
		public DynaLad(LadEditor ed)
		{
			this.ed = ed;
			edqueue = ed.edqueue;
			random	= new Random();
		}
		/// <summary>
		/// Property for accessing current circuit
		/// </summary>
		public int CurrentCircuit
		{
			get { return circ; }
		}
		/// <summary>
		/// Blocks thread until it gets access to edit queue
		/// </summary>
		/// <param name="circuit"> Current circuit?</param>
		private void IsMyTurn(int circuit)
		{
			Queue	edq = Queue.Synchronized(edqueue);
			string	id;
			string	nowis;

			id		= String.Format("{0}-{1}",circuit,random.Next());
			edq.Enqueue(id);
			while(true)
			{
				nowis = (string)edq.Peek();
				if(nowis == id)
					break;
				Thread.Sleep(100);
			}
		}
		/// <summary>
		/// Synch method Dequeue for editqueue
		/// </summary>
		private void FinishTurn()
		{
			Queue edq = Queue.Synchronized(edqueue);
			edq.Dequeue();
		}
		/// <summary>
		/// Sets new circuit for editing
		/// Called from LadEditor.getCircuit()
		/// Comes as an answer to OPEN ONE event from Tasm.dll on the hardware 
		/// </summary>
		/// <param name="block">Block number</param>
		/// <param name="circuit">Circuit number</param>
		/// <param name="dt">Pointer to datatable containing circuit</param>
		/// <returns>Errors if there are any errors</returns>
		public bool SetCircuit(int block, int circuit, DataTable dt)
		{
			IsMyTurn(circ);
			try
			{
				DrawSelection(" ");
				d				= new DataView(dt);
				errlad			= false;
				errtxt			= "";
				blk				= block;
				circ			= circuit;
				d.RowFilter		= "Block = " + blk.ToString() + " AND Circuit = " + circ.ToString() + " AND Number > -1";
				d.Sort			= "Block,Circuit,Number ASC";
				if(d.Count > 0) 
				{
					Analyze();
					tOut = dt.Clone();
					tOut.Clear();
					x = new DataView(tOut);
					Synthesis();
				}
			}
			finally
			{
				FinishTurn();
			}
			if(errlad) MessageBox.Show(errtxt);
			return errlad;
		}
		/// <summary>
		/// Finds a circuit that contains given element
		/// </summary>
		/// <param name="id"> Element ID to look for</param>
		/// <param name="sub"> Must be 0 if looking for an element Must be id if looking for a subcircuit</param>
		private void FindCircuit(int id, int sub)
		{
			int	j = 0;
			int	i = 0;
			int k = 0;
			int e = 0;

			for(i=0;i<=64;i++)
			{
				if(Circuit[i][0]==0) break;
				for(j=1;j<128;j++)
				{
					k=Math.Abs(Circuit[i][j]);
					if(k == 0) break;
					if(k == id) 
					{
						ci = i;
						cj = j;
						if(sub == 0)
						{
							selObject=id;
							selwidth=1;
							selheight=1;
						}
						else
						{
							cj			= 0;
							e			= Circuit[ci][0]%1000;
							selElement	= Circuit[ci][0];
							if(e >= 0)
							{
								ci=0;
								for(int	r=LastCircuit()-1;r>=0;--r)
								{
									bool f=false;
									for(int q=1; q<64; q++)
									{
										if(Circuit[r][q] == 0) break;
										if(Circuit[r][q] == selElement) 
										{
											cj=q;
											f=true;
											break;
										}										
									}
									if(f) 
									{
										ci=r;
										break;
									}
								}
							}
							selObject=selElement;
						}
						return;
					}
				}
			}
			ci = -1;
			cj = -1;
		}
		/// <summary>
		/// Another version of FindCircuit method 
		/// </summary>
		/// <param name="eid"> Id of an element to look for</param>
		/// <param name="ci"> I position of the element</param>
		/// <param name="cj"> J position of the element</param>
		private void FindCircuit(int eid, ref int ci, ref int cj)
		{
			int	j;
			int	i;
			int k;
			int aeid;

			aeid = Math.Abs(eid);
			for(i=0;i<=64;i++)
			{
				if(Circuit[i][0] == 0) break;
				for(j=1;j<128;j++)
				{
					k = Math.Abs(Circuit[i][j]);
					if(k == 0) break;
					if(k == aeid) 
					{
						ci = i;
						cj = j;
						return;
					}
				}
			}
			ci = -1;
			cj = -1;
		} // FindCircuit(id, i, j)
		/// <summary>
		/// Gives back current number of selected elements
		/// </summary>
		/// <returns>SelectedCount</returns>
		public int GetSelCount()
		{
			return SelectedCount;
		}
		/// <summary>
		/// Selects and marks an area on the ladder diagram
		/// </summary>
		/// <param name="row0"> 1st row of the area</param>
		/// <param name="col0"> 1st col of the area</param>
		/// <param name="row1"> last row of the area</param>
		/// <param name="col1"> last col of the area</param>
		/// <param name="sel_type"> If 0 starts from left else starts from right</param>
		public void SetSelection(int row0, int col0, int row1, int col1, int sel_type)
		{
			int x,y,idx;

			if(errlad) return;
			if(row1 < 0) row1 = row0;
			if(col1 < 0) col1 = col0;
			seltype = sel_type;
			if(row0 > row1) {x = row0;row0 = row1;row1 = x;}
			if(col0 > col1) {y = col0;col0 = col1;col1 = y;}
			SelectedItems  = new int[100];
			SelectedCount	= 0;
			selrow			= row0;
			selcol			= col0;
			y				= 0;
			for(x=row0;x<=row1;x++)
			{
				for(y=col0;y<=col1;y++)
				{
					idx = GetHashIndex(x,y);
					if(idx != -1) SelectedItems[SelectedCount++] = idx;
				}
			}
			SelectedItems[SelectedCount] = 0; //Just to avoid errors in loops
		} // SetSelection(row0, col0, row1, col1)
		/// <summary>
		/// Looks if two clicked points are connected by a line that could be used for Parallel Connection
		/// </summary>
		/// <param name="r0"> Row 1</param>
		/// <param name="c0"> Col 1</param>
		/// <param name="r1"> Row 2</param>
		/// <param name="c1"> Col 2</param>
		/// <returns> Number of points on which an element could be connected</returns>
		public int AvailablePoints(int r0, int c0, int r1, int c1)
		{
			if(GetLadType(r0,c0)==0)return 0;
			if(GetLadType(r1,c1)==0)return 0;
			return AvailablePointsSub(r0,c0,r1,c1,0);
		} // AvailablePoints(r0,c0,r1,c1)
		/// <summary>
		/// Looks for the very first point of the Parallel Connection
		/// </summary>
		/// <param name="s0"></param>
		/// <param name="ci0"></param>
		/// <param name="cj0"></param>
		public void LeftUp(ref int s0, ref int ci0, ref int cj0)
		{
			while(ci0 != -1)
			{
				if(cj0 != 1 && Circuit[ci0][0] > 1999) break;
				s0 = Circuit[ci0][0];
				ci0 = -1;
				cj0 = -1;
				FindCircuit(s0, ref ci0, ref cj0);
				if(ci0 == -1) return;
				s0 = Circuit[ci0][cj0];
				if(Circuit[ci0][0] > 1999) 
				{
					break;
				}
			}
		}
		/// <summary>
		/// Looks for the very last point of the Parallel Connection
		/// </summary>
		/// <param name="s1"></param>
		/// <param name="ci1"></param>
		/// <param name="cj1"></param>
		public void RightUp(ref int s1, ref int ci1, ref int cj1)
		{
			while(ci1 != -1)
			{
				if(Circuit[ci1][cj1+1] != 0 && Circuit[ci1][0] > 1999) break;
				s1 = Circuit[ci1][0];
				ci1 = -1;
				cj1 = -1;
				FindCircuit(s1, ref ci1, ref cj1);
				if(ci1 == -1) return;
				s1 = Circuit[ci1][cj1];
				if(Circuit[ci1][0] > 1999) 
				{
					break;
				}
			}
		}
		/// <summary>
		/// Looks if the two given points are connected with a Parallel Connection line
		/// Called from AvailablePoints(r0, c0, r1, c1)
		/// </summary>
		/// <param name="r0"> First row</param>
		/// <param name="c0"> First col</param>
		/// <param name="r1"> Last row</param>
		/// <param name="c1"> Last col</param>
		/// <param name="lev"></param>
		/// <returns> Number of available points</returns>
		public int AvailablePointsSub(int r0, int c0, int r1, int c1, int lev)
		{
			// Current circuits to look in
			// i0 - index of 1st, i1 - index of 2nd
			int i0 = -1, i1 = -1;
			// Current places to look at
			// j0 - index of 1st, j1 - index of 2nd
			int j0 = -1, j1 = -1;
			int selType0 = 2; // Type of 1st selection 1 is left selection and 2 is right
			int selType1 = 1; // Type of 2nd
			int sel0 = Math.Abs(FindAtPoint(r0, c0, selType0));
			int sel1 = Math.Abs(FindAtPoint(r1, c1, selType1));
			int r = 0, r1a = 0;
			int c = 0, c1a = 0;
			int jA0 = GetHashJ(sel0);
			int jA1 = GetHashJ(sel1);
			int s0 = 0, s1 = 0;

			if(jA0 <= jA1)
			{
				r = r0; r1a = r1; c = c0; c1a = c1;
			}
			else
			{
				r = r1; r1a = r0; c = c1; c1a = c0;
			}
			ptels = new int[64];	// as many as a row of Circuit holds
			ptcount = 0; // No points found yet
			s0 = FindAtPoint(r, c, selType0); // Gets the value at the point
			int ssign0 = Math.Sign(s0);
			s0 = Math.Abs(s0);
			FindCircuit(s0, ref i0, ref j0);

			s1 = FindAtPoint(r1a, c1a, selType1); // Gets the value at the point
			int ssign1 = Math.Sign(s1);
			s1 = Math.Abs(s1);
			FindCircuit(s1,ref i1, ref j1);   // Now we know the exact position in the circuits
			while(i0 != i1)
			{
				if(i0 > i1)
				{
					int sel0Old = s0;
					LeftUp(ref s0, ref i0, ref j0);
					if(sel0Old == s0) break;
				}
				else if(i0 < i1)
				{
					int sel1Old = s1;
					RightUp(ref s1, ref i1, ref j1);
					if(sel1Old == s1) break;
				}
				else if(i0<0 || i1<0 || j0<0 || j1<0) break;
			}

			// Length of the circuit holding the first point
			int len0 = CircLength(s0);
			Dresult("длина цепи: " + len0.ToString() + crlf + 
				"s0:" + s0.ToString() + " " + i0.ToString() + "," + j0.ToString() + crlf + 
				"s1:" + s1.ToString() + " " + i1.ToString() + "," + j1.ToString()); 
			if(len0 <= 0) return 0; // no selection if length is 0 or less
			// Look for first selection but not till the end if it has a Parall Conn line in it
			if(i0 == i1) 
			{
				for(c = 0; ; c += ssign0) 
				{
					if(j0+c<1 || Circuit[i0][j0+c] == 0) break;
					ptels[ptcount++] = Circuit[i0][j0+c];
					if(j0+c == j1) break;
				}
				if(ptcount == 1 && ssign0 == ssign1)
				{
					ptcount = 0;
					ptels[0] = 0;
				}
				return ptcount;
			} // if(i0 == i1) 
			return 0;
		}
		/// <summary>
		/// Makes a Parallel Connection with a line
		/// </summary>
		/// <param name="direction"> First or last column</param>
		/// <param name="ladtype"> Contact or Coil</param>
		public void Connect(int direction, int ladtype)
		{
			string lad = "%20 C:;";
			if(ladtype == 1) lad = "%21 C:;";
			IsMyTurn(circ);
			try
			{
				FindCircuit(Math.Abs(ptels[0]), 0);
				if(ci < 0)
				{
					return;
				}
				InsertParall(ci, cj, lad, direction);
				Synthesis();
				Analyze();
			}
			finally
			{
				FinishTurn();
			}
		} // Connect()
		/// <summary>
		/// Looks for the very last circuit
		/// </summary>
		/// <returns></returns>
		private int LastCircuit()
		{
			int	x;

			for(x = 0; x < 128; x++)
				if(Circuit[x][0] == 0)
				{
					break;
				}
			return x;
		} // LastCircuit();

		/// <summary>
		/// Deletes subcircuits that do not shown up in any other circuit
		/// </summary>
		/// <param name="Circuit">Pointer to the data array for editing</param>
		private void DelUnusedCircuits(ref int[][] Circuit)
		{
			ArrayList		usedids = new ArrayList();
			int [][]		Circuit1;
			int				i1;

			// Creating new array
			Circuit1 = new int[128][];
			for(i1 = 0; i1 < 128; i1++)
				Circuit1[i1] = new int[64];
			// Looking for the id-s that are in use
			for(i1 = 0; ; i1++)
			{
				if(Circuit[i1][0] == 0) break;
				if(Circuit[i1][1] != 0) 
				{
					usedids.Add(Circuit[i1][0]%1000);
				}
			}
			usedids.Sort();
			for(i1 = 0; ; i1++)
			{
				if(Circuit[i1][0] == 0) break;
				for(int j1 = 0; ; j1++)
				{
					int e1 = Circuit[i1][j1];
					if(e1 == 0) break;
					if(e1 > 999)
					{
						int f1 = e1 % 1000;
						int g1 = usedids.IndexOf(f1);
						if(g1 > -1)
						{
							Circuit[i1][j1] = e1 - f1 + g1;
						}
					}
					int cid = Circuit[i1][0]%1000;
					if(Circuit[i1][1] != 0) // If subcircuit is empty it won't go into a new list
					{
						int x1 = 0;
						while(true)
						{
							if(Circuit[i1][x1] == 0) break;
							Circuit1[cid][x1] = Circuit[i1][x1];
							x1++;
						} // while(true)
					} // if(Circuit[i1][1] != 0)
				} // for(int j1 = 0; ; j1++)
			} // for(i1 = 0; ; i1++)
			Circuit = Circuit1;
		} // void DelUnusedCircuits(ref int[][] Circuit)
		/// <summary>
		/// Deletes element at current selection position
		/// </summary>
		public void DeleteItem(int ci, int cj)
		{
			if(ci == -1) return;
			if(cj == 0) return;
			int k=cj;

			for(;k<=64;k++) if(Circuit[ci][k]==0) break;
			int cid = 0;
			dbgMsg("Длина цепи " + k.ToString());
			switch(k)
			{
				case 2:
					dbgMsg("Последний элемент цепи " + Circuit[ci][0].ToString());
					cid = ci;
					Circuit[ci][1] = 0;
					FindCircuit(Circuit[ci][0], ref ci, ref cj);
					if(ci<1) return;
					break;
				case 3:
					dbgMsg("Предпоследний элемент цепи " + Circuit[ci][0].ToString());
					if(ci==0) break;
					int aCir = Circuit[ci][2];
					if(cj==2) aCir=Circuit[ci][1];
					Circuit[ci][1]=0;
					cid = ci;
					FindCircuit(Circuit[ci][0], ref ci, ref cj);
					if(aCir<1000) Circuit[ci][cj]=aCir;
					else
					{
						int cid1 = aCir%1000;
						Circuit[ci][cj]=Circuit[cid1][1];
						Circuit[cid1][1]=0;
						for(int j=2; ; j++)
						{
							int aa = Circuit[cid1][j];
							Circuit[cid1][j]=0;
							if(aa == 0) break;
							InsOneToCircuit(ci, cj+j-1, aa);
						}
					}
					return;
			}
			for(int j=cj;j<=k;j++) Circuit[ci][j]=Circuit[ci][j+1];
		}
		/// <summary>
		/// Adds parallel connection and creates subcircuits where needed
		/// </summary>
		/// <param name="ci0"> i position of the start element</param>
		/// <param name="cj0"> j position of the start element</param>
		/// <param name="lad"></param>
		/// <param name="dir"></param>
		private void InsertParall(int ci0, int cj0, string lad, int dir)
		{
			AddHash(0,0,lad);
			int ci=ci0;
			int cj=cj0;
			int selEl=Math.Abs(Circuit[ci][cj]);
			int clength = CircLength(selEl);
			int j;

			string[] x = new string[8];
			x[0] = "clen=";
			x[1] = clength.ToString();
			x[2] = " ptcount =";
			x[3] = ptcount.ToString();
			x[4] = " dir =";
			x[5] = dir.ToString();
			x[6] = " lad=";
			x[7] = lad;
			dbgMsg(String.Concat(x));
			if(Circuit[ci][0] > 1999 && clength == ptcount)
			{
				FindSub(Circuit[ci][0]);
				ci=this.ci;
				cj=this.cj;
			}
			if(Circuit[ci][0] < 2000)
			{
				if(dir == 1) cj++;
				InsOneToCircuit(ci, cj, GetHashIndex(0,0));
			}
			else
			{
				int cLast = LastCircuit();
				int ee;
				if(ptcount == 1)
					ee = Circuit[ci][cj];
				else
					ee = 2000+cLast+1;
				Circuit[ci][cj] = Circuit[cLast][0] = 1000+cLast;
				if(dir == 0)
				{
					Circuit[cLast][1] = GetHashIndex(0,0);
					Circuit[cLast][2] = ee;
				}
				else
				{
					Circuit[cLast][1] = ee;
					Circuit[cLast][2] = GetHashIndex(0,0);
				}
				if(ptcount>1)
				{
					int cii=-1;
					int cjj=-1;
					Circuit[cLast+1][0]= ee;
					for(j=0; j<ptcount; j++)
					{
						cii = -1;
						cjj = -1;
						FindCircuit(Math.Abs(ptels[j]), ref cii, ref cjj);
						DeleteItem(cii, cjj);
						Circuit[cLast+1][j+1]=ptels[j];
					}
				} // if(ptcount>1)
			} // Parall conn into a subcircuit
		} // InsertParall()
		/// <summary>
		/// 
		/// </summary>
		/// <param name="ci"></param>
		/// <param name="cj"></param>
		/// <param name="el"></param>
		private void InsOneToCircuit(int ci, int cj, int el)
		{
			int k=cj;

			for(;k<=64;k++) if(Circuit[ci][k]==0) break;
			for(int j=k;j>cj;j--) Circuit[ci][j]=Circuit[ci][j-1];
			Circuit[ci][cj]=el;
		}
		/// <summary>
		/// Calculates the length of Absolutely ANY circuit (main subcircuit or a subcircuit)
		/// </summary>
		/// <param name="el"></param>
		/// <returns></returns>
		private int CircLength(int el)
		{
			int ci = -1;
			int cj = -1;
			int j = 0;
			FindCircuit(el, ref ci, ref cj);
			if(ci == -1) return 0;
			while(true)
			{
				if(Circuit[ci][j+1] == 0) break;
				j++;
			}
			return j;
		}
		/// <summary>
		/// Calculates the length of the circuit holding a single element
		/// </summary>
		/// <param name="el"></param>
		/// <returns>Length of the circuit</returns>
		private int CircLengthOld( int el)
		{
			int ci = -1;
			int cj = -1;
			int j  =  0;
			if(el<1000)
			{
				FindCircuit(el, ref ci, ref cj);
				if(ci == -1) return 0;
				while(true)
				{
					if(Circuit[ci][j+1] == 0) break;
					j++;
				}
			}
			return j;
		}

		/// <summary>
		/// Resets current selection and makes no elements selected
		/// </summary>
		public void ResetSelection()
		{
			SelectedCount = 0;
		} // ResetSelection()
		/// <summary>
		/// Copies selected lad elements to circuit clip
		/// </summary>
		private void ClipCopy()
		{
			int j,k;

			Clipped = new int[128][];
			for(j = 0; j < 128; j++)
				Clipped[j] = new int[64];
			for(j=0; j<64; j++)
			{
				for(k=0; k<128; k++)
				{
					Clipped[j][k] = Circuit[j][k];
					if(Circuit[j][k]==0) break;
				}
			}
		}
		/// <summary>
		/// swapping Clipped and Circuit
		/// </summary>
		private void ClipSwap()
		{
			if(Clipped == null) return;
			int temp = 0;
			for(int j=0; j<64; j++)
			{
				for(int k=0; k<128; k++)
				{
					temp = Clipped[j][k];
					Clipped[j][k] = Circuit[j][k];
					Circuit[j][k] = temp;
					if(Clipped[j][k]==0 && temp==0) break;
				}
			}
		}
		/// <summary>
		/// Copies all selected elements to the clip
		/// </summary>
		public void CopySelected()
		{
			int				i, j;
			int				k=0;
			int				laditem=laditems;
			int				e;

			if(SelectedCount == 0) return;

			ClipCopy();
			Dresult("Clip copy");
			for(i = 0; i < laditem; i++)
			{
				for(j = 0; j < SelectedCount; j++)
				{
					if(i+1 == SelectedItems[j])
					{
						break;
					}
				}
				if(j == SelectedCount)
				{
					e = -1;
					k = -1;
					FindCircuit(i+1, ref e, ref k);
					DeleteItem(e,k);
				}
			}
			ClipNames = new ArrayList();
			ClipNames.Add(LadNames[0]);
			for(i=0;i<SelectedCount;i++)
			{
				j=-1;
				k=-1;
				int el=SelectedItems[i];
				ClipNames.Add(LadNames[el]);
				FindCircuit(el, ref j, ref k);
				if(j!=-1)Circuit[j][k]=i+1;
			}
			DelUnusedCircuits(ref Circuit);
			Cresult("Copy:");
			ClipSwap();
		}
		/// <summary>
		/// Cuts all selected elements out
		/// </summary>
		public void CutSelected()
		{
			IsMyTurn(circ);
			try
			{
				CopySelected();
				DeleteSelected();
				Synthesis();
				Analyze();
			}
			finally
			{
				FinishTurn();
			}
		}

		/// <summary>
		/// Deletes all selected elements/
		/// </summary>
		public void DeleteSelected() {	if(SelectedCount > 0) ReplaceSelected("");	}

		/// <summary>
		/// Replaces selection block with a new element
		/// </summary>
		/// <param name="lad"> lad element to add</param>
		public void ReplaceSelected(string lad)
		{
			ReplaceSelectedSub(lad);
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="lad"></param>
		public void ReplaceSelectedSub(string lad)
		{
			if(SelectedCount == 0)
			{
				string ss = lad;
				if(lad == "Paste") 
				{
					ss = "";
				}
				AddElement(ss);
				return;
			}
			bool par=false;
			if(lad == "" || lad == "Paste") par=true;
			if(!par)AddHash(0, 0, lad);
			Dresult("ReplaceSelected start");
			for(int i = 0; i < SelectedCount; i++)
			{

				FindCircuit(SelectedItems[i], 0);
				if(((!par)||(lad == "Paste")) && i == 0)
				{
					if(lad != "Paste")
					{
						if(ci < 0 || cj < 0) 
						{
							MessageBox.Show("Позиция элемента не указана","Ошибка добавления элемента");
							return;
						}
						int elel = Math.Abs(Circuit[ci][cj]);
						if(elel > -1)
						{
							string elname = (string)LadNames[elel];
							elname  = lad.Substring(0,3) + elname.Substring(3);
							LadNames[elel] = elname;
						}
						else
						{
							Circuit[ci][cj] = GetHashIndex(0,0);
						}
					}
					else
					{
						ClipPaste(ci, cj);
					}
				}
				else
				{
					DeleteItem(ci, cj);
				}
				Dresult("ReplaceSelected loop " + i.ToString());
			}
			Synthesis();
			Analyze();
			Dresult();
			ResetSelection();
		} // ReplaceSelectedSub(lad)
		/// <summary>
		/// Finally finds out type of the item at current marked position
		/// </summary>
		public void DeleteItem()
		{
			if(errlad || ci==-1 || cj==0) return;

			int k=cj;
			for(;k<=64;k++) if(Circuit[ci][k]==0) break;

			if(k < 3)
			{
				Circuit[ci][1]=0;
				FindSub(Circuit[ci][0]);
				if(ci<1) return;
			}
			for(int j=cj;j<=k;j++) Circuit[ci][j]=Circuit[ci][j+1];
		} // DeleteItem()
		public int FindAtPoint(int selrow, int selcol, int seltype)
		{
			int multipl			= 0;
			int pointelement	= -1;
			int j;

			if(seltype == 1)	multipl = -1;
			else				multipl = 1;

			pointelement = -1;
			j = 1;						
			// Looking at one direction
			for(; j < ptsize; j++)
			{ // Looking through each 
				int tstcol = selcol + j * multipl;
				if(tstcol < 1 || tstcol > 64) break; // 64 instead of maxlads
				pointelement = GetHashIndex(selrow, tstcol);
				if(pointelement != -1) break; //
			} // for(j = 1; j < ptsize; j++)
			// Looking at the other direction
			if(pointelement == -1)
			{
				multipl *= -1;
				j = 1;
				for(j = 1; j < ptsize; j++)
				{
					int tstcol = selcol + j * multipl;
					if((tstcol)<1 || (tstcol)>64) break; // 64 instead of maxlads
					pointelement = GetHashIndex(selrow, tstcol);
					if(pointelement != -1) break;
				}
			}
			return pointelement*multipl; // return the first found or -1
		}
		/// <summary>
		/// Main method that analysis ladder diagram and adds an instance of an element
		/// </summary>
		/// <param name="lad"></param>
		public void AddElement(string lad)
		{
			IsMyTurn(circ);
			try
			{
				AddElementSub(lad);
			}
			finally
			{
				FinishTurn();
			}
		}
		/// <summary>
		/// Subsidiary method to add Element
		/// </summary>
		/// <param name="lad"></param>
		public void AddElementSub(string lad)
		{
			if(errlad) return;
			int selel = 0;
			int j     = 0;
			int k     = 0;
			// Defining type of selection
			if(seltype == 1) j = -1; else j = 1;
			// Looking for selection position
			k = 1;
			selel = -1;
			for (; k<ptsize; k++) // Looking for a position through each of the indices
			{ 
				int kcol = selcol + k * j;
				if(kcol < 1 || (kcol) > 64) 
					break;
				selel = GetHashIndex(selrow, kcol);
				if(selel != -1) break;
			}

			if(selel == -1)
			{
				j *= -1;
				k = 1;
				for(; k < ptsize; k++)
				{ 	// Looking for a position through each of the indices
					int kcol = selcol + k * j;
					if(kcol < 1 || (kcol) > 64) 
						break;
					selel = GetHashIndex(selrow, kcol);
					if(selel != -1) break;
				}
			} 
			if(selel == -1) // Could not find selected position
			{
				if(laditems < 2)
				{
					if(lad == "")
					{
						LadNames = new ArrayList();
						for(int i=0; i<ClipNames.Count; i++)
							LadNames.Add(ClipNames[i]);
						if(ClipNames != null) ClipSwap();
					}
					else
					{
						AddHash(0, 0, lad); // add selected lad element to hash
						Circuit[0][1] = GetHashIndex(0, 0);
					}
					Synthesis();
					Analyze();
				}
				return;
			}
			// Finding selected position in circuits
			FindCircuit(selel, 0);
			if(ci == -1)
			{
				return;
			}
			cj		= Math.Max(cj,1);
			if(lad != "") AddHash(0, 0, lad); // add selected lad element to hash

			int cir = Circuit[ci][0];

			if(j == 1) // insert to the right
			{
				if(cj == 1)
				{
					if(seltype == 1)
					{
						if(ci>0)
						{
							if(Circuit[ci][0]<2000)
								FindSub(Circuit[ci][0]);
							else
							{
								FindSub(Circuit[ci][0]); // because there are two subcircuits
								FindSub(Circuit[ci][0]); // because there are two subcircuits
							}
						}
						Insert(ci, cj, lad);
					}
					else
						Insert(ci, cj, lad);
				}
				else
					Insert(ci, cj, lad);
			} // if(add right)
			else // j == -1 - insert to the left
			{
				if(Circuit[ci][cj+1] == 0 || Circuit[ci][0]<2000)
				{
					if(seltype == 1)
					{
						if(Circuit[ci][0]>1999) Insert(ci, cj+1, lad);
						else Insert(ci, cj, lad);
					}
					else
					{
						if(ci>0) // Select a sub-circuit
						{
							if(Circuit[ci][0]<2000)
							{
								FindSub(Circuit[ci][0]);
								int kk=0;
								for(;kk<64;kk++)
								{
									if(Circuit[ci][kk]==0) break;
								}
								if(kk==2) 
								{
									FindSub(Circuit[ci][0]);
									FindSub(Circuit[ci][0]);
								}
							}
							else
							{
								FindSub(Circuit[ci][0]);
								FindSub(Circuit[ci][0]);
							}
						}
						Insert(ci, cj+1, lad);
					}
				}
				else
					Insert(ci, cj+1, lad);
			} // if(add left)
			Synthesis();
			Analyze();
			Dresult();
		} // AddElementSub(lad)
		/// <summary>
		/// 
		/// </summary>
		/// <param name="ci"></param>
		/// <param name="cj"></param>
		/// <param name="lad"></param>
		private void Insert(int ci, int cj, string lad)
		{
			int cLast;
			int k;
			int j;
			int el;

			if(Circuit[ci][0]<2000) //Main - creating sub circuit
			{
				for(cLast=0;cLast<128;cLast++) if(Circuit[cLast][0]==0) break;
				el=Circuit[ci][cj];
				Circuit[ci][cj]=Circuit[cLast][0]=2000+cLast;
				if(seltype == 2)
				{
					if(lad!="")	Circuit[cLast][1] = GetHashIndex(0, 0);
					else		ClipPaste(cLast, 1);
					Circuit[cLast][2] = el;
				}
				else
				{
					Circuit[cLast][1] = el;
					if(lad!="")	Circuit[cLast][2] = GetHashIndex(0, 0);
					else		ClipPaste(cLast, 2);
				}
				return;
			}
			// sub-circuit
			for(k=cj;k<=64;k++) if(Circuit[ci][k]==0) break;     
			for(j=k;j>cj;j--) Circuit[ci][j]=Circuit[ci][j-1];
			if(lad!="")	Circuit[ci][cj] = GetHashIndex(0, 0);
			else		ClipPaste(ci, cj);
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="ci"></param>
		/// <param name="cj"></param>
		private void ClipPaste(int ci, int cj)
		{
			if(Clipped == null) return;
			int len0	= LadNames.Count;
			int len1	= ClipNames.Count;
			int j, k;
			int g;
			int cLast	=LastCircuit();
			int h;

			for(j=1; j<len1; j++)
				LadNames.Add(ClipNames[j]);
			h = cLast;
			g = Clipped[0][1];
			if(g > 999) Circuit[ci][cj] = h-1+g;
			else		Circuit[ci][cj] = len0-1+g;
			for(j=2;;j++)
			{
				g = Clipped[0][j];
				if(g == 0) break;
				if(g > 999) InsOneToCircuit(ci, cj+j-1, h-1+g);
				else		InsOneToCircuit(ci, cj+j-1, len0+g-1);
			}

			h = cLast;
			int jj = 1;
			while(true)
			{
				if(Clipped[jj][0] == 0) break;
				Circuit[cLast+jj-1][0] = cLast-1+Clipped[jj][0];
				for(k=1; k<64; k++)
				{
					g = Clipped[jj][k];
					if(g==0) break;
					if(g<1000) g = g+len0-1;
					else g = g+cLast-1;
					Circuit[cLast+jj-1][k] = g;
				}
				jj++;
			}
			Dresult("ClipPaste:");
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="ci"></param>
		/// <param name="cj"></param>
		private void ClipPasteOld(int ci, int cj)
		{
			int len0	= LadNames.Count;
			int len1	= ClipNames.Count;

			for(int j=1; j<len1; j++)
				LadNames.Add(ClipNames[j]);
			int cLast	=LastCircuit();

			Circuit[ci][cj] = cLast-1+Clipped[0][1];
			int i = 1;
			while(true)
			{
				if(Clipped[i][0] == 0) break;
				Circuit[cLast+i-1][0] = cLast-1+Clipped[i][0];
				for(int j=1; j<64; j++)
				{
					int c = Clipped[i][j];
					if(c==0) break;
					if(c<1000) c = c+len0-1;
					else c = c+cLast-1;
					Circuit[cLast+i-1][j] = c;
				}
				i++;
			}
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="selel"></param>
		private void FindSub(int selel)
		{
			int sel = selel%1000;
			if(sel > 0)
			{
				ci = 0;
				for(int	r=sel-1;r>=0;--r)
				{
					bool f=false;
					for(int q=1; q<64; q++)
					{
						if(Circuit[r][q] == 0) break;
						if(Circuit[r][q] == selel) 
						{
							cj=q;
							f=true;
							break;
						}				
					}
					if(f) 
					{
						ci=r;
						break;
					}
				}

			}
		}
		/// <summary>
		/// Deletes element at selected position
		/// </summary>
		public void DelElement()
		{
			IsMyTurn(circ);
			try
			{
				DeleteItem();
				Synthesis();
				Analyze();
			}
			finally
			{
				FinishTurn();
			}
		}
		/// <summary>
		/// 
		/// </summary>
		public void RefreshNames() => CreateHashLads();

		/// <summary>
		/// This function recreates Hash tables based on a Data row
		/// </summary>
		private void CreateHashLads()
		{
			HashLads		= new ArrayList();
			LadNames		= new ArrayList();
			laditems		= 0;

			AddHash(0, 64, ""); // 64 is just a fake to add 0 position
			for(int i = 0; i < cRows; i++)
			{
				for(int j = 1; j <= maxlads; j += 2)
				{
					int t = GetLadType(i, j);
					if(t == 20 || t == 21) AddHash(i, j, "");
				}
			}
		} // CreateHashLads()
		/// <summary>
		/// This function analyzes circuits one by one searching for parallel connections
		/// </summary>
		public void Analyze()
		{
			cRows			= d.Count;
			errlad			= false;

			CreateHashLads();
			//Allocate the circuit array 
			Circuit = new int[128][];
			for(int j = 0; j < 128; j++)
				Circuit[j] = new int[64];
			// 
			ArrayList		circSel = new ArrayList();
			ArrayList		circSub = new ArrayList();
			circSub.Add(2000);
			circSub.Add(0);
			circSub.Add(cRows-1);
			circSub.Add(0);

			int maxX		= 0;
			for(int i = 1; i < maxlads; i += 2) 
			{
				int t		= GetLadType(0, i); /* Сравниваем с началом подцепи */
				if(t==20 || t==21) maxX = i + 1;
				t			= GetLadType(0, i + 1) & 8; /* Сравниваем с началом подцепи */
				if(t>0)	maxX = i + 1;
			}
			circSub.Add(maxX);
			int cNo			= 0;
			int cAvailNum	= 1;
			int cElements	= 0;
			do
			{
				for(int i1 = 0; i1 < circSub.Count / 5; i1++)
				{
					cAvailNum	= cNo;
					cElements	= 0;
					cNo			= (int)circSub[i1 * 5+0];
					if(cNo>=2000)cNo-=2000;
					if(cNo > 127) 
					{
						errlad	= true;
						errtxt	= "Невозможно разделить на последовательные и параллельные подцепи";
						return;
					}
					Circuit[cNo][cElements++] = cNo+2000; // Sub-circuit returns two values
					int c0			= (int)circSub[i1 * 5+1];
					int r0			= (int)circSub[i1 * 5+2];
					int ctst0		= (int)circSub[i1 * 5+3];
					int cx			= (int)circSub[i1 * 5+4];
					int ctst1		= ctst0;
					int cxx			= cx;
					int c1			= ctst0+2;
					do
					{
						if(ASerial(c0, r0, ctst0, c1) == 1)
						{
							int pprows=0;
							int selel=0;
							for(int rr = c0; rr <= r0; rr++)
							{
								for(int cc = ctst0 + 1; cc < c1; cc += 2)
								{
									int t = GetLadType(rr, cc);
									if(t == 20 || t == 21)
									{
										int mmul=1;
										if(t == 21) mmul=-1;
										pprows++;
										selel=GetHashIndex(rr, cc);
										selel=mmul*selel;
									}
								}
							}
							if(pprows>1) // Parallel connection and more than 1
							{
								cAvailNum++;
								Circuit[cNo][cElements++] = 1000+cAvailNum;
								circSel.Add(cAvailNum);
								circSel.Add(c0);
								circSel.Add(r0);
								circSel.Add(ctst0);
								circSel.Add(c1);
							}
							if(pprows==1) Circuit[cNo][cElements++] = selel;
							ctst0	= c1;
							c1		= ctst0+2;

						}
						else
						{
							c1		+= 2;
						}
					} while(c1 <= cxx);
					cNo = cAvailNum;
				} // for(int i1 = 0; i1 < circSub.Count / 5; i1++)
				circSub.Clear();

				for(int i = 0; i < circSel.Count / 5; i++)
				{
					// circSel -> rows
					cElements	= 0;
					cAvailNum	= cNo;
					cNo			= (int)circSel[i * 5+0];
					if(cNo > 1000) cNo-=1000;
					if(cNo > 127) 
					{
						errlad	= true;
						errtxt	= "Невозможно разделить на последовательные и параллельные подцепи";
						return;
					}
					Circuit[cNo][cElements++] = cNo+1000; // Sub-circuit returns two values
					int c0			= (int)circSel[i * 5+1];	// first row
					int r0			= (int)circSel[i * 5+2];	// last row
					int ctst0		= (int)circSel[i * 5+3];	// first col
					int c1			= (int)circSel[i * 5+4];	// last col
					int rtst0		= c0;
					int r1			= rtst0;
					do
					{	// AParall should be used with a Row as argument for selection
						if(AParall(rtst0, r1, ctst0, c1) == 1)
						{
							int pprows=0;
							int selel=0;
							for(int rr = rtst0; rr <= r1; rr++)
							{
								for(int cc = ctst0 + 1; cc < c1; cc += 2)
								{
									int t = GetLadType(rr, cc);
									if(t == 20 || t == 21)
									{
										int mmul=1;
										if(t == 21) mmul=-1;
										pprows++;
										selel=GetHashIndex(rr, cc);
										selel=mmul*selel;
									}
								}
							}
							if(pprows>1) // Parallel connection and more than 1
							{
								cAvailNum++;
								Circuit[cNo][cElements++] = 2000+cAvailNum;
								circSub.Add(cAvailNum);
								circSub.Add(rtst0);		// first row
								circSub.Add(r1);		// last row
								circSub.Add(ctst0);		// first col
								circSub.Add(c1);		// last col
							}
							if(pprows==1) Circuit[cNo][cElements++] = selel;
							rtst0	= r1 + 1;
							r1		= rtst0;
						}
						else
						{
							r1	+= 1;
						}
					} while(r1 <= r0);
					cNo = cAvailNum;
				}
				circSel.Clear();

			} while(circSub.Count > 0);
		} // Analyze();
		/// <summary>
		/// Prints LadName table if debugging is on
		/// </summary>
		private void Dresult() => Dresult("");
		/// <summary>
		/// Prints current selected table only if debugging is on 
		/// </summary>
		/// <param name="usertxt"> Debug text</param>
		private void PrintResult(string usertxt, ArrayList Names) 
		{
			if(!ed.dbg) return;
			string allresult = usertxt;
			if(usertxt != "") allresult += crlf;
			int m=0;
			allresult += crlf;
			allresult += "Result:" + crlf;
			allresult += crlf;
			int j;
			int k;
			int cAval;
			string ladlett;
			for(j=0; j<128; j++)
			{
				for(k=0; k<(maxlads/2); k++)
				{
					m=j;
					cAval=Circuit[j][k];
					if(cAval == 0) break;
					if(cAval<1000)
					{
						ladlett = "-| |-";
						if(Math.Sign(cAval)<0) ladlett = "-|/|-";
						allresult += (ladlett+Math.Abs(cAval).ToString()).PadRight(ptsize);
					}
					else
						allresult += ("-["+cAval.ToString()+"]-").PadRight(ptsize);
				}
				allresult += crlf;
				if(Circuit[j][0]==0) break;
			}
			allresult += "------------------------------" + crlf;
			for(j=0; j<Names.Count; j++)
			{
				string Names_Print = "";
				try
				{	// try to remove excess
					Names_Print = ((string)Names[j]).Substring(3);
				}
				catch(Exception )
				{
					Names_Print = "???" + (string) Names[j] + "???";
				}
				allresult += j.ToString().PadLeft(3) + " " + Names_Print + crlf;
			}
			allresult += crlf;
			dbgMsg(allresult);
		}

		/// <summary>
		/// Prints LadNames database
		/// </summary>
		/// <param name="usertxt"> Comment</param>
		public void Dresult(string usertxt) { PrintResult(usertxt, LadNames); }

		/// <summary>
		/// Prints ClipNames database
		/// </summary>
		/// <param name="usertxt"></param>
		private void Cresult(string usertxt) { PrintResult(usertxt, ClipNames); }

		/// <summary>
		/// If debugging is on prints txt to the debug window
		/// </summary>
		/// <param name="txt"></param>
		private void dbgMsg(string txt)
		{
			if(!ed.dbg) return;
			ed.ShowDbgInfo(txt);
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="row0"></param>
		/// <param name="row1"></param>
		/// <param name="col0"></param>
		/// <param name="col1"></param>
		/// <returns></returns>
		private int ASerial(int row0, int row1, int col0, int col1) 
		{
			if(row0 == row1) return 1;
			int a = ptsize;
			int lastrow = row0;
			for(int aRow = row0; aRow<=row1; aRow++)
			{
				int	tst = GetLadType(aRow, col0) & 4; // Last line is enough for vertical
				if(tst > 0) lastrow=aRow;
			}
			if(row0 == lastrow) return 1;
			for(int aRow = row0; aRow <= lastrow; aRow++ )
			{
				if(aRow == row0) 		a = 8;
				if(aRow == lastrow) 	a = 2;
				int	tst = GetLadType(aRow, col0) & a;
				if(tst != a) return 0; // No connection
			}

			a			= ptsize;
			lastrow = row0;
			for(int aRow = row0; aRow<=row1; aRow++)
			{
				int	tst = GetLadType(aRow, col1) & 1; // Last line is enough for vertical
				if(tst > 0) lastrow=aRow;
			}
			if(row0 == lastrow) return 1;
			for(int aRow = row0; aRow <= lastrow; aRow++ )
			{
				if(aRow==row0) 		a = 8;
				if(aRow==lastrow) 	a = 2;
				int tst				= GetLadType(aRow, col1) & a;
				if(tst != a) return 0; // No connection
			}

			return 1;
		} // private int ASerial() 
		/// <summary>
		/// Looks if type of selected
		/// </summary>
		/// <param name="row0"></param>
		/// <param name="row1"></param>
		/// <param name="col0"></param>
		/// <param name="col1"></param>
		/// <returns></returns>
		private int AParall(int row0, int row1, int col0, int col1) 
		{
			if(col0+2==col1)
			{
				return 1;
			}
			else
			{
				for(int aCol=col0+2; aCol<col1; aCol+=2)
				{
					int tst = GetLadType(row1, aCol);
					if((tst & 8)>0) return 0;
				}
			}
			return 1;
		} // AParall()
		/// <summary>
		/// Adds an element to HashLads
		/// </summary>
		/// <param name="i">	Row </param>
		/// <param name="j">	Col </param>
		/// <param name="lad">	Lad name</param>
		private void AddHash(int i, int j, string lad) 
		{
			if(i==0 && j==0) // Add lad name
			{
				int key=HashLads.IndexOf(0);
				if(key==-1)
				{
					HashLads.Add(0);
					LadNames.Add(lad);
					laditems++;
				}
				else
				{
					LadNames[key] = lad;
				}
			}
			else // Add an element
			{
				HashLads.Add(i*65536+j);
				string s="";
				try
				{
					s = (string) d[i][j];
				}
				catch (Exception )
				{
				}
				LadNames.Add(s);
				laditems++;
			}
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="idx"></param>
		/// <returns></returns>
		private string GetHashedName(int idx)
		{
			string ss=(string)LadNames[idx];
			int z=ss.IndexOf(":",4);
			if(z<0) return "";
			else
			{
				if(ss.Length>6)return ss.Substring(z+1,ss.IndexOf(";",z)-z-1);
				else return " ";
			}
		} // 
		/// <summary>
		/// 
		/// </summary>
		/// <param name="i"></param>
		/// <param name="j"></param>
		/// <returns></returns>
		private int GetHashIndex(int i, int j) => HashLads.IndexOf(i*65536+j);

		/// <summary>
		/// 
		/// </summary>
		/// <param name="idx"></param>
		/// <returns></returns>
		private int GetHashI(int idx) 
		{
			if(idx >= HashLads.Count)	return 0;
			else						return ((int) HashLads[idx] & 0x7FFF0000)/65536;
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="idx"></param>
		/// <returns></returns>
		private int GetHashJ(int idx) 
		{
			if(idx >= HashLads.Count)	return 0;
			else						return (int) HashLads[idx] & 0xFFFF;
		}
		/// <summary>
		/// Gets type of an element at given position in arrays HashLads and LadNames
		/// </summary>
		/// <param name="Row"></param>
		/// <param name="Col"></param>
		/// <returns></returns>
		private int GetLadType(int Row, int Col)
		{
			string s = "";
			int x = 0;

			try
			{
				s = (string) d[Row][Col]; // Opening a cell
				if(s != "") x = Convert.ToInt32(s.Substring(1,2));
			}
			catch (Exception  )
			{
			}
			return x;
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="Row"></param>
		/// <param name="Col"></param>
		/// <returns></returns>
		private string GetLadName(int Row, int Col)
		{
			string ss=(string)d[Row][Col];
			int z=ss.IndexOf(":",4);
			if(z<0) return "";
			else
			{
				if(ss.Length>6)return ss.Substring(z+1,ss.IndexOf(";",z)-z-1);
				else return " ";
			}
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="row"></param>
		/// <param name="col"></param>
		/// <returns></returns>
		private string GetContact(int row, int col)
		{
			string ss=(string)d[row][col];
			string ret;
			int z=ss.IndexOf("C:");
			if(z>0)
			{
				int zz=ss.IndexOf(";",z);
				if(zz>0)
					ret = ss.Substring(z,zz-z);
				else
					ret = "Unknown";
			}
			else
				ret = "Unknown";
			return ret;
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="row"></param>
		/// <param name="col"></param>
		/// <returns></returns>
		private string GetCount(int row, int col)
		{
			string ss=(string)d[row][col];
			string ret;
			int z=ss.IndexOf("N:");
			if(z>0)
			{
				int zz=ss.IndexOf(";",z);
				if(zz>0)
					ret = ss.Substring(z,zz-z);
				else
					ret = "Unknown";
			}
			else
				ret = "Unknown";
			return ret;
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="row"></param>
		/// <param name="col"></param>
		/// <returns></returns>
		private string GetFunction(int row, int col)
		{
			string ss=(string)d[row][col];
			string ret;
			int z=ss.IndexOf("F:");
			int r=ss.IndexOf("R:");
			if(z>0)
			{
				int zz=ss.IndexOf(";",r);
				if(zz>0)
					ret = ss.Substring(z,zz-z);
				else
					ret = "Unknown";
			}
			else
				ret = "Unknown";
			return ret;
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="dt"></param>
		/// <param name="nBlk"></param>
		/// <param name="nCirc"></param>
		/// <param name="nLine"></param>
		private void dataTableAddRow(DataTable dt, int nBlk, int nCirc, int nLine)
		{
			DataRow	nRow = dt.NewRow();
			nRow["Comment"]		= "";
			nRow["Data"]		= "";
			nRow["Block"]		= nBlk;
			nRow["Circuit"]		= nCirc;
			if(nLine != -1) nRow["Number"]		= nLine;			
			else
			{
				if(dt.Rows.Count>0) nRow["Number"]		= 1+(int)dt.Rows[dt.Rows.Count-1]["Number"];			
				else nRow["Number"]		= 0;
			}
			for(int i = 0; i <= maxlads;i++)
			{
				nRow["i" + i.ToString()]	= "%00 ";  /*       - All | Top |  Left  | Inversion | Vert | right | Horiz" */
			}
			dt.Rows.Add(nRow);
		}
		private void LineVert(int r0, int rx,int  c0,DataView dd)
		{
			if(r0>dd.Count-1)  return;
			if(rx>dd.Count-1) return;
			int r	= r0;
			int rr;
			for(int rtst=r0;rtst<=rx;rtst++)
			{ 
				rr		= Convert.ToInt32(((string)dd[rtst]["i" + (c0-1).ToString()]).Substring(1, 2), 10);
				if((rr & 0x05) != 0) r	= rtst;
			}

			for(int rtst=r0;rtst<=r;rtst++)
			{
				string aa		= (string)dd[rtst]["i" + (c0-1).ToString()];
				rr				= Convert.ToInt32(aa.Substring(1, 2), 10);
				if(rtst>r0) rr	|= 0x02;
				if(rtst<r)	rr	|= 0x08;
				dd[rtst]["i" + (c0-1).ToString()] = "%" + rr.ToString().PadLeft(2, '0') + aa.Substring(3);
			}
		}
		private void LineHoriz(int row, int c0, int cx,DataView dd)
		{
			if(row>dd.Count-1) return;
			for(int ctst=c0; ctst<=cx; ctst++)
			{
				string aa=(string)dd[row]["i" + (ctst-1).ToString()];
				if(aa.Length<3) aa = "%00  ";
				int ctstx	= Convert.ToInt32(aa.Substring(1, 2), 10);
				if(ctstx<0x14)
				{
					if(ctst>c0 || (ctst==1 && row==0))	ctstx |=0x01;
					if(ctst<cx)							ctstx |=0x04;
					dd[row]["i" + (ctst-1).ToString()] = "%" + ctstx.ToString().PadLeft(2, '0') + aa.Substring(3);
				}
			}
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="type"></param>
		public void DrawSelection(string type)
		{
			DataView	dd=d;
			int			temp=0;
			int			ll;
			string		t="";
			int			ssm;
			int			r;
			int			c;

			for(ssm=0;ssm<SelectedCount;ssm++)
			{
				r=SelectedItems[ssm];
				ll=GetHashI(r);
				c=GetHashJ(r);
				if(r<LadNames.Count)
				{
					t=(string)LadNames[r];
					if(t.Length>4) t=t.Substring(0,3) + type + t.Substring(4);
					else t=t.Substring(0,t.Length) + type;
					try
					{
						dd[ll][c] = t;
					}
					catch (Exception  )
					{
					}
				}
			}
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="row"></param>
		/// <param name="col"></param>
		/// <param name="i"></param>
		private void DrawCircuit(ref int row, ref int col, ref int i)
		{
			int	rr = row;
			int	cc = col;
			int	j;
			int	n;
			int	selel = Circuit[i][0];
			int	xx = SubX[i];
			int	yy = SubY[i];
			if(selel==selElement) 
			{
				srow = row; 
				scol = col; 
			}	
			string s="";
			for(j = 1; j < 64; j++)
			{
				n=Math.Abs(Circuit[i][j]);
				if(n == 0) break;
				if(row>x.Count-1) 
				{
					for(int r=x.Count; r<=row; r++) dataTableAddRow(x.Table, blkx, circ, r);
				}
				LineHoriz(row, cc+1, cc+xx*2+1, x);
				if(n == selElement) { srow = row; scol = col; }	
				int ii = n % 1000;
				if(n > 999)
				{
					DrawCircuit(ref row, ref col, ref ii);
				}
				else
				{
					s=(string)LadNames[ii];
					x[row][col + 1] = s;
					if(selel < 2000) // Main circuit is being treated
					{
						LineHoriz(row, col + 1, col + xx * 2 + 1, x);
						row = row + 1;
					}
					else // Sub circuit is being treated
					{
						LineHoriz(row, col + 1, col + 3, x);
						col = col + 2;
					}
				}
			}
			if(selel < 2000)
			{
				LineVert(rr, rr + yy - 1, cc + 1, x);
				LineVert(rr, rr + yy - 1, cc + xx * 2 + 1, x);
				row = rr;
				col = cc + xx * 2;
			}
			else
			{
				col = cc;
				row = rr + yy;
			}
		} // DrawCircuit(int *row, int *col, i)
		/// <summary>
		/// 
		/// </summary>
		/// <param name="i"></param>
		private void CalcSizes(ref int i)
		{
			int selel = Circuit[i][0];
			int	j, ii;

			for(j = 1; j < 64; j++)
			{
				ii=Circuit[i][j];
				if(ii == 0) break;
				int k = ii%1000;
				if(ii > 999)
				{
					CalcSizes(ref k);
					if(selel < 2000)
					{
						SubX[i]	= Math.Max(SubX[i], SubX[k]);
						SubY[i]	+= SubY[k];
					}
					else
					{
						SubY[i]	= Math.Max(SubY[i], SubY[k]);
						SubX[i]	+= SubX[k];
					}
				}
				else
				{
					if(selel < 2000)
						SubY[i]++;
					else
						SubX[i]++;
				}
			}
			if(SubX[i] == 0) SubX[i] = 1;
			if(SubY[i] == 0) SubY[i] = 1;
		} // CalcSizes(int i)
		/// <summary>
		/// 
		/// </summary>
		private void CalcSizes0()
		{
			int selel;
			int	j, ii;
			int k, i;


			SubX = new int[128];
			SubY = new int[128];
			int cLast	=LastCircuit();
			for(i=cLast-1;i>=0;i--)
			{
				selel = Circuit[i][0];
				for(j = 1; j < 64; j++)
				{
					ii=Circuit[i][j];
					if(ii == 0) break;
					k=ii%1000;
					if(ii > 999)
					{
						if(selel < 2000)
						{
							SubX[i]=Math.Max(SubX[i],SubX[k]);
							SubY[i]+=SubY[k];
						}
						else
						{
							SubY[i]=Math.Max(SubY[i],SubY[k]);
							SubX[i]+=SubX[k];
						}
					}
					else
					{
						if(selel < 2000)
							SubY[i]++;
						else
							SubX[i]++;
					}
				}
				if(SubX[i]==0) SubX[i]=1;
				if(SubY[i]==0) SubY[i]=1;
			}
		} // CalcSizes()

		/// <summary>
		/// 
		/// </summary>
		private void Synthesis()
		{
			if(errlad) 
			{
				return;
			}
			tOut.Clear();
			blkx = blk;
			x.RowFilter		= "Block = " + blkx.ToString() + "AND Circuit = " + circ.ToString() + " AND Number > -1";
			x.Sort			= "Block,Circuit,Number ASC";
			if(x.Count == 0) errlad = false;
			dataTableAddRow(x.Table, blkx, circ, 0);
			try
			{
				x[0]["i64"] = (string)LadNames[GetHashIndex(0, 64)];
			}
			catch(Exception )
			{
				x[0]["i64"] = "%05 ;;";
			}
			LineHoriz(0,1,64,x);
			int a=0;
			SubX = new int[128];
			SubY = new int[128];
			CalcSizes(ref a);
			int row=0;
			int col=0;
			int i=0;
			DrawCircuit(ref row,ref col,ref i);
			ed.erow-=d.Count; // destroy old circuit
			ed.erow+=x.Count;
			ed.srow=Math.Min(ed.srow,ed.erow);
			ed.ecol=ed.scol;
			for(int r=d.Count-1; r>=0; r--)
			{
				if(r>x.Count-1) 
					d.Delete(r);
				else
				{
					d[r]["Block"]		= blk;
					d[r]["Circuit"]		= circ;
					d[r]["Number"]		= r;
					for(int c = 0; c<=maxlads; c++)
					{
						d[r]["i" + c.ToString()]	= "%00  ";
					}
				}
			} // Destroyed old circuit
			// Copy new circuit from x
			for(int r=0; r<x.Count; r++)
			{
				if(d.Count == r)
				{
					DataRowView		nRow = d.AddNew();
					nRow.BeginEdit();
					nRow["Block"]		= (int)x[r]["Block"];
					nRow["Circuit"]		= (int)x[r]["Circuit"];
					nRow["Number"]		= (int)x[r]["Number"];
					for(int c = 0; c<=maxlads; c++)
					{
						nRow["i" + c.ToString()]	= (string)x[r]["i" + c.ToString()];
					}
					nRow.EndEdit();
				}
				else
				{
					d[r]["Block"]		= (int)x[r]["Block"];
					d[r]["Circuit"]		= (int)x[r]["Circuit"];
					d[r]["Number"]		= (int)x[r]["Number"];
					for(int c = 0; c<=maxlads; c++)
					{
						d[r]["i" + c.ToString()]	= (string)x[r]["i" + c.ToString()];
					}
				}
			} // for(r=0; r<x.Count; r++)
			Dresult("Synth");
		}
	}	// public class DynaLad
} // namespace
