/*
 * A DataGrid column that paints each cell as a colored label box: value 0 is red, 1 orange,
 * anything else sky blue, all with white text.
 */
using System.Windows.Forms;
using System.Drawing;

namespace calrero  {
	public class ErrorBox :DataGridTextBoxColumn  {
		private DataGrid datagrid;
		private Font font;
		public ErrorBox() {
		}
		protected override void SetDataGridInColumn (DataGrid value) {
			if(value == null) return; // Mono hands no grid before the table style is on one
			datagrid = value;
			// Paint draws with this cached font, so it is only set once a grid is attached.
			font = datagrid.Font;
			base.SetDataGridInColumn (value);
		}

		/// <summary>
		/// Left empty so clicking a cell opens no text editor.
		/// </summary>
		protected override void Edit (CurrencyManager source ,int Rownum , Rectangle Bounds ,bool ReadOnly ,string InstantText ,bool CellIsVisible ) {
		}
		protected override void Paint (Graphics g ,Rectangle Bounds , System.Windows.Forms.CurrencyManager Source ,int RowNum ,Brush BackBrush , Brush ForeBrush ,bool AlignToRight ) {
			// The cast needs each cell to hold a boxed int.
			int id = (int)GetColumnValueAtRow(Source, RowNum);
			Brush brush1 = Brushes.SkyBlue, brush2 = Brushes.White;
			string s = "инфо";
			switch(id) {
				case 0: s = " ой!"; brush1 = Brushes.Red; break;
				case 1: s = "что?"; brush1 = Brushes.Orange; break;
				default: break;
			}
			g.FillRectangle(brush1, Bounds);
			g.DrawString(s, font, brush2, Bounds);
		}
	}
}
