/*
 * Свойства проекта для панели свойств. Все значения - строки; Settings отдает и принимает их
 * массивом, который ProjectExplorer пишет первым объектом в файл проекта. Правка свойства в панели
 * отмечает проект измененным (ProjectExplorer.Modified).
 */
using System;
using System.ComponentModel;
using System.IO;

namespace calrero
{
	/// <summary>
	/// DefaultProperty makes the grid select the project name first.
	/// </summary>
	[DefaultProperty("НаименованиеПроекта")]
	public class ProjectSettings
	{
		private ProjectExplorer project;

		private string name = "Новый проект";
		private string file = "";
		private string path = "";
		private string version = "1.0";
		private string author = "";
		/// <summary>
		/// Both dates are taken as local long-date text when the object is made; a loaded project
		/// overwrites them through Settings.
		/// </summary>
		private string created = DateTime.Now.ToLongDateString();
		private string corrected = DateTime.Now.ToLongDateString();
		private string fregatversion = "";
		private string plctype = "CPU165";
		private string dataload = "Нет";
		private string autofill = "Нет";
		private string comments = "Краткий";
		private string circcomments = "Краткий";
		private string editmode = "Символьные имена";
		private string autowidth = "Да";
		private string numbase = "16";
		private string datasize = "Слово";

		public ProjectSettings(ProjectExplorer prj)
		{
			project = prj;
			// Starts as the running program's version; loading through Settings replaces it with
			// the stored value.
			fregatversion = prj.iFregat.fgtsettings.ФрегатВерсия;
		}

		// Правка из панели свойств: проект становится измененным
		private void Set(ref string field, string value)
		{
			// An unchanged value does not mark the project modified, so reselecting the same
			// choice in the grid leaves it unmodified.
			if (field == value)
				return;
			field = value;
			project.Modified();
		}

		private static string Get(string[] s, int i, string old)
		{
			// A short array or a null entry keeps the current value: a 9-element array sets
			// indices 0 to 8 and leaves dataload through datasize unchanged.
			return (s.Length > i && s[i] != null) ? s[i] : old;
		}

		[Browsable(false)]
		public string[] Settings
		{
			get
			{
				// The order of this array is the stored layout and must match the indices in the
				// setter; a new setting belongs at the end so shorter stored arrays still load.
				return new string[] {name, file, path, version, author, created, corrected, fregatversion,
					plctype, dataload, autofill, comments, circcomments, editmode, autowidth, numbase, datasize};
			}
			set
			{
				// value must not be null, since Get reads s.Length.
				string[] s = value;
				// Fields are assigned directly rather than through Set, so loading does not call
				// project.Modified.
				name = Get(s, 0, name);
				file = Get(s, 1, file);
				path = Get(s, 2, path);
				version = Get(s, 3, version);
				author = Get(s, 4, author);
				created = Get(s, 5, created);
				corrected = Get(s, 6, corrected);
				fregatversion = Get(s, 7, fregatversion);
				plctype = Get(s, 8, plctype);
				dataload = Get(s, 9, dataload);
				autofill = Get(s, 10, autofill);
				comments = Get(s, 11, comments);
				circcomments = Get(s, 12, circcomments);
				editmode = Get(s, 13, editmode);
				autowidth = Get(s, 14, autowidth);
				numbase = Get(s, 15, numbase);
				datasize = Get(s, 16, datasize);
			}
		}

		[Category("1.Проект"), Description("Наименование проекта.")]
		public string НаименованиеПроекта
		{
			get { return name; }
			set { Set(ref name, value); }
		}

		[Category("1.Проект"), Description("Версия проекта.")]
		public string ВерсияПроекта
		{
			get { return version; }
			set { Set(ref version, value); }
		}

		[Category("1.Проект"), Description("Автор проекта.")]
		public string Автор
		{
			get { return author; }
			set { Set(ref author, value); }
		}

		[Category("1.Проект"), Description("Дата создания проекта.")]
		public string ДатаСоздания
		{
			// No setter: the grid shows it read-only, and only Settings changes it.
			get { return created; }
		}

		[Category("1.Проект"), Description("Дата последнего открытия проекта."), ReadOnly(true)]
		public string ДатаКорректировки
		{
			get { return corrected; }
			// Writable from code but not through Set, so updating it does not mark the project
			// modified.
			set { corrected = value; }
		}

		[Category("1.Проект"), Description("Файл проекта (*.fgp); пусто, пока проект не сохранен."), ReadOnly(true)]
		public string ФайлПроекта
		{
			get { return file; }
			set { file = value; }
		}

		[Category("1.Проект"), Description("Папка для PROGRAM.BIN, DATA.BIN и экспорта блоков; по умолчанию папка файла проекта.")]
		public string ProjectPath
		{
			get
			{
				// Falls back from the explicit folder to the project file's folder to the current
				// directory: with path empty and file proj\a.fgp, the result is proj.
				if (path != "") return path;
				if (file != "") return Path.GetDirectoryName(file);
				// The current directory is read at each call, so an unsaved project's folder
				// follows it; the Settings array stores only the raw path, so this fallback is
				// never saved.
				return Directory.GetCurrentDirectory();
			}
			set { Set(ref path, value); }
		}

		[Category("1.Проект"), Description("Версия программы Фрегат, в которой проект сохранен.")]
		public string ФрегатВерсия
		{
			// Same field as FregatVersion: this one is shown read-only in the grid, the hidden one
			// lets code set it.
			get { return fregatversion; }
		}

		[Browsable(false)]
		public string FregatVersion
		{
			get { return fregatversion; }
			set { fregatversion = value; }
		}

		[Category("2.ПЛК"), Description("Тип ПЛК; для NETPLC таблица аппаратуры не используется."), TypeConverter(typeof(PlcTypeConverter))]
		public string ТипПЛК
		{
			get { return plctype; }
			// The converter limits the grid to the listed values, but the setter itself accepts
			// any string.
			set { Set(ref plctype, value); }
		}

		[Category("2.ПЛК"), Description("Загружать в ПЛК вместе с программой данные DATA.BIN."), TypeConverter(typeof(YesNoConverter))]
		public string ЗагрузкаДанных
		{
			get { return dataload; }
			set { Set(ref dataload, value); }
		}

		[Category("2.ПЛК"), Description("Добавлять наблюдаемые переменные редактора в слоты окна наблюдения."), TypeConverter(typeof(YesNoConverter))]
		public string Автозаполнение
		{
			get { return autofill; }
			set { Set(ref autofill, value); }
		}

		[Category("3.Редактор"), Description("Подсказки к элементам LAD."), TypeConverter(typeof(CommentModeConverter))]
		public string РежимКомментариев
		{
			get { return comments; }
			set { Set(ref comments, value); }
		}

		[Category("3.Редактор"), Description("Полный - показывать все строки комментариев цепей."), TypeConverter(typeof(CircuitCommentConverter))]
		public string РежимКомментариевЦепей
		{
			get { return circcomments; }
			set { Set(ref circcomments, value); }
		}

		[Category("3.Редактор"), Description("Ввод параметров LAD символьными именами или абсолютными адресами."), TypeConverter(typeof(EditModeConverter))]
		public string РежимРедактирования
		{
			get { return editmode; }
			set { Set(ref editmode, value); }
		}

		[Category("3.Редактор"), Description("Подстраивать ширину столбцов LAD под окно."), TypeConverter(typeof(YesNoConverter))]
		public string АвтоподстройкаШирины
		{
			get { return autowidth; }
			set { Set(ref autowidth, value); }
		}

		[Category("4.Монитор"), Description("Система счисления значений в окне наблюдения."), TypeConverter(typeof(NumBaseConverter))]
		public string СистемаСчисления
		{
			get { return numbase; }
			set { Set(ref numbase, value); }
		}

		[Category("4.Монитор"), Description("Размер значений в окне наблюдения."), TypeConverter(typeof(DataSizeConverter))]
		public string РазмерДанных
		{
			get { return datasize; }
			set { Set(ref datasize, value); }
		}
	}

	// Выбор значения свойства из списка
	public class ChoiceConverter : StringConverter
	{
		private string[] choices;

		public ChoiceConverter(params string[] items)
		{
			choices = items;
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			// Exclusive standard values make the grid show a drop-down list only, so typed text
			// outside the list is not offered.
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// A new collection over the same array is returned at each call.
			return new StandardValuesCollection(choices);
		}
	}

	/// <summary>
	/// Each list gets its own subclass with a parameterless constructor, since a TypeConverter
	/// attribute names a type, not arguments; the defaults of the fields above are members of these
	/// lists.
	/// </summary>
	public class YesNoConverter : ChoiceConverter { public YesNoConverter() : base("Да", "Нет") {} }
	public class PlcTypeConverter : ChoiceConverter { public PlcTypeConverter() : base("CPU165", "NETPLC") {} }
	public class CommentModeConverter : ChoiceConverter { public CommentModeConverter() : base("Нет", "Краткий", "Полный") {} }
	public class CircuitCommentConverter : ChoiceConverter { public CircuitCommentConverter() : base("Краткий", "Полный") {} }
	public class EditModeConverter : ChoiceConverter { public EditModeConverter() : base("Символьные имена", "Абсолютные адреса") {} }
	/// <summary>
	/// Values are the digits of the base as text, matching the default "16".
	/// </summary>
	public class NumBaseConverter : ChoiceConverter { public NumBaseConverter() : base("8", "10", "16") {} }
	public class DataSizeConverter : ChoiceConverter { public DataSizeConverter() : base("Байт", "Слово", "Двойное слово") {} }
}
