/*
 * A text column that shows its values but opens no editor, because Edit does nothing. Paint fills
 * the background and draws the value in the grid font.
 */
using System.Windows.Forms;
using System.Drawing;

namespace calrero
{
	/// <summary>
	/// LongDescriptionを、ダブルクリックしても編集できなくする専用クラス。
	/// </summary>
	public class UneditableBox : DataGridTextBoxColumn
	{
		private DataGrid datagrid;
		private Font font;
		
		public UneditableBox(){}

		protected override void SetDataGridInColumn(DataGrid value)
		{
			if(value == null) return; // Mono hands no grid before the table style is on one
			datagrid = value;
			// The font is captured once; a later change to the grid's Font is not picked up here.
			font = datagrid.Font ;
			base.SetDataGridInColumn(value);
		}

		/// <summary>
		/// An empty Edit means clicking or double-clicking a cell never shows a text box.
		/// </summary>
		protected override void Edit(
			CurrencyManager source, 
			int Rownum, 
			Rectangle Bounds, 
			bool ReadOnly, 
			string InstantText, 
			bool CellIsVisible)
		{
			
		}

		protected override void Paint(
			Graphics g, 
			Rectangle Bounds, 
			CurrencyManager Source, 
			int RowNum, 
			Brush BackBrush, 
			Brush ForeBrush, 
			bool AlignToRight)
		{

			g.FillRectangle(BackBrush,Bounds);
			g.DrawString(this.GetColumnValueAtRow(Source, RowNum).ToString(),font,ForeBrush,Bounds);

		}
		
	}
}
