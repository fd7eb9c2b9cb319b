/*
 * Plain stand-in for the WeifenLuo.WinFormsUI docking library (old 1.x API): it hosts the contents
 * in tabs inside the main window (left, right, top and bottom tool areas and a central document
 * area) or in a small floating window. It was written from its callers in 002_calrero only, so it
 * has just the members they use. Auto-hide states dock like the plain side states.
 *
 * This file: the DockContent base form and the DockState and DockAreas enums.
 */
using System;
using System.Windows.Forms;

namespace WeifenLuo.WinFormsUI
{
	public enum DockState
	{
		Unknown,
		Float,
		DockTopAutoHide,
		DockLeftAutoHide,
		DockBottomAutoHide,
		DockRightAutoHide,
		Document,
		DockTop,
		DockLeft,
		DockBottom,
		DockRight,
		Hidden
	}

	[Flags]
	public enum DockAreas
	{
		Float = 1,
		DockLeft = 2,
		DockRight = 4,
		DockTop = 8,
		DockBottom = 16,
		Document = 32
	}

	public class DockContent : Form
	{
		private DockPanel dockPanel;
		private DockState dockState = DockState.Unknown;
		private DockState showHint = DockState.Unknown;
		private DockAreas dockableAreas = DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight
			| DockAreas.DockTop | DockAreas.DockBottom | DockAreas.Document;
		private bool hideOnClose;
		private string tabText;

		// Where the content sits now: a tab page of one of the panel's areas, or a floating window.
		// DockPanel sets and clears these.
		internal TabPage HostPage;
		internal Form HostWindow;

		public DockContent()
		{
		}

		public DockPanel DockPanel
		{
			get { return dockPanel; }
		}

		public DockAreas DockableAreas
		{
			get { return dockableAreas; }
			set { dockableAreas = value; }
		}

		// The state Show(DockPanel) uses.
		public DockState ShowHint
		{
			get { return showHint; }
			set { showHint = value; }
		}

		public bool HideOnClose
		{
			get { return hideOnClose; }
			set { hideOnClose = value; }
		}

		public string TabText
		{
			get { return String.IsNullOrEmpty(tabText) ? Text : tabText; }
			set
			{
				tabText = value;
				if (dockPanel != null)
					dockPanel.UpdateCaption(this);
			}
		}

		// Setting it moves a shown content to that area; before the first Show it becomes the hint.
		public DockState DockState
		{
			get { return dockState; }
			set
			{
				if (value == dockState)
					return;
				if (value == DockState.Hidden)
					Hide();
				else if (dockPanel == null)
					showHint = value;
				else
					Show(dockPanel, value);
			}
		}

		public void Show(DockPanel dockPanel)
		{
			Show(dockPanel, showHint);
		}

		public void Show(DockPanel dockPanel, DockState dockState)
		{
			if (dockPanel == null)
				dockPanel = this.dockPanel;
			if (dockPanel == null)
				throw new ArgumentNullException("dockPanel");
			if (dockState == DockState.Hidden)
			{
				this.dockPanel = dockPanel;
				Hide();
				return;
			}
			dockState = Resolve(dockState);
			bool shown = HostPage != null || HostWindow != null;
			if (!shown || dockPanel != this.dockPanel || dockState != this.dockState)
			{
				if (this.dockPanel != null)
					this.dockPanel.Remove(this);
				this.dockPanel = dockPanel;
				this.dockState = dockState;
				dockPanel.Add(this, dockState);
			}
			Visible = true;
			Activate();
		}

		// Removes the tab (or floating window) but keeps the content for a later Show.
		public new void Hide()
		{
			if (dockPanel != null)
				dockPanel.Remove(this);
			if (dockState != DockState.Unknown)
				dockState = DockState.Hidden;
		}

		// Hides a HideOnClose content; otherwise closes it as a form does, which disposes it.
		public new void Close()
		{
			if (hideOnClose)
				Hide();
			else
				base.Close();
		}

		public new void Activate()
		{
			if (dockPanel != null && (HostPage != null || HostWindow != null))
				dockPanel.ActivateContent(this);
			else
				base.Activate();
		}

		// A close that reaches the form itself (for example through ((Form)x).Close()) only hides
		// a HideOnClose content.
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (!e.Cancel && hideOnClose && e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			if (dockPanel != null)
				dockPanel.UpdateCaption(this);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && dockPanel != null)
				dockPanel.Remove(this);
			base.Dispose(disposing);
		}

		private static DockAreas AreaOf(DockState state)
		{
			switch (state)
			{
				case DockState.Float: return DockAreas.Float;
				case DockState.DockLeft:
				case DockState.DockLeftAutoHide: return DockAreas.DockLeft;
				case DockState.DockRight:
				case DockState.DockRightAutoHide: return DockAreas.DockRight;
				case DockState.DockTop:
				case DockState.DockTopAutoHide: return DockAreas.DockTop;
				case DockState.DockBottom:
				case DockState.DockBottomAutoHide: return DockAreas.DockBottom;
				case DockState.Document: return DockAreas.Document;
			}
			return 0;
		}

		// The wanted state if DockableAreas allows it, else the first allowed one.
		private DockState Resolve(DockState state)
		{
			if ((dockableAreas & AreaOf(state)) != 0)
				return state;
			DockState[] order = { DockState.Document, DockState.DockLeft, DockState.DockRight,
				DockState.DockBottom, DockState.DockTop, DockState.Float };
			foreach (DockState s in order)
			{
				if ((dockableAreas & AreaOf(s)) != 0)
					return s;
			}
			return DockState.Document;
		}
	}
}
