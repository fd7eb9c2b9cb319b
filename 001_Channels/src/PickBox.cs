/*
 * Adds design-time selection handles to a Label-based control so the user can move and resize it
 * with the mouse. The constructor hooks the control's mouse, paint and leave events. A click wired
 * through WireControl, or a call to ForceSelect, marks the control selected and lays out eight
 * handle rectangles in its own client coordinates, so Paint can draw them directly. MouseDown
 * records the press point and which handle or the body was hit. MouseMove turns later motion into
 * SetBounds deltas once the pointer leaves a small dead zone, and MouseUp snaps the result to the
 * grid and repaints.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Channels
{
	public class PickBox
	{ 
		private const int BOX_SIZE = 6;
		private const int MIN_SIZE = 20;
		private Color BOX_COLOR = Color.White;
		private Control m_control;
		/// <summary>
		/// Eight handles ordered clockwise from the top-left: corners at even indexes, edge
		/// midpoints at odd ones.
		/// </summary>
		private Rectangle[] lbl = new Rectangle[8];
		private int handleIndex = -1;
		private Rectangle r0 = Rectangle.Empty;
		private Point pt0 = new Point(0,0);
		private Rectangle outsideR = Rectangle.Empty;
		private Rectangle insideR = Rectangle.Empty;
		private Rectangle rectOutside = Rectangle.Empty;
		private Rectangle rectInside = Rectangle.Empty;
		/// <summary>
		/// Indexed by handle number; the ninth entry, SizeAll, is used when no handle is under the
		/// pointer.
		/// </summary>
		static Cursor[] arrArrow = new Cursor[]{Cursors.SizeNWSE, 
											   Cursors.SizeNS,
											   Cursors.SizeNESW,
											   Cursors.SizeWE,
											   Cursors.SizeNWSE,
											   Cursors.SizeNS,
											   Cursors.SizeNESW,
											   Cursors.SizeWE,
											   Cursors.SizeAll
		};

		static Brush specbr=new HatchBrush(HatchStyle.Percent75,Color.Transparent,Color.WhiteSmoke);
		static Pen specpen = new Pen(PickBox.specbr,6);
		private bool dragging;
		private Cursor oldCursor;
		private bool selected;
		private int dx;

		public PickBox(Control c)
		{
			m_control = c;
			m_control.MouseDown += new MouseEventHandler(lbl_MouseDown);
			m_control.MouseMove += new MouseEventHandler(lbl_MouseMove);
			m_control.MouseUp +=new MouseEventHandler(lbl_MouseUp);
			m_control.Paint += new PaintEventHandler(m_control_Paint);
			m_control.MouseLeave +=new EventHandler(m_control_MouseLeave);
			// The parent is subscribed only if it exists at construction time; clicking the parent
			// then deselects the control.
			if(m_control.Parent!=null){
				m_control.Parent.Click +=new EventHandler(Parent_Click);
			}
			for(int i=0;i<8;i++){
				lbl[i].Size = new Size(BOX_SIZE,BOX_SIZE);
			}
		}

		public bool isSelected{
			get{
				return selected;
			}
		}
		public void WireControl(Control ctl)
		{
			ctl.Click +=new EventHandler(SelectControl);
		}
		public void ForceSelect(object sender)
		{
			selected = true;
			MoveHandles();
			// Saves the current cursor so Remove can restore it.
			oldCursor = m_control.Cursor;
			m_control.Cursor = Cursors.SizeAll;
		}
		private void SelectControl(object sender, EventArgs e)
		{
			ForceSelect(sender);
		}
		private void Parent_Click(object sender, EventArgs e)
		{
			Remove();
		}
		public void Remove()
		{
			if(m_control!=null){
				HideHandles();
				m_control.Cursor = oldCursor;
			}
			selected = false;
			m_control.Refresh();
		}
		private void ShowHandles()
		{
		}
		private void HideHandles()
		{
		}
		private void MoveHandles()
		{
			if(((Label)m_control).BorderStyle==BorderStyle.None){
				dx = 2;
			}else{
				dx = 0;
			}
			int x = m_control.Left;
			int y = m_control.Top;
			// Example: a borderless control 100 pixels wide gives w = 100 - 6 - 3 + 2 = 93, so the
			// top handles sit at x 0, 46 and 93.
			int w = m_control.Width - BOX_SIZE - 3 + dx;
			int h = m_control.Height - BOX_SIZE - 3 + dx;
			int[] hx,hy;
			int i;
			hx = new int[] {				 0,w/2,w, w, w,w/2,			 0 , 0 };
			hy = new int[] {				 0,  0, 0,h/2, h,  h, h , h/2};
			
			for(i=0;i<8; i++){
				lbl[i].Location = new Point(hx[i],hy[i]);
				lbl[i].Size     = new Size(BOX_SIZE,BOX_SIZE);
			}
		}
		private void lbl_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			pt0.X = e.X;
			pt0.Y = e.Y;
			// A 9x9 dead zone centred on the press point; MouseMove starts a drag only after the
			// left button carries the pointer outside it.
			r0.Location = new Point(e.X-4,e.Y-4);
			r0.Size = new Size(9,9);
			int i=0;
			// If no handle contains the point, the loop ends with i = 8, which selects the case
			// that moves the whole control.
			for(i=0;i<8;i++){
				if(lbl[i].Contains(e.X,e.Y)){
					break;
				}
			}
			handleIndex = i;
		}

		private void lbl_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int sx = 0;
			int sy = 0;
			if(!dragging && !r0.Contains(e.X,e.Y) && e.Button == MouseButtons.Left){
				dragging = true;
			}
			int dx = 0,dw=0;
			int dy = 0,dh=0;
			if(!selected){
				return;
			}
			int i=0;
			if(!dragging){
				for(i=0;i<8;i++){
					if(lbl[i].Contains(e.X,e.Y)){break;}
				}
				m_control.Cursor = arrArrow[i];
			}
			if(dragging){
				sx = e.X - pt0.X;
				sy = e.Y - pt0.Y;

				// Left and top handles move the control along with the mouse, so the pointer keeps
				// its client offset and pt0 stays fixed. Right and bottom handles leave the origin
				// in place, so pt0 is advanced to keep each delta incremental. Example for handle
				// 3: with pt0.X at 50 and the pointer at 55, sx is 5, the width grows by 5, and
				// pt0.X becomes 55.
				switch(handleIndex)
				{
					case 0:
						dx = sx; 
						dw = -sx;
						dy = sy;
						dh = -sy;
						break;
					case 1:
						dy = sy;
						dh = -sy;
						break;
					case 2:
						pt0.X = e.X;
						dw = sx;
						dy = sy; 
						dh = -sy;
						break;
					case 3:
						pt0.X = e.X;
						dw = sx;
						break;
					case 4:
						pt0.X = e.X;
						pt0.Y = e.Y;
						dw = sx;
						dh = sy;
						break;
					case 5:
						pt0.Y = e.Y;
						dh = sy;
						break;
					case 6:
						pt0.Y = e.Y;
						dx = sx;
						dw = -sx;
						dh = sy;
						break;
					case 7:
						dx = sx;
						dw = -sx;
						break;
					case 8:
						dx = sx;
						dy = sy;
						break;
				}
				m_control.SetBounds(m_control.Left+dx,m_control.Top+dy,m_control.Width+dw,m_control.Height+dh);
				MoveHandles();
			}
		}
		private void SnapToGrid()
		{
			// Snapping is applied only when toGrid is set on the control.
			UControl uc = (UControl)m_control;
			if(uc.toGrid){
				int x=m_control.Left;
				int y=m_control.Top;
				int w=m_control.Width;
				int h=m_control.Height;
				m_control.Location = new Point(uc.SnapToGridX(x),uc.SnapToGridY(y));
				m_control.Size = new Size(uc.SnapToGridW(w),uc.SnapToGridH(h));
			}
		}
		private void lbl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			dragging = false;
			// Snapping runs before MoveHandles so the handles match the final bounds.
			SnapToGrid();
			MoveHandles();
			selected = true;
			m_control.Refresh();
		}

		private void m_control_Paint(object sender, PaintEventArgs e)
		{
			if(selected){
				// Covers the invalidated area with the hatch pattern as a selection highlight,
				// then outlines each handle.
				e.Graphics.FillRectangle(specbr,e.ClipRectangle);
				for(int i=0;i<8; i++){
					e.Graphics.DrawRectangle(System.Drawing.Pens.Black,lbl[i]);
				}
			}
		}

		private void m_control_MouseLeave(object sender, EventArgs e)
		{
			// Ends the current drag; MouseMove can restart it while the left button is down
			// outside the dead zone.
			dragging = false;
		}
	}


}
