/*
 * Grid column that paints each packed ulong event value as a time plus readable text, and never
 * enters edit mode. The constructor fills id-to-name tables from MeasuringDevices, and
 * SetDataGridInColumn caches the grid font and a bold copy. Paint decodes the value and styles it
 * from message-table entries looked up by device id.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Data;

namespace Channels
{
	/// <summary>
	/// Summary description for UneditableBox.
	/// </summary>
	public class UneditableBox : DataGridTextBoxColumn
	{
		DataGrid datagrid;
		System.Drawing.Font font;
		System.Drawing.Font fontbold;
		Hashtable groups = new Hashtable();
		Hashtable devices = new Hashtable();
		Hashtable messages = new Hashtable();
		Hashtable messdev = new Hashtable();
		Hashtable colors = new Hashtable();
		Hashtable aligns = new Hashtable();

		public UneditableBox()
		{
			FillHT(MeasuringDevices.Groups, groups);
			FillHT(MeasuringDevices.Messages, messages);
			FillHT(MeasuringDevices.DeviceTypes, devices);
		}

		void FillHT(DataTable dt, Hashtable ht)
		{
			for(int a = 0; a < dt.Rows.Count; a++)
			{
				DataRow dr = dt.Rows[a];
				int idx = (int)dr["id"];
				string val = (string)dr["name"];
				ht[idx] = val;
				if(dt.TableName.ToLower() == "messages")
				{
					// For a messages table, the bgcolor column is stored as an alignment code and
					// focolor as a color or the BOLD keyword; Paint reads both.
					aligns[idx] =	 (string)dr["bgcolor"];
					colors[idx] = (string)dr["focolor"];
					messdev[idx] = (string)dr["device"];
				}
			}
		}

		protected override void SetDataGridInColumn(DataGrid value)
		{
			this.datagrid = value;
			this.font = datagrid.Font;
			fontbold = new System.Drawing.Font(font, FontStyle.Bold);
			base.SetDataGridInColumn (value);
		}
		
		/// <summary>
		/// This override is empty, so clicking a cell opens no text box.
		/// </summary>
		protected override void Edit(
			CurrencyManager source, int Rownum, Rectangle Bounds, bool ReadOnly, string InstantText, bool CellIsVisible)
		{
		}

		protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, Brush BackBrush, Brush ForeBrush, bool AlignToRight)
		{
			Brush back = BackBrush;
			Brush fore = ForeBrush;
			StringFormat fmt = new StringFormat();
			int grpid = 0;
			int msgid = 0;
			int devid = 0, dt = 0;
			int devtype = 0;
			string dates = "", ap = "";
			Font fnt = font;

			try
			{
				ulong l = (ulong)this.GetColumnValueAtRow(Source, RowNum);
				grpid = (int) (l >> 48) & 0xffff;
				devid = (int) (l >> 32) & 0xffff;
				dt    = (int) (l >> 16) & 0xffff;
				msgid = (int) (l >>  0) & 0xffff;

				// Only hours and minutes are shown; the seconds bits 0-4 are not used here.
				int min = (dt >> 5) & 0x3f;
				int hour = (dt >> 11) & 0x1f;
				
				dates = String.Format("{0:d2}:{1:d2}", hour, min);
	  
			
				string phys = MeasuringDevices.AppToPhyString((string)messdev[devid], msgid);
				ap = String.Format("{0} {1} {2}", groups[grpid], messages[devid], phys);

				fmt.Alignment = StringAlignment.Near;
				if((string)aligns[devid] == "R")
					fmt.Alignment = StringAlignment.Far;

				switch((string)colors[devid])
				{
					case "BLUE":	fore = Brushes.Blue; break;
					case "RED":		fore = Brushes.Red; break;
					case "GREEN":	fore = Brushes.ForestGreen; break;
					case "BOLD":	fnt = fontbold; break;
				};
			}
			catch(Exception e)
			{
				// On a decoding failure the message area shows the exception text instead.
				ap = "Exception " + e.Message;
			}

			// The first 45 pixels hold the hh:mm text in the plain font. The message fills the
			// rest of the cell, right-aligned when aligns holds "R", and drawn in the chosen brush
			// or the bold font.
			RectangleF rec = Bounds;
			rec.Offset(45, 0);
			rec.Width -= 45;

			g.FillRectangle(back, Bounds);
			g.DrawString(dates, font, fore, Bounds);
			g.DrawString(ap, fnt, fore, rec, fmt);
		}
	}
}
