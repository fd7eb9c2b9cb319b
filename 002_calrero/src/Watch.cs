/*
 * Slot window of the HardwareMonitor ("Визуализация"). It owns 256 Memslots, the index being the
 * slot id: 0..127 are bit slots (0..63 placed by the user, 64..127 filled by
 * HardwareMonitor.CreateSlots), 128..255 are memory slots. A slot is on the window while it is in
 * use; HardwareMonitor.PLCRead reads and writes every slot that has an address.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI;

namespace calrero
{
	public class Watch : WeifenLuo.WinFormsUI.DockContent
	{
		const int maxslots=256;
		const int userbitslots=64;		// bit slots 64..127 belong to CreateSlots
		const int firstmemslot=128;
		const int cellx=136;			// grid for placing new slots (multiples of 8, as Memslot snaps)
		const int celly=104;

		public ArrayList ioslots=new ArrayList();
		public bool canedit=false;		// slots may be moved and resized
		public int active=-1;			// id of the slot clicked last

		private HardwareMonitor hm;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.ToolBarButton tbBits;
		private System.Windows.Forms.ToolBarButton tbMem;
		private System.Windows.Forms.ToolBarButton tbDelete;
		private System.Windows.Forms.ToolBarButton tbEdit;

		public Watch(HardwareMonitor h)
		{
			hm=h;
			InitializeComponent();
			for (int i=0;i<maxslots;i++)
			{
				ioslots.Add(new Memslot(hm,i));
			}
		}

		// The slot keeps its place on the window; a new one gets the first free cell.
		public void ActivateSlot(int slot,int addr)
		{
			Memslot ms=(Memslot)ioslots[slot];
			ms.Started=false;
			ms.Address=addr;
			ms.Started=true;
			ShowSlot(ms);
			ms.GenerateText();
		}

		public void DeactivateSlot(int slot)
		{
			Memslot ms=(Memslot)ioslots[slot];
			ms.Started=false;
			ms.Address=-1;
			panel1.Controls.Remove(ms);
			if (active==slot) active=-1;
		}

		public void ClearSlots()
		{
			for (int i=0;i<maxslots;i++)
			{
				DeactivateSlot(i);
			}
		}

		// object[] of every slot that has an address (see Memslot.Serialize)
		public ArrayList Serialize()
		{
			ArrayList al=new ArrayList();
			for (int i=0;i<maxslots;i++)
			{
				object[] s=((Memslot)ioslots[i]).Serialize();
				if (s!=null) al.Add(s);
			}
			return al;
		}

		public void Deserialize(ArrayList al)
		{
			ClearSlots();
			for (int i=0;i<al.Count;i++)
			{
				object[] s=(object[])al[i];
				Memslot ms=(Memslot)ioslots[(int)s[10]];
				panel1.Controls.Add(ms);
				ms.Deserialize(s);
			}
		}

		private void ShowSlot(Memslot ms)
		{
			if (panel1.Controls.Contains(ms)) return;
			int cols=Math.Max(4,panel1.ClientSize.Width/cellx);
			for (int n=0;;n++)
			{
				Rectangle r=new Rectangle((n%cols)*cellx,(n/cols)*celly,ms.Width,ms.Height);
				bool free=true;
				foreach (Control c in panel1.Controls)
				{
					if (c.Bounds.IntersectsWith(r))
					{
						free=false;
						break;
					}
				}
				if (free)
				{
					ms.Location=r.Location;
					break;
				}
			}
			panel1.Controls.Add(ms);
			ms.Visible=true;
			ms.BringToFront();
		}

		// A new slot has no address yet: a double click on it opens the address box.
		private void NewSlot(int first,int last)
		{
			for (int i=first;i<last;i++)
			{
				Memslot ms=(Memslot)ioslots[i];
				if (!panel1.Controls.Contains(ms))
				{
					ms=new Memslot(hm,i);		// a new slot takes the base and data size of the open project
					ioslots[i]=ms;
					ShowSlot(ms);
					active=i;
					return;
				}
			}
			MessageBox.Show("Свободных слотов нет","Визуализация");
		}

		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			switch (toolBar1.Buttons.IndexOf(e.Button))
			{
				case 0:
					NewSlot(0,userbitslots);
					break;
				case 1:
					NewSlot(firstmemslot,maxslots);
					break;
				case 2:
					if (active>-1) DeactivateSlot(active);
					break;
				case 3:
					canedit=tbEdit.Pushed;
					break;
			}
		}

		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.tbBits = new System.Windows.Forms.ToolBarButton();
			this.tbMem = new System.Windows.Forms.ToolBarButton();
			this.tbDelete = new System.Windows.Forms.ToolBarButton();
			this.tbEdit = new System.Windows.Forms.ToolBarButton();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.AutoScroll = true;
			this.panel1.BackColor = System.Drawing.SystemColors.AppWorkspace;
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Name = "panel1";
			// 
			// tbBits
			// 
			this.tbBits.Text = "Биты";
			this.tbBits.ToolTipText = "Новый слот ввода-вывода";
			// 
			// tbMem
			// 
			this.tbMem.Text = "Память";
			this.tbMem.ToolTipText = "Новый слот памяти";
			// 
			// tbDelete
			// 
			this.tbDelete.Text = "Удалить";
			this.tbDelete.ToolTipText = "Удалить выбранный слот";
			// 
			// tbEdit
			// 
			this.tbEdit.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbEdit.Text = "Правка";
			this.tbEdit.ToolTipText = "Перемещение и изменение размеров слотов";
			// 
			// toolBar1
			// 
			this.toolBar1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.tbBits,
																						this.tbMem,
																						this.tbDelete,
																						this.tbEdit});
			this.toolBar1.ButtonSize = new System.Drawing.Size(60, 22);
			this.toolBar1.Dock = System.Windows.Forms.DockStyle.Top;
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// Watch
			// 
			this.ClientSize = new System.Drawing.Size(560, 420);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.toolBar1);
			this.HideOnClose = true;
			this.Name = "Watch";
			this.ShowHint = WeifenLuo.WinFormsUI.DockState.Document;
			this.Text = "Визуализация";
			this.ResumeLayout(false);
		}
	}
}
