using System.Windows.Forms;
using System.Drawing;

namespace calrero
{
	public class ValidatedTextBoxColumn : DataGridTextBoxColumn
	{
	
		int row = -1;
		private Font font;
		private DataGrid datagrid;
		protected ValidateTextDelegate validateTextDelegate;

		public ValidatedTextBoxColumn(ValidateTextDelegate vtd)
		{
			validateTextDelegate = vtd;
		}

		protected override void SetDataGridInColumn(DataGrid value) {
			if(value == null) return; // Mono hands no grid before the table style is on one
			datagrid = value;
			font = datagrid.Font;
			base.SetDataGridInColumn(value);
		}	
		
		protected override bool Commit(CurrencyManager source, int rownum) 
		{
			string currentText = "";
			try
			{
				currentText = this.GetColumnValueAtRow(source, rownum).ToString();
			}
			catch
			{
			}

			if(row != rownum) {  //another cell was clicked, ignore the new text revert to saved text
				TextBox.Text = currentText;
				return true;
			}
			
			string result = TextBox.Text;
			if(validateTextDelegate(result, currentText) ) {   // text is valid, commit
                    ((DataGridTextBox)TextBox).IsInEditOrNavigateMode = false;	// Mono: a row header click has already left the edit, and base.Commit would then write nothing
                    base.Commit(source, row);
			}
			else {  // revert to original because of invalid data
				TextBox.Text = currentText;
			}
			return true;
		}
		
		protected override void Edit(CurrencyManager source, int rownum, Rectangle Bounds, bool ReadOnly, string InstantText, bool CellIsVisible) 
		{
			row = rownum;	// save the row the cell is in, because it is not reachable from OnLeave

			base.Edit(source, rownum, Bounds, ReadOnly, InstantText, CellIsVisible );
		
		}

	}
}
