/*
 * Plain stand-in for the WeifenLuo.WinFormsUI docking library (old 1.x API): it hosts the contents
 * in tabs inside the main window (left, right, top and bottom tool areas and a central document
 * area) or in a small floating window. It was written from its callers in 002_calrero only, so it
 * has just the members they use. Auto-hide states dock like the plain side states.
 *
 * This file: the DockPanel host. Each side area is a TabControl with a Splitter; an area without
 * contents is collapsed. The user closes a tab with its context menu or a middle click.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WeifenLuo.WinFormsUI
{
	public class DockPanel : Panel
	{
		private TabControl documents;
		private TabControl left, right, top, bottom;
		private Splitter leftSplitter, rightSplitter, topSplitter, bottomSplitter;

		public DockPanel()
		{
			Dock = DockStyle.Fill;
			BackColor = SystemColors.AppWorkspace;
			documents = NewTabs(DockStyle.Fill, 0);
			// Later added controls are laid out first, so left and right get the full height and
			// top and bottom sit between them.
			Controls.Add(documents);
			bottom = AddArea(DockStyle.Bottom, 180, out bottomSplitter);
			top = AddArea(DockStyle.Top, 150, out topSplitter);
			right = AddArea(DockStyle.Right, 240, out rightSplitter);
			left = AddArea(DockStyle.Left, 240, out leftSplitter);
			UpdateAreas();
		}

		private TabControl AddArea(DockStyle side, int size, out Splitter splitter)
		{
			splitter = new Splitter();
			splitter.Dock = side;
			Controls.Add(splitter);
			TabControl tabs = NewTabs(side, size);
			Controls.Add(tabs);
			return tabs;
		}

		private TabControl NewTabs(DockStyle side, int size)
		{
			TabControl tabs = new TabControl();
			tabs.Dock = side;
			if (side == DockStyle.Left || side == DockStyle.Right)
				tabs.Width = size;
			else if (side != DockStyle.Fill)
				tabs.Height = size;
			if (side != DockStyle.Fill)
				tabs.Alignment = TabAlignment.Bottom;
			tabs.MouseUp += new MouseEventHandler(Tabs_MouseUp);
			return tabs;
		}

		private TabControl AreaFor(DockState state)
		{
			switch (state)
			{
				case DockState.DockLeft:
				case DockState.DockLeftAutoHide: return left;
				case DockState.DockRight:
				case DockState.DockRightAutoHide: return right;
				case DockState.DockTop:
				case DockState.DockTopAutoHide: return top;
				case DockState.DockBottom:
				case DockState.DockBottomAutoHide: return bottom;
			}
			return documents;
		}

		// Collapses the areas that hold no contents.
		private void UpdateAreas()
		{
			left.Visible = leftSplitter.Visible = left.TabCount > 0;
			right.Visible = rightSplitter.Visible = right.TabCount > 0;
			top.Visible = topSplitter.Visible = top.TabCount > 0;
			bottom.Visible = bottomSplitter.Visible = bottom.TabCount > 0;
			documents.Visible = documents.TabCount > 0;
		}

		internal void Add(DockContent content, DockState state)
		{
			content.TopLevel = false;
			content.FormBorderStyle = FormBorderStyle.None;
			content.Dock = DockStyle.Fill;
			if (state == DockState.Float)
			{
				FloatWindow window = new FloatWindow(content);
				Form owner = FindForm();
				if (owner != null)
				{
					window.Owner = owner;
					window.Location = new Point(owner.Left + (owner.Width - window.Width) / 2,
						owner.Top + (owner.Height - window.Height) / 2);
				}
				content.HostWindow = window;
				window.Controls.Add(content);
				content.Visible = true;
				window.Show();
				return;
			}
			TabPage page = new TabPage(content.TabText);
			page.Controls.Add(content);
			content.HostPage = page;
			content.Visible = true;
			AreaFor(state).TabPages.Add(page);
			UpdateAreas();
		}

		// Takes the content out of its tab page or floating window; the content itself stays.
		internal void Remove(DockContent content)
		{
			TabPage page = content.HostPage;
			Form window = content.HostWindow;
			content.HostPage = null;
			content.HostWindow = null;
			if (page != null && !page.Disposing && !page.IsDisposed && !Disposing && !IsDisposed)
			{
				page.Controls.Remove(content);
				TabControl tabs = page.Parent as TabControl;
				if (tabs != null)
					tabs.TabPages.Remove(page);
				page.Dispose();
				UpdateAreas();
			}
			if (window != null && !window.Disposing && !window.IsDisposed)
			{
				window.Controls.Remove(content);
				window.Hide();
				window.Dispose();
			}
		}

		internal void ActivateContent(DockContent content)
		{
			if (content.HostPage != null)
			{
				TabControl tabs = content.HostPage.Parent as TabControl;
				if (tabs != null)
					tabs.SelectedTab = content.HostPage;
			}
			else if (content.HostWindow != null)
				content.HostWindow.Activate();
			content.Focus();
		}

		internal void UpdateCaption(DockContent content)
		{
			if (content.HostPage != null)
				content.HostPage.Text = content.TabText;
			if (content.HostWindow != null)
				content.HostWindow.Text = content.TabText;
		}

		// Right click on a tab offers to close it; a middle click closes it at once.
		private void Tabs_MouseUp(object sender, MouseEventArgs e)
		{
			TabControl tabs = (TabControl)sender;
			for (int i = 0; i < tabs.TabCount; i++)
			{
				if (!tabs.GetTabRect(i).Contains(e.Location))
					continue;
				DockContent content = ContentOf(tabs.TabPages[i]);
				if (content == null)
					return;
				if (e.Button == MouseButtons.Middle)
					content.Close();
				else if (e.Button == MouseButtons.Right)
				{
					tabs.SelectedIndex = i;
					ContextMenu menu = new ContextMenu();
					menu.MenuItems.Add("Закрыть", delegate { content.Close(); });
					menu.Show(tabs, e.Location);
				}
				return;
			}
		}

		private static DockContent ContentOf(TabPage page)
		{
			foreach (Control c in page.Controls)
			{
				if (c is DockContent)
					return (DockContent)c;
			}
			return null;
		}

		// A small tool window holding one floating content; closing it closes the content.
		private class FloatWindow : Form
		{
			private DockContent content;

			public FloatWindow(DockContent content)
			{
				this.content = content;
				Text = content.TabText;
				FormBorderStyle = FormBorderStyle.SizableToolWindow;
				ShowInTaskbar = false;
				StartPosition = FormStartPosition.Manual;
				ClientSize = content.ClientSize;
			}

			protected override void OnFormClosing(FormClosingEventArgs e)
			{
				base.OnFormClosing(e);
				if (e.Cancel || e.CloseReason != CloseReason.UserClosing || content.HostWindow != this)
					return;
				// The content decides (hide, or close and dispose, which disposes this window too);
				// that runs after this event has finished.
				e.Cancel = true;
				BeginInvoke(new MethodInvoker(content.Close));
			}
		}
	}
}
