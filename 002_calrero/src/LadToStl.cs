using System;
using System.Windows.Forms;
using System.Data;

namespace calrero
{
	// The way back of StlToLad: the Stl rows of a block are made anew from its Lad rows, one ALAD
	// analysis per circuit.
	public class LadToStl
	{
		private DataTable dt;		// table of the ladder source
		private DataTable st;		// table to which the stl is written
		private int blk;			// block number being processed

		private int maxlads = 64;	// i64 holds the output element

		private OutputWindow outw;

		private DataView ladview;
		private DataView stlview;

		public LadToStl(DataTable dtl, DataTable stl, int block, OutputWindow ow)
		{
			dt = dtl;
			st = stl;
			blk = block;
			outw = ow;
			// clear the stl that matches the block
			stlview = new DataView(st);
			stlview.RowFilter = "Block=" + blk.ToString();
			while (stlview.Count > 0) { 
				stlview.Delete(0);
			}
		}

		public void Conversion( StatusBarPanel sbp)
		{
			// the width row (-1000) is left out: ALAD takes the rows before a circuit's row 0
			// (its title, -999) as label rows
			ladview = new DataView(dt);
			ladview.RowFilter = "Block=" + blk.ToString() + " AND Number > -1000";
			ladview.Sort = "Block,Circuit,Number";

			int cCount = 0;
			if (ladview.Count > 0)
				cCount = (int) ladview[ladview.Count - 1]["Circuit"];

			for (int pos=0;pos<ladview.Count;pos++) 
			{
				if ((int) ladview[pos]["Number"] != 0) continue;
				int circ = (int) ladview[pos]["Circuit"];
				sbp.Text = "Lad->Stl, Цепь " + circ.ToString() + " из " + cCount.ToString();
				try
				{
					ALAD alad = new ALAD(ladview, st, blk, circ, maxlads, pos);
					alad.Analyze();
				}
				catch (Exception e)
				{
					outw.WriteLineExtSrc("Ошибка преобразования Lad -> Stl: " + e.Message,
						string.Format("Блок:{0}, цепь: {1}",blk,circ),0,blk,circ);
				}
			}
			sbp.Text = "Lad->Stl закончено. Цепей " + cCount.ToString();
		}
	}
}
