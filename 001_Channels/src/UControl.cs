/*
 * Defines the PLC and element interfaces and the visible label that represents an element on an
 * HMI panel. The constructor adds the label to the form's panel and routes its clicks to the
 * owning element. In design mode a click shows the element's properties; otherwise it runs the
 * element's click action. Wire attaches a PickBox for moving and resizing, and the PickBox calls
 * back into the SnapToGrid methods after a drag.
 */
using System;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Timers;


namespace Channels
{
	public interface IPlc{
		bool GetBit(int addr);
		void SetBit(int addr, bool bit);
		int  GetWord(int addr);
		void SetWord(int addr,int w);
		int  GetByte(int addr);
		void SetByte(int addr,int w);
		void StoreMessage(int group,int val);
		int  GetScanTime();
		DataTable GetCurrentMessages(string dt);
		bool CheckCurrentMessages(string dt);
	}

	public interface ISerializable{
		object[] SerializeObject();
		void DeserializeObject(object[] so); 
	}
	public interface IBase{
		string    cName   { get;set;}
		string    cType   { get;set;}
		Point     cLocation { get;set;}
		Size      cSize { get;set;}
		UControl  cObject { get;}
		object[]  SerializeObject();
		void      DeserializeObject(object[] so);
		void      ShowProperty();
		void      ShowControl();
		void      ClickControl();
		void      AnimateControl();
		int       Value();
		int       Sync();
	}

	/// <summary>
	/// Видимая часть элемента HMI на панели экрана
	/// </summary>
	public class UControl : Label
	{
		private HMIPanel form;
		private IBase owner;
		private PickBox pickbox;
		private bool _togrid = true;

		public UControl(HMIPanel f, IBase owner)
		{
			form = f;
			this.owner = owner;
			form.Panel.Controls.Add(this);
			Click += new EventHandler(UControl_Click);
		}

		/// <summary>
		/// Номер картинки; номер за концом списка картинок дает последнюю картинку, пустой список - без картинки
		/// </summary>
		public new int ImageIndex
		{
			get { return base.ImageIndex; }
			set
			{
				// Example with three images: a value of 5 becomes 2; with an empty list any value
				// of 0 or more becomes -1.
				if(ImageList != null && value >= ImageList.Images.Count)
					value = ImageList.Images.Count - 1;
				base.ImageIndex = value;
			}
		}

		public void SetImageList(ImageList il)
		{
			ImageList = il;
		}

		/// <summary>
		/// Маркеры перемещения и изменения размеров в режиме конструирования
		/// </summary>
		public void Wire()
		{
			// Creates one PickBox per control, on the first call only.
			if(pickbox == null)
				pickbox = new PickBox(this);
			pickbox.WireControl(this);
		}

		public bool toGrid
		{
			get { return _togrid; }
			set { _togrid = value; }
		}

		public int SnapToGridX(int x)
		{
			return Snap(x, form.gridX);
		}

		public int SnapToGridY(int y)
		{
			return Snap(y, form.gridY);
		}

		public int SnapToGridW(int w)
		{
			// Width and height never snap below one grid cell: with gridX at 10, a width of 3
			// rounds to 0 and is raised to 10.
			return Math.Max(Snap(w, form.gridX), form.gridX);
		}

		public int SnapToGridH(int h)
		{
			return Math.Max(Snap(h, form.gridY), form.gridY);
		}

		private static int Snap(int v, int grid)
		{
			// A grid of 1 or less leaves the value unchanged, which also avoids dividing by zero.
			if(grid <= 1)
				return v;
			// Rounds to the nearest multiple; Math.Round rounds halves to even, so with a grid of
			// 10 both 15 and 25 give 20.
			return (int)Math.Round((double)v / grid) * grid;
		}

		private void UControl_Click(object sender, EventArgs e)
		{
			if(form.DesignMode)
				owner.ShowProperty();
			else
				owner.ClickControl();
		}
	}
}
