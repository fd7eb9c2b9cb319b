/*
 * Edits a 2048-byte memory bank as a grid of 128 rows of 16 cells, shown in octal, decimal or hex
 * as bytes, words or double words. Cell text lives in the HexData table of a shared DataSet, and
 * the grid binds to a DataView sorted by Circuit and Number. The grid's table style is read-only,
 * so a floating TextBox laid over a cell does the editing. The fields codebase and datasize hold
 * the chosen format, while codebase_old and datasize_old hold the format the cell text is actually
 * in; ChangeView rewrites every row from the old format to the new one and then makes them equal.
 * Saving to a file and writing to the controller both use a copy converted to two-digit hex bytes,
 * and loading from either source starts from that format.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;
using System.Data;
using WeifenLuo.WinFormsUI;
using Compress.Lzss;
using FSim;
using System.Runtime.Remoting.Channels;

namespace calrero
{
	/// <summary>
	/// Summary description for HexEditor.
	/// </summary>
	public class HexEditor : ServiceGrid
	{
		// Объект данных
		private DataSet dataset;
		/// <summary>
		/// View over the HexData table that the grid shows; the handlers below replace it whenever
		/// the table is rebuilt.
		/// </summary>
		private DataView dataview;

		// Корневой объект
		private Fregat instance;

		// Кнопки панели управления
		private	ToolBarButton	
			tbNew = new ToolBarButton(),
			tbLoad = new ToolBarButton(),
			tbSave = new ToolBarButton(),
			tbSep = new ToolBarButton(),
			tbRead = new ToolBarButton(),
			tbWrite = new ToolBarButton();

		/// <summary>
		/// Both dialogs are limited to *.dataset files, which hold an LZSS-compressed
		/// BinaryFormatter image of the table.
		/// </summary>
		private OpenFileDialog openFileDialog1;
		private SaveFileDialog saveFileDialog1;

		/// <summary>
		/// Overlay editor placed over the clicked cell by StartEditing and hidden again by
		/// StopEditing.
		/// </summary>
		public TextBox tbox = new TextBox();
		protected ComboBox
			comboBox1 = new ComboBox(),
			combobase = new ComboBox(),
			combosize = new ComboBox();
		protected Label Label1 = new Label();
		protected Button button1 = new Button();
			// Вид чисел
		protected int	 
			codebase = 8, 
			datasize = 0,
			codebase_old = 8, 
			datasize_old = 0;

		/// <summary>
		/// Grid row and column of the cell being edited; column 0 is the address, so data column
		/// "i"+(ecol-1) receives the value.
		/// </summary>
		private	int	erow = -1;

		private int ecol = -1;

		/// <summary>
		/// True while the overlay TextBox is shown; it keeps StartEditing from running twice.
		/// </summary>
		private bool editing = false;
		private bool changed = true;
		

		public HexEditor(Fregat inst)
		{
			instance = inst;
			Text = "Редактор данных";
			dataGrid1.CaptionText = "";

			// Панель управления
			ToolBar toolbar = toolBar1;
			toolbar.ButtonSize = new Size(14,14);

			tbNew.ToolTipText = "Новый блок данных";
			tbNew.ImageIndex = 0;

			tbLoad.ToolTipText = "Загрузить блок из файла";
			tbLoad.ImageIndex = 1;

			tbSave.ToolTipText = "Сохранить блок в файл";
			tbSave.ImageIndex = 2;

			tbSep.Style = ToolBarButtonStyle.Separator;

			tbRead.ToolTipText = "Прочитать блок из ПЛК";
			tbRead.Style = ToolBarButtonStyle.PushButton;
			tbRead.ImageIndex = 27;

			tbWrite.ToolTipText = "Записать блок в ПЛК";
			tbWrite.Style = ToolBarButtonStyle.PushButton;
			tbWrite.ImageIndex = 28;

			toolbar.Buttons.Add(tbNew);
			toolbar.Buttons.Add(tbLoad);
			toolbar.Buttons.Add(tbSave);
			toolbar.Buttons.Add(tbSep);
			toolbar.Buttons.Add(tbRead);
			toolbar.Buttons.Add(tbWrite);
		 
			// Диалоги открытия - сохранения файла
			openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			openFileDialog1.Filter = "Datasets (*.dataset)|*.dataset";
			openFileDialog1.Title = "Загрузить блок данных";

			saveFileDialog1 = new SaveFileDialog();
			saveFileDialog1.Filter = "Datasets (*.dataset)|*.dataset";
			saveFileDialog1.Title = "Сохранить блок данных";

			Label1.Text = "Банк:";
			Label1.Dock = DockStyle.Right;
			Label1.Width = 45;
			Label1.TextAlign = ContentAlignment.MiddleRight;

			comboBox1.Dock = DockStyle.Right;
			comboBox1.Width = 50;
			// Eight banks; bank n starts at address 2048+n*4096, so bank 7 starts at 30720.
			for (int i = 0; i < 8; i++) comboBox1.Items.Add(i.ToString());
			comboBox1.SelectedIndex = 0; 

			toolbar.Controls.Add(Label1);
			toolbar.Controls.Add(comboBox1);

			// Выбор основания чисел

			Label label = new Label();
			label.Dock = DockStyle.Right;
			label.Text = "База:";
			label.Width = 40;
			label.TextAlign = ContentAlignment.MiddleRight;

			combobase.Dock = DockStyle.Right;
			combobase.Width = 50;
			// Index order maps to codebase 8, 10 and 16 in combobase_SelectedIndexChanged, and
			// matches the initial codebase of 8.
			combobase.Items.AddRange(new object[] {
												  "8",
												  "10",
												  "16"});
			combobase.SelectedIndex = 0;

			toolbar.Controls.Add(label);
			toolbar.Controls.Add(combobase);

			// Выбор типа данных

			label = new Label();
			label.Dock = DockStyle.Right;
			label.Text = "Данные:";
			label.Width = 60;
			label.TextAlign = ContentAlignment.MiddleRight;

			combosize.Dock = DockStyle.Right;
			combosize.Width = 80;
			// The selected index is used directly as datasize: 0 byte, 1 word, 2 double word.
			combosize.Items.AddRange(new object[] {
													 "Байт",
													 "Слово",
													 "Двойное слово"});
			combosize.SelectedIndex = 0;

			toolbar.Controls.Add(label);
			toolbar.Controls.Add(combosize);


			toolbar.Visible = true;
			toolbar.ButtonClick += new ToolBarButtonClickEventHandler(tb_ButtonClick);

			// Текстбокс для ввода значений
			tbox.Visible = false;
			tbox.KeyPress += new KeyPressEventHandler(tbox_KeyPress);
			tbox.Leave += new EventHandler(tbox_Leave);
			tbox.BorderStyle = BorderStyle.FixedSingle;
			tbox.AcceptsReturn = true;
			tbox.AcceptsTab = false;
			tbox.Multiline = true;
			tbox.BackColor = Color.LightSteelBlue;
			// The TextBox is a child of the grid, so the rectangles from GetCellBounds place it
			// directly over a cell.
			dataGrid1.Controls.Add(tbox);


			this.Layout += new LayoutEventHandler(HexEditor_Layout);

			// The handlers are attached only after the SelectedIndex assignments above, so setting
			// the initial selections does not trigger ChangeBank or ChangeView.
			comboBox1.SelectedIndexChanged += new EventHandler(comboBox1_SelectedIndexChanged);
			combobase.SelectedIndexChanged += new EventHandler(combobase_SelectedIndexChanged);
			combosize.SelectedIndexChanged += new EventHandler(combosize_SelectedIndexChanged);

			this.Closing += new CancelEventHandler(HexEditor_Closing);
			this.HideOnClose = false;
		
		}

		// Закрытие окна
		public void Close()
		{
			base.Close();

		}

		// Установка схемы данных
		public void CreateTables(DataSet ds)
		{
			// Adds the HexData schema only if the DataSet lacks it, so calling this on a populated
			// DataSet leaves its data intact.
			dataset = ds;
			dataGrid1.Font = new Font("Lucida Console", 11, FontStyle.Regular, GraphicsUnit.World, ((System.Byte)(204)));

			if(!ds.Tables.Contains("HexData"))
			{
				DataTable datatable = new DataTable("HexData");

				DataColumn column = new DataColumn("Circuit", typeof(int));
				datatable.Columns.Add(column);

				column = new DataColumn("Number", typeof(int));
				datatable.Columns.Add(column);
		
				column = new DataColumn("BaseAddress", typeof(string));
				column.DefaultValue = "00000";
				datatable.Columns.Add(column);

				column = new DataColumn("DataSize", typeof(int));
				column.DefaultValue = 0;
				datatable.Columns.Add(column);

				// Sixteen text columns i0..i15 hold one row's values; words use only i0..i7 and
				// double words only i0..i3.
				for(int i = 0; i < 16; i++)
				{
					column = new DataColumn("i"+i.ToString(), typeof(string));
					column.DefaultValue = "000";
					datatable.Columns.Add(column);
				}
			
				// Подключение данных к таблицам
				dataset.Tables.Add(datatable);

			}
		}

		public void SetData(DataSet ds)
		{
			dataset = ds;

			// SetData can be given a DataSet without HexData, in which case it creates the table
			// first.
			if(!ds.Tables.Contains("HexData"))
			{
				CreateTables(dataset);
				
			}


			//Стиль вывода IXROVEL
			DataGridTableStyle ts = new DataGridTableStyle();
			ts.GridLineStyle = DataGridLineStyle.None;
			// The style is read-only so the grid never edits cells itself; all input goes through
			// the overlay TextBox.
			ts.ReadOnly = true;
			ts.MappingName = "HexData";


			DataGridColumnStyle col1 = new UneditableBox();
			col1.MappingName = "BaseAddress";
			col1.HeaderText = "Addr";
			col1.Width = 60;
			col1.ReadOnly = true;
			ts.GridColumnStyles.Add(col1);

			ts.ReadOnly = true;

			for(int i = 0; i < 16; i++)
			{
				col1 = new UneditableBox();
				col1.MappingName = "i"+i.ToString();
				// Headers are octal offsets within the row, so columns 8..15 are titled 10..17;
				// ChangeView renames them for wider data.
				col1.HeaderText = Convert.ToString((i % 16), 8);
				col1.ReadOnly = true;
				if (i == 7)
				{
					col1.Width = 40;
				}
				else
				{
					col1.Width = 40;
				}
				ts.GridColumnStyles.Add(col1);
			}
			ShowHint = DockState.Float;

			// Устанавливаем для датагрида стиль
			AddDataTableStyle(ts, true);

			// Создаем вьюшку для датасета
			DataView view = new DataView(dataset.Tables["HexData"]);
			view.AllowNew = false;
			view.AllowDelete = false;
			// Rows sort by Circuit and then Number, which stores each row's byte offset (0, 16,
			// ... 2032), so rows stay in address order.
			view.Sort = "Circuit, Number";

			dataGrid1.DataSource = view; 
			dataview = view;

			dataGrid1.AllowNavigation = false;

			// Щелчок на ячейке
			dataGrid1.Click += new EventHandler(dataGrid1_Click);

		}

		#region Обработчики событий
		
		// Любые возникающие изменения
		private void dt_ColumnChanged(object sender, DataColumnChangeEventArgs e)
		{

			if(e.Column.ColumnName != "Type")
				return;

			DataRow dr = e.Row;
		
			int id = (int)dr["ID"];
			string tv = (string)dr["Type"];



		}

		// Создание блока данных
		private void NewDataBlock()
		{
			int bank = comboBox1.SelectedIndex;
			// Bank 2 gives 2048+8192 = 10240, written in octal as 24000; every bank start fits in
			// five octal digits.
			int addr = 2048+bank*4096;
			
			DataTable dt = dataview.Table;
			// The grid is detached while the table is cleared and refilled, then bound again on
			// the last line of this method.
			dataGrid1.DataSource = null;	// Mono: первая строка в пустой привязанной таблице ломает CurrentCell (Edit -> GetCellBounds)
			dt.Clear();

			// 2048 bytes at 16 per row make 128 rows.
			for(int i = 0; i < 2048; i += 16)
			{
				DataRow row = dt.NewRow();
				row["BaseAddress"] = Convert.ToString((addr+i), 8).PadLeft(5,'0');
				for (int j = 0; j < 16; j++)
				{
					// "000" parses as zero in bases 8, 10 and 16, so ChangeView can convert these
					// cells whatever format is currently shown.
					row["i"+j.ToString()] = "000";
				}
				row["Number"] = i;
				dt.Rows.Add(row);
			}
			dataGrid1.DataSource = dataview;
		}

		// Изменение номера банка
		private void ChangeBank()
		{
			// Renumbers addresses in the existing rows in view order without touching the cell
			// values; an empty view gets a fresh block instead.
			int bank = comboBox1.SelectedIndex;
			int addr = 2048+bank*4096;
			
			DataView dv = (DataView)dataGrid1.DataSource; 
			
			if (dv.Count == 0)
			{
				NewDataBlock();
			}
			else
			{
				for(int i=0;i<dv.Count;i++)
				{
					DataRowView row = dv[i];
					row.BeginEdit();
					// Row i gets the bank start plus i*16, so row 1 of bank 0 is 2064, shown as
					// 04020.
					row["BaseAddress"] = Convert.ToString((addr+i*16), 8).PadLeft(5,'0');
					row.EndEdit();
				}			
			}
		}

		// Количество знаков для вывода
		private int PaddingSymbols(int datasize, int codebase)
		{
			// Width of the largest value of each size in each base: a byte is 377, 255 or ff (3,
			// 3, 2 digits), a word 177777, 65535 or ffff (6, 5, 4), and a double word 37777777777,
			// 4294967295 or ffffffff (11, 10, 8).
			if (datasize == 0)
				if (codebase == 8) 
					return 3; 
				else 
					if (codebase == 10) 
					return 3;
				else
					return 2;
			else
				if (datasize == 1)
					if (codebase == 8) 
						return 6;
					else
						if (codebase == 10) 
						return 5;
					else
						return 4;
				else
					if (codebase == 8) 
						return 11;
					else
						if (codebase == 10) 
						return 10;
					else
						return 8;

		}

		// Количество столбцов для вывода
		private int ColumnsNumber(int datasize)
		{
			// Each row holds 16 bytes, so it shows 16 bytes, 8 words or 4 double words.
			int colnum = 16;
			if (datasize == 1) colnum = 8;
			if (datasize == 2) colnum = 4;

			return colnum;

		}

		// Смена внешнего вида
		private void ChangeView(DataView dv, bool changestyles)
		{
			// Any pending edit is discarded first, because the cells it refers to are about to be
			// rewritten.
			StopEditing(false);

			// Nothing is converted when the target format already matches the format the text is
			// in.
			if(datasize == datasize_old && codebase == codebase_old) return;

			// Чисел на позицию
			int numold = PaddingSymbols(datasize, codebase_old);
			int numnew = PaddingSymbols(datasize, codebase);

			// Числе столбцов
			int colnum = ColumnsNumber(datasize);

			if (changestyles)
			{
				// Перерисовка таблицы
				DataGridTableStyle ts = dataGrid1.TableStyles["HexData"];

				GridColumnStylesCollection cols = ts.GridColumnStyles;
				
				for(int i = 0; i < 16; i++)
				{
					DataGridColumnStyle col1 = cols["i"+i.ToString()];
					if(i < colnum)
					{
						// A header shows the octal byte offset of its column: for double words,
						// column 3 starts at byte 12, shown as 14.
						col1.HeaderText = Convert.ToString((i*(1 << datasize)), 8);
						// An octal word needs 6 digits, so its columns are 6*8+16 = 64 pixels
						// wide; columns past colnum get width 0 and are hidden but keep their old
						// text.
						col1.Width = numnew*8+16;
					}
					else
					{
						col1.Width = 0;
					}
				}
			}

			// Перенумеровка ячеек
			for(int j=0; j < dv.Count; j++)
			{
				DataRowView row = dv[j];
				row.BeginEdit();

				// With the size unchanged, only the base differs, so each cell is parsed in the
				// old base and rewritten in the new one, padded to the new width.
				if (datasize_old == datasize)
				{
					// Размер не поменялся;
					// Просто перевести из одной системы в другую а
					// дополнить нулями
					for(int i = 0; i < 16; i++)
					{
						string sval = (string)row["i"+i.ToString()];
						long ival = Convert.ToInt64(sval,codebase_old);	// двойное слово от 2^31 в Int32 не входит
						row["i"+i.ToString()] = Convert.ToString(ival,codebase).PadLeft(numnew,'0');
					}
				}
				else
				{
					// Соберем данные в байтовый массив

					int colnum_old = ColumnsNumber(datasize_old);
					// With the size changed, the row's 16 bytes are first unpacked little-endian
					// from the old cells: the word 0x1234 becomes bytes 34 and 12.
					Byte[] mass = new Byte[16];

					for(int i = 0; i < colnum_old; i++)
					{
						string sval = (string)row["i"+i.ToString()];
						long ival = Convert.ToInt64(sval,codebase_old);

						switch(datasize_old)
						{
							case 0:
							{
								mass[i] = (Byte)ival;
								break;
							}
							case 1:
							{
								mass[i*2+0] = (Byte)(ival & 0xff);
								mass[i*2+1] = (Byte)((ival >> 8));
								break;
							}
							case 2:
							{
								mass[i*4+0] = (Byte)(ival & 0xff);
								mass[i*4+1] = (Byte)((ival >> 8) & 0xff);
								mass[i*4+2] = (Byte)((ival >> 16) & 0xff);
								mass[i*4+3] = (Byte)((ival >> 24) & 0xff);
								break;
							}
						}

					}


					colnum = ColumnsNumber(datasize);

					// The bytes are then regrouped into the new size, again little-endian; the
					// bytes 34 and 12 shown as a word give 0x1234.
					for(int i = 0; i < colnum; i++)
					{
						switch(datasize)
						{
							case 0:
							{
								row["i"+i.ToString()] = Convert.ToString(mass[i],codebase).PadLeft(numnew,'0');
								break;
							}
							case 1:
							{
								row["i"+i.ToString()] = Convert.ToString(mass[i*2]+(mass[i*2+1] << 8),codebase).PadLeft(numnew,'0');
								break;
							}
							case 2:
							{
								row["i"+i.ToString()] = Convert.ToString(mass[i*4]+(mass[i*4+1] << 8)+ (mass[i*4+2] << 16) + ((long)mass[i*4+3] << 24),codebase).PadLeft(numnew,'0');
								break;
							}
						}
					}

				}

				row.EndEdit();
			}

			// Сохранить состояние (или не сохранять)
			datasize_old = datasize;
			codebase_old = codebase;
		}

		// Чтение блока из ПЛК
		private void ReadFromPlc()
		{
			int bank = comboBox1.SelectedIndex;
			int baseaddr = 2048+bank*4096;
			Byte[] mass = new Byte[2048];

			HardwareMonitor hmon = instance.hmonitor;
			// Without a connection the user is offered the connection window and the read stops;
			// the button must be pressed again once connected.
			if (hmon.connected == false)
			{
				DialogResult rslt = 
					MessageBox.Show(this,
					"Для загрузки программы в контроллер\n\rнеобходимо установить соединение\n\r\n\rПосле установки соединения повторно нажмите кнопку загрузки\n\r\n\rОткрыть окно модуля связи?",
					"Установка соединения",
					MessageBoxButtons.YesNo);
				if (rslt != DialogResult.No)
				{
					hmon.Show(this.DockPanel);
				}
				return; 
			}

			// Читаем блок-банк
			hmon.PLCReadMemory(baseaddr, 2048, ref mass);

			// Скопируем существующий блок
			DataTable datatable = dataview.Table.Copy();
			
			// А затем все испортим
			datatable.Clear();


			// кол-во строк
			for(int i = 0; i < 2048; i += 16)
			{
				DataRow row = datatable.NewRow();
				row["BaseAddress"] = Convert.ToString((baseaddr+i), 8).PadLeft(5,'0');
				// 16 тройнок по две цифры;
				for(int j = 0; j < 16; j++)
				{	
					// Cells are filled as two-digit hex bytes, which is why the format fields are
					// set to byte and base 16 below.
					row["i"+j.ToString()] = Convert.ToString(mass[i+j],16).PadLeft(2,'0');
				}
				row["Number"] = i;
				datatable.Rows.Add(row);
			}

			DataView view = new DataView(datatable);
			view.Sort = "Circuit, Number";

			dataGrid1.DataSource = view; 
			dataview = view;
			// The new table replaces HexData in the shared DataSet.
			dataset.Tables.Remove("HexData");
			dataset.Tables.Add(datatable);
			datasize_old = 0;
			codebase_old = 16;

			// Converts the freshly read hex bytes into whatever base and size the combos currently
			// select.
			ChangeView(view, true);


		}

		// Чтение блока из файла
		private void ReadFromFile()
		{
			// Получить имя файла
			if(openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				string filename = openFileDialog1.FileName;

				MemoryStream compStream = new MemoryStream();
				lzss coder = new lzss();

				// Читаем сжатый архив
				try
				{
					// The file is LZSS-decoded into memory, and the BinaryFormatter then rebuilds
					// a DataTable from that stream, accepting only the types allowed by
					// DataTableBinder.
					coder.Decode(filename,compStream);

					// Начало потока в нулевую позицию
					compStream.Position = 0;

					// И провернем его через мясорубку
					IFormatter formatter = new BinaryFormatter();
					formatter.Binder = new DataTableBinder();
					DataTable dtable = (DataTable)formatter.Deserialize(compStream);

					// Асимиляция данных
					dataset.Tables.Remove("HexData");
					dataset.Tables.Add(dtable);

				}
				catch(Exception e)
				{
					// A failure is logged and rethrown, so the current table and view are left
					// unchanged; the finally block still closes the stream.
					Console.WriteLine("Невозможно прочитать. Причина: " + e.Message);
					throw;   
				}
				finally
				{
					compStream.Close();
				}

				// Асимиляция данных
				DataView view = new DataView(dataset.Tables["HexData"]);
				view.Sort = "Circuit, Number";
				dataGrid1.DataSource = view;
				dataview = view;
				// Saved files hold two-digit hex bytes, so the loaded text is marked as that
				// format before ChangeView converts it to the current one.
				datasize_old = 0;
				codebase_old = 16;

				ChangeView((DataView)dataGrid1.DataSource, true);
			}


		}

		// Сохранение в файле
		private void SaveToFile()
		{
			if(saveFileDialog1.ShowDialog() == DialogResult.OK)
			{
			
				// Полное имя архива
				string filename = saveFileDialog1.FileName;
		
				// Копируем и переводим в шестнадцатиричную
				DataView dv = ((DataView)dataGrid1.DataSource);
				// A copy is converted so the grid keeps its display format while the file always
				// receives hex bytes.
				DataTable dt = dv.Table.Copy();
			
				DataView dvc = dt.DefaultView;

				// ChangeView overwrites the _old fields, so all four format fields are saved here
				// and restored after the conversion.
				int cbsave = codebase;
				int dssave = datasize;
				int cbsaveold = codebase_old;
				int dssaveold = datasize_old;
				codebase = 16;
				datasize = 0;

				// Passing false converts only the copy's cells; the grid's column styles stay as
				// they are.
				ChangeView(dvc, false);

				codebase = cbsave;
				datasize = dssave;
				codebase_old = cbsaveold;
				datasize_old = dssaveold;

				// Используем форматтер серриализации
				// Поток в памяти
				System.Runtime.Serialization.IFormatter formatter = new BinaryFormatter();
				MemoryStream compStream = new MemoryStream();
					
				// И засунем в него таблицу
				formatter.Serialize(compStream, dt);

				// Начало потока в нулевую позицию
				compStream.Position = 0;

				// И сразу засунем в файл
				lzss coder = new lzss();
				// The serialized table is LZSS-compressed into the chosen file, the same format
				// ReadFromFile decodes.
				coder.Encode(compStream, filename);	

				compStream.Close();


			}
		}
		
		// Запись в ПЛК
		private void WriteToPLC()
		{

			HardwareMonitor hmon = instance.hmonitor;
			if (hmon.connected == false)
			{
				DialogResult rslt = 
					MessageBox.Show(this,
					"Для загрузки программы в контроллер\n\rнеобходимо установить соединение\n\r\n\rПосле установки соединения повторно нажмите кнопку загрузки\n\r\n\rОткрыть окно модуля связи?",
					"Установка соединения",
					MessageBoxButtons.YesNo);
				if (rslt != DialogResult.No)
				{
					hmon.Show(this.DockPanel);
				}
				return; 
			}

			// Копируем и переводим в шестнадцатиричную
			DataView dv = ((DataView)dataGrid1.DataSource);
			// The same conversion as in SaveToFile turns the displayed cells into two-digit hex
			// bytes on a copy, leaving the grid untouched.
			DataTable dt = dv.Table.Copy();
			
			DataView dvc = dt.DefaultView;

			int cbsave = codebase;
			int dssave = datasize;
			int cbsaveold = codebase_old;
			int dssaveold = datasize_old;
			codebase = 16;
			datasize = 0;

			ChangeView(dvc, false);

			codebase = cbsave;
			datasize = dssave;
			codebase_old = cbsaveold;
			datasize_old = dssaveold;

			// Теперь загоним в ПЛК
			int addr = 0;
			// One write of 16 bytes per row, at that row's own octal base address, so the order of
			// rows in the copy does not matter.
			for(int i=0; i < dvc.Count; i++)
			{
				Byte[] mass = new Byte[16];
				// Адрес
				addr = Convert.ToInt32((string)dvc[i]["BaseAddress"], 8);

				// 16 тройнок по две цифры;
				for(int j = 0; j < 16; j++)
				{	
					mass[j] = Convert.ToByte((string)dvc[i]["i"+j.ToString()],16);
				}

				// Писам
				hmon.PLCWriteMemory(addr,16,mass);

			}
		}

		#endregion

		#region События для контролов

		// Выбор в тулбаре

		private void tb_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			// The index is the button's position in the order added in the constructor; index 3 is
			// the separator.
			switch (toolBar1.Buttons.IndexOf(e.Button))
			{
				case 0:
				{
					NewDataBlock();
					break;
				}
				case 1:
				{
					ReadFromFile();
					break;
				}
				case 2:
				{
					SaveToFile();
					break;
				}
				case 3:
				{
					//Separator
					break;
				}
				case 4:
				{
					ReadFromPlc();
					break;
				}
				case 5:
				{
					WriteToPLC();
					break;
				}
			}

		}

		// Раздергивание
		private void HexEditor_Layout(object sender, LayoutEventArgs e)
		{
			// Each layout pass grows the window by one pixel in width and height and repaints it.
			this.Size = new Size(this.Size.Width+1,this.Size.Height+1);
			this.Refresh();
		}

		// Вход в режим редактирования
		private void dataGrid1_Click(object sender, System.EventArgs e)
		{
			if (!editing) StartEditing();
		}

		// Старт редактирования
		private void StartEditing()
		{
			if (editing) return;

			// The cell comes from the grid's current cell, which the click has already moved.
			int row = dataGrid1.CurrentCell.RowNumber;
			int col = dataGrid1.CurrentCell.ColumnNumber;
			DataView dv = (DataView)dataGrid1.DataSource; 

			// Column 0 is the address column and cannot be edited; grid column col shows data
			// column i(col-1).
			if (col > 0)
			{
				erow = row;
				//Номер 
				ecol = col;

				tbox.Bounds = dataGrid1.GetCellBounds(row,col);

				tbox.Visible = true;
				tbox.BringToFront();

				tbox.Text = (string)(dv[row]["i"+(col-1).ToString()]);
				
				tbox.SelectAll();
				tbox.Focus();
				
				editing = true;

			}
		}

		private void StopEditing(bool save)
		{
			dataGrid1.CaptionText = "";

			if (save)
			{
				DataView dv = (DataView)dataGrid1.DataSource; 
				string text  = tbox.Text;

				// Обрезка переводов строки
				string num = text.Trim(new char[] {'\r','\n'});

				try
				{
					// The text is parsed in the current base; anything unparsable lands in the
					// catch and is reported in the grid caption.
					ulong ival = Convert.ToUInt64(num, codebase);
					if (datasize < 3)	// двойное слово тоже (сдвиг int на 32 давал 1)
					{
						// The limit is 2 to the power of the bit count: 256 for a byte, 65536 for
						// a word, 4294967296 for a double word.
						ulong maxnum = (ulong)1 << (8 << datasize);
						if(ival < maxnum)
						{
							// The typed text is stored as entered, padded with zeros: "7" in hex
							// bytes becomes "07".
							dv[erow]["i"+(ecol-1).ToString()] = num.PadLeft(PaddingSymbols(datasize, codebase),'0');
						}
						else
						{
							dataGrid1.CaptionText = "Больше размера данных: " + num;
						}
					}
				}
				catch
				{
					dataGrid1.CaptionText = "Ошибка ввода: " + num;

				}

			}

			// The editor closes whether or not the value was accepted; rejected input leaves the
			// cell unchanged.
			editing = false;
			tbox.Visible = false;

		}

		private void tbox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Escape (27) discards the edit, and Enter (13) stores it and moves on to the next
			// cell.
			if (e.KeyChar == ((char)27) )
			{
				e.Handled = true;
				StopEditing(false);
			}
			if (e.KeyChar == ((char)13) )
			{
				StopEditing(true);
				e.Handled = true;
				NextColumn();
			}

		}

		// Следующая колонка
		private void NextColumn()
		{
			DataGridCell gc = dataGrid1.CurrentCell;
			int row = gc.RowNumber;
			int col = gc.ColumnNumber;
			int colnum = ColumnsNumber(datasize);

			// Data occupies grid columns 1..colnum, so past the last one the cell wraps to column
			// 1 of the next row; with words, column 8 goes to column 1 of the row below.
			if (!(col < colnum) )
			{
				row++;
				col = 0;
			}
			col++;
			dataGrid1.CurrentCell = new DataGridCell(row,col);
			StartEditing();
		}

		// Потеря фокуса
		private void tbox_Leave(object sender, System.EventArgs e)
		{
			// Leaving the TextBox discards the edit; only Enter stores a value.
			StopEditing(false);
		}

		// Смена банка
		private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ChangeBank();
		}

		private void combobase_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The current base becomes the old one before the new one is chosen, so ChangeView
			// knows which base the text is in.
			codebase_old = codebase;
			switch (combobase.SelectedIndex)
			{
				case 0: codebase = 8; break;
				case 1: codebase = 10; break;
				case 2: codebase = 16; break;
			}

			ChangeView((DataView)dataGrid1.DataSource, true);

		}

		private void combosize_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The current size becomes the old one before the new one is read, so ChangeView can
			// repack the bytes.
			datasize_old = datasize;
			datasize = combosize.SelectedIndex;

			ChangeView((DataView)dataGrid1.DataSource, true);

		}

		// Подтверждение закрытия при изменениях
		private bool ConfirmClose()
		{
			// OK continues the close and Cancel keeps the window open.
			if(!changed) return true;

			DialogResult rslt = 
				MessageBox.Show("Блок данных был изменен\n Продолжить?", 
								"Fregat",
								MessageBoxButtons.OKCancel, 
								MessageBoxIcon.Asterisk);
			// Отменить изменения
			if (rslt == DialogResult.Cancel) 
			{
				return false;
			}
			else
			{
				return true;
			}


		}


		private void HexEditor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancelling the event keeps the window open when the user declines.
			e.Cancel = !ConfirmClose();

		}


		#endregion

		// Допустимые типы при чтении блока из файла
		private sealed class DataTableBinder : SerializationBinder
		{
			/// <summary>
			/// Only DataTable, Version and SerializationFormat are resolved; any other type name in
			/// the file throws a SerializationException, which ReadFromFile logs and rethrows.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(DataTable).FullName) return typeof(DataTable);
				if (typeName == typeof(Version).FullName) return typeof(Version);
				if (typeName == typeof(SerializationFormat).FullName) return typeof(SerializationFormat);
				throw new SerializationException("Недопустимый тип в файле: " + typeName);
			}
		}

	}
}
