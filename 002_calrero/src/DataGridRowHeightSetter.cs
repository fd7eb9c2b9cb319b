/*
 * Sets the height of single rows of a DataGrid: rowHeights[row] = height. The grid has no public
 * API for it, so the row objects are taken from its non-public DataGridRows property (one per row
 * of the bound view, in view order) and their Height property is set by reflection.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace calrero
{
	public class DataGridRowHeightSetter
	{
		private DataGrid dataGrid;
		private MethodInfo rowsGetter;

		public DataGridRowHeightSetter(DataGrid dg)
		{
			dataGrid = dg;
			rowsGetter = typeof(DataGrid).GetMethod("get_DataGridRows", BindingFlags.NonPublic | BindingFlags.Instance);
		}

		public int this[int row]
		{
			set
			{
				// the grid builds its row objects anew when the view changes, so they are read at each call
				Array rows = (Array)rowsGetter.Invoke(dataGrid, null);
				object r = rows.GetValue(row);
				r.GetType().GetProperty("Height").SetValue(r, value, null);
			}
		}
	}
}
