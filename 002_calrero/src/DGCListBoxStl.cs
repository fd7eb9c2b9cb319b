/*
 * A DGCListBox that neither edits nor paints a row whose value in a chosen grid column is
 * negative. Otherwise it paints as the base does, except that the "Mnemonic" column is drawn in
 * the bold font with a colour picked by the mnemonic's group.
 */
using System.Windows.Forms;
using System.Data;
using System.Drawing;

namespace calrero
{
	/// <summary>
	/// DGCListBoxの子クラスで、operationごとの条件分けが主な追加機能。
	/// 特殊機能から専用クラスへ。TIM、CNTでは値が未定義ならリストボックスを表示しない。
	/// </summary>
	public class DGCListBoxStl : DGCListBox
	{
		/// <summary>
		/// Column index read by Edit and Paint; SpecialColumnNumber returns it unchanged unless it
		/// holds -1.
		/// </summary>
		private int specColumnNumber=0;
		
		public DGCListBoxStl(DataView dt, string bfield) : base(dt, bfield){}


		private int SpecialColumnNumber() 
		{
			if(specColumnNumber!=-1) return specColumnNumber;
			
			string tableName = ((DataView)datagrid.DataSource).Table.TableName;
			string s;
			for(int i=0; i < datagrid.TableStyles[tableName].GridColumnStyles.Count ; i++)
			{
				s = datagrid.TableStyles[tableName].GridColumnStyles[i].MappingName;
				if(s=="Number")
				{
					specColumnNumber = i;
					break;
				}
			} 
			return specColumnNumber;
		}

		protected override void Edit(
			CurrencyManager source, 
			int rownum, 
			Rectangle bounds, 
			bool ReadOnly, 
			string InstantText, 
			bool CellIsVisible)
		{
			// The unboxing cast needs an int in that cell; a negative value leaves the row without
			// an editor.
			if( (int)datagrid[rownum,SpecialColumnNumber()] < 0 ) return;
			base.Edit(source,rownum,bounds,ReadOnly,InstantText,CellIsVisible);
		}
		protected override void Paint(
			Graphics g, 
			Rectangle bounds, 
			CurrencyManager source, 
			int RowNum, 
			Brush backBrush, 
			Brush foreBrush, 
			bool AlignToRight)
		{
			
			// A negative row returns before the background fill, so the cell is left unpainted.
			if( (int)datagrid[RowNum, SpecialColumnNumber()] < 0 ) return;
			
			string msg = GetColumnValueAtRow(source, RowNum).ToString() ;
			Rectangle rect = bounds;
			g.FillRectangle(backBrush, rect);
			rect.Offset(2, 2);
			rect.Width -= 4;
			rect.Height -= 2;
			Brush b = foreBrush;

			// For example "TIM" is drawn brown and any mnemonic not listed is drawn midnight blue.
			if(MappingName=="Mnemonic")
			{
				switch(msg)
				{
					case "TNO": 
					case "TFO": 
					case "TNE": 
					case "TFE": 
						b = Brushes.Green;
						break;
					case "TIM": 
					case "CNT": 
					case "FON": 
					case "YON": 
					case "SOF": 
						b = Brushes.Brown;
						break;
					case "JMY": 
					case "JMN": 
					case "SKP": 
						b = Brushes.DarkMagenta;
						break;
					default :
						b = Brushes.MidnightBlue;
						break;
				}
				if(msg != null)
				{
					g.DrawString(msg, boldFont, b, rect );
				}
			}
			else	//上以外は全部通常フォントで表示
			{
				if(msg != null)
				{
					g.DrawString(msg, DataGridTableStyle.DataGrid.Font, b, rect );
				}
			}
		}
	}
}
