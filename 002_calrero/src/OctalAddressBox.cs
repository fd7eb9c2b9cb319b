/*
 * Text column that commits an edited value only once a validation delegate accepts it, and colors
 * the Address column by its octal value. Edit records the row being edited so Commit can tell
 * edits for other rows apart.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace calrero
{
	/// <summary>
	/// Erweiterte plus-spezifische DataGrid-Klasse
	/// </summary>
	public class OctalAddressBox : DataGridTextBoxColumn
	{
		private DataGrid datagrid;

		private int specColumnNumber = 0,
			row = -1;

		protected ValidateTextDelegate validateTextDelegate;

		public OctalAddressBox(ValidateTextDelegate vtd)
		{
			validateTextDelegate = vtd;
		}

		protected override void SetDataGridInColumn(DataGrid value)
		{
			datagrid = value;
			base.SetDataGridInColumn(value);
		}

		/// <summary>
		/// For a row other than the one Edit last opened, the box is reset to the stored value and
		/// nothing is committed. Otherwise the text is right-aligned to five characters and passed
		/// with the old value to the delegate. A rejection restores the old text but still returns
		/// true.
		/// </summary>
		protected override bool Commit(CurrencyManager source, int rownum)
		{
			string s = "";
			try
			{
				s = GetColumnValueAtRow(source, rownum).ToString();
			}
			catch
			{
			}
			
			if (row != rownum)
			{
				TextBox.Text = s;
				return true;
			}
			
			string newValue = TextBox.Text;
			newValue = newValue.PadLeft(5, ' ');
			TextBox.Text = newValue;

			if (validateTextDelegate(newValue, s))
			{
				return base.Commit (source, rownum);
			}
			else 
			{
				TextBox.Text = s;
				return true;
			}
		}

		protected override void Edit(CurrencyManager source, int rownum, Rectangle Bounds, bool ReadOnly, string InstantText, bool CellIsVisible)
		{
			row = rownum;

			base.Edit(source, rownum, Bounds, ReadOnly, InstantText, CellIsVisible);
		}

		private int SpecialColumnNumber()
		{
			if (specColumnNumber != -1) 
				return specColumnNumber;

			string tableName = ((DataView) datagrid.DataSource).Table.TableName;
			string mapping;
			for (int i = 0; i < datagrid.TableStyles[tableName].GridColumnStyles.Count; i++)
			{
				mapping = datagrid.TableStyles[tableName].GridColumnStyles[i].MappingName;
				if (mapping == "Number")
				{
					specColumnNumber = i;
					break;
				}
			}

			return specColumnNumber;
		}


		protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, Brush BackBrush, Brush ForeBrush, bool AlignToRight)
		{
			Brush b = ForeBrush;

			if (MappingName == "Address")
			{
				string addrtext = GetColumnValueAtRow(Source,RowNum).ToString();
				addrtext = addrtext.TrimStart(new char[]{' '});
				int addr = -1;
				try
				{
					// Octal ranges: up to 01777 (1023) is dark green, 02000 to 03777 is midnight
					// blue, and 04000 and above is olive; text that fails to parse is red.
					addr = Convert.ToInt32(addrtext, 8);
					if (addr < 1024)
					{
						b = Brushes.DarkGreen;
					}
					else
					{
						if (addr < 2048)
						{
							b = Brushes.MidnightBlue;
						}
						else
						{
							b = Brushes.Olive;
						}
					}
				}
				catch
				{
					b = Brushes.Red;
				}
			}
			base.Paint (g, Bounds, Source, RowNum, BackBrush, b, AlignToRight);
        }
	}
}
