/*
 * Paints a grid column that shows ordinary lines normally and turns rows without a valid number
 * into label rows, and it opens no in-place editor. Paint reads the row's value from the column
 * mapped to "Number". A missing or negative value makes a label row, where only the "Label" column
 * draws, as a light steel blue band. Other rows use the base painting, with "Mnemonic" cells
 * coloured by mnemonic group.
 */
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace calrero
{
	public class CommentBox : DataGridTextBoxColumn
	{
		private DataGrid datagrid;
		private int specColumnNumber = 0;
		public CommentBox()
		{
			
		}

       
		protected override void SetDataGridInColumn(DataGrid value)
		{
			datagrid = value;
			base.SetDataGridInColumn(value);
		}

        /// <summary>
        /// Empty, so entering a cell of this column shows no text box.
        /// </summary>
        protected override void Edit(CurrencyManager source, int Rownum, Rectangle Bounds,
			bool ReadOnly,string InstantText, bool CellIsVisible)
		{
		}

        
		private int SpecialColumnNumber()
		{
			if( specColumnNumber != -1 )
				return specColumnNumber;

			// Needs a DataView data source and a table style registered under its table's name, or
			// this throws.
			string s = ((DataView)datagrid.DataSource).Table.TableName; 
			for(int i = 0;i < datagrid.TableStyles[s].GridColumnStyles.Count ;i++)
			{
				string s2 = datagrid.TableStyles[s].GridColumnStyles[i].MappingName;
				if(s2 == "Number")
				{
					specColumnNumber = i;
					break;
				}
			}
			
			return specColumnNumber;
			
		}

        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source,
			int RowNum, Brush BackBrush, Brush ForeBrush,bool AlignToRight)
		{
			int k = -1;
			try
			{
				// DBNull or a non-int value makes this cast throw; the catch leaves k at -1, so
				// the row paints as a label row.
				k = (int)datagrid[RowNum,SpecialColumnNumber()];
			}
			catch{}

            string s1;
            Font gridFont;
            Rectangle bounds;
            string cellValue;
            Rectangle labelBounds;
            Brush b;
			
			if(k < 0)
			{
				s1 = MappingName;
				gridFont = datagrid.Font;
				bounds = Bounds;
				bounds.Offset(0,4);
				cellValue = GetColumnValueAtRow(Source, RowNum).ToString();
				if(s1 == "Label")
				{
					
					labelBounds = Bounds;
					// Spans the grid's client width so the band crosses the whole row; the text
					// then gets 410 pixels, offset 10 right and 4 down.
					labelBounds.Width= datagrid.ClientRectangle.Width;
					g.FillRectangle(Brushes.LightSteelBlue,labelBounds);
				
					labelBounds.Width = 410;
					labelBounds.Offset(10,4);
					g.DrawString(cellValue,gridFont,Brushes.Black,labelBounds);
				}
				
			}
			
			else
			{		
				b = ForeBrush;
				if(MappingName == "Mnemonic")//every line 
				{
					switch(GetColumnValueAtRow(Source, RowNum).ToString())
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
							b = Brushes.Red;
							break;
						default:       
							b = Brushes.MidnightBlue;
							break;
					}
				}
				base.Paint(g,Bounds,Source,RowNum,BackBrush,b,AlignToRight);
			}
			
			
		}


	}


}//namespace
