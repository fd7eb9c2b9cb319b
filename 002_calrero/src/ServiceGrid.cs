/*
 * Common base of the IDE's grid windows (program list, editors, symbol table, hardware tables,
 * output window and the other service panes): a dockable window with a toolbar on top, the main
 * grid dataGrid1 filling the rest, and a second grid dataGrid2 with its splitter that are hidden
 * until a subclass shows them. The toolbar starts with no buttons, because the subclasses number
 * their buttons from 0. The image list holds the 43 toolbar images (blank placeholders here).
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace calrero
{
	public class ServiceGrid : WeifenLuo.WinFormsUI.DockContent
	{
		private IContainer components;

		public DataGrid dataGrid1;
		public DataGrid dataGrid2;
		protected Splitter splitter1;
		protected ToolBar toolBar1;
		protected ImageList imageList1;
		protected Timer timer1;

		// context menu of dataGrid1; subclasses attach their handlers to the items
		protected ContextMenu contextMenu0;
		protected MenuItem menuItem03;		// копировать ячейку, включается наследником
		protected MenuItem menuItem09;		// удалить
		protected MenuItem menuItem011;		// отменить

		// start of a drag from dataGrid1 (DragDropSupport)
		private Rectangle dragbox = Rectangle.Empty;
		private string dragtext;

		private const int imagecount = 43;

		public ServiceGrid()
		{
			components = new Container();
			dataGrid1 = new DataGrid();
			dataGrid2 = new DataGrid();
			splitter1 = new Splitter();
			toolBar1 = new ToolBar();
			imageList1 = new ImageList(components);
			timer1 = new Timer(components);
			contextMenu0 = new ContextMenu();
			menuItem03 = new MenuItem();
			menuItem09 = new MenuItem();
			menuItem011 = new MenuItem();

			((ISupportInitialize)(dataGrid1)).BeginInit();
			((ISupportInitialize)(dataGrid2)).BeginInit();
			SuspendLayout();

			// пустые картинки на месте значков панели инструментов
			imageList1.ImageSize = new Size(16, 16);
			imageList1.TransparentColor = Color.Transparent;
			for (int i = 0; i < imagecount; i++)
			{
				imageList1.Images.Add(new Bitmap(16, 16));
			}

			menuItem03.Text = "Копировать";
			menuItem03.Enabled = false;
			menuItem03.Click += new EventHandler(menuItem03_Click);
			menuItem09.Text = "Удалить";
			menuItem011.Text = "Отменить";
			contextMenu0.MenuItems.AddRange(new MenuItem[] { menuItem03, menuItem09, menuItem011 });

			toolBar1.Appearance = ToolBarAppearance.Flat;
			toolBar1.Dock = DockStyle.Top;
			toolBar1.DropDownArrows = true;
			toolBar1.ImageList = imageList1;
			toolBar1.ShowToolTips = true;
			toolBar1.Visible = false;
			toolBar1.Name = "toolBar1";

			dataGrid1.Dock = DockStyle.Fill;
			dataGrid1.ContextMenu = contextMenu0;
			dataGrid1.AllowDrop = true;		// HardwareTable и SymbolTable принимают перетаскиваемые строки
			dataGrid1.Name = "dataGrid1";

			splitter1.Dock = DockStyle.Top;
			splitter1.Height = 3;
			splitter1.Visible = false;
			splitter1.Name = "splitter1";

			dataGrid2.Dock = DockStyle.Fill;
			dataGrid2.Visible = false;
			dataGrid2.Name = "dataGrid2";

			// окна служб меню показывают снова тем же экземпляром: вкладка их только скрывает (Editor, Netman и HexEditor закрываются)
			HideOnClose = true;

			// docking goes from the last control to the first: toolbar, dataGrid1, splitter, dataGrid2
			AutoScaleBaseSize = new Size(5, 13);
			ClientSize = new Size(376, 293);
			Controls.AddRange(new Control[] { dataGrid2, splitter1, dataGrid1, toolBar1 });
			((ISupportInitialize)(dataGrid1)).EndInit();
			((ISupportInitialize)(dataGrid2)).EndInit();
			ResumeLayout(false);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		// значок окна из списка картинок
		public void SetIconIndex(int index)
		{
			Icon = Icon.FromHandle(((Bitmap)imageList1.Images[index]).GetHicon());
		}

		// стиль таблицы для dataGrid1; clear - убрать прежние стили
		public void AddDataTableStyle(DataGridTableStyle style, bool clear)
		{
			if (clear)
			{
				dataGrid1.TableStyles.Clear();
			}
			dataGrid1.TableStyles.Add(style);
		}

		// заголовок окна (по нему Program ищет открытые документы)
		public void SetText(string text)
		{
			Text = text;
		}

		// наследник обходится без контекстного меню таблицы
		public void DisableContextMenu()
		{
			dataGrid1.ContextMenu = null;
		}

		// текст ячейки dataGrid1 можно перетащить в другое окно как строку
		public void DragDropSupport()
		{
			dataGrid1.MouseDown += new MouseEventHandler(dragGrid_MouseDown);
			dataGrid1.MouseMove += new MouseEventHandler(dragGrid_MouseMove);
		}

		private void dragGrid_MouseDown(object sender, MouseEventArgs e)
		{
			dragbox = Rectangle.Empty;
			DataGrid.HitTestInfo hti = dataGrid1.HitTest(e.X, e.Y);
			if (e.Button != MouseButtons.Left || hti.Type != DataGrid.HitTestType.Cell) return;
			dragtext = dataGrid1[hti.Row, hti.Column].ToString();
			Size ds = SystemInformation.DragSize;
			dragbox = new Rectangle(e.X - ds.Width / 2, e.Y - ds.Height / 2, ds.Width, ds.Height);
		}

		private void dragGrid_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || dragbox == Rectangle.Empty || dragbox.Contains(e.X, e.Y)) return;
			dragbox = Rectangle.Empty;
			dataGrid1.DoDragDrop(dragtext, DragDropEffects.Copy);
		}

		// копирование текущей ячейки в буфер обмена
		private void menuItem03_Click(object sender, EventArgs e)
		{
			object val;
			try
			{
				val = dataGrid1[dataGrid1.CurrentCell];
			}
			catch
			{
				return;
			}
			Clipboard.SetDataObject(val.ToString(), true);
		}
	}
}
