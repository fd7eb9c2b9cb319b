/*
 * Главное окно Фрегат (Fregat - то же окно под другим именем): меню, строка состояния и панель
 * окон. Создает службы, которыми пользуются остальные окна (вывод сообщений, монитор ПЛК,
 * соединения, каталог аппаратуры, список проектов, панель свойств), открывает, сохраняет и
 * закрывает проекты. Список проектов (LastProjects.xml) и настройки программы (config/Fregat.config)
 * хранятся рядом с программой.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Compress;
using WeifenLuo.WinFormsUI;

namespace calrero
{
	/// <summary>
	/// Main window base class; the window itself is created as Fregat. The constructor reads
	/// program settings, then creates the shared services in a fixed order: output window, hardware
	/// catalog, connections, monitor, optional tray server, and last the project list. Menu items
	/// that need a project are collected in projectitems and enabled or disabled whenever a
	/// top-level menu opens.
	/// </summary>
	public class Telsadex : System.Windows.Forms.Form
	{
		/// <summary>
		/// Описания функций FON (таблица Functions); статические поля LadBase, LadParameters и
		/// SymbolTable читают ее при первом обращении, поэтому она загружается до всего остального.
		/// </summary>
		public static DataSet dFunctions;

		public StatusBar statusBar1;
		public DockPanel dockPanel;
		public ProjectExplorer project;
		public OutputWindow outputwin;
		public HardwareMonitor hmonitor;
		public Connman connman;
		public Trayserv trayserv;
		public FregatSettings fgtsettings;
		public Properties settings;
		public HardwareConfig hwconfig;
		public DataSet dHardware;
		public ProjectList projectlist;

		private MainMenu mainMenu1;
		private MenuItem menuSave;
		private ArrayList projectitems = new ArrayList();	// пункты, доступные при открытом проекте
		private OpenFileDialog openFileDialog1;
		private DataSet dProjects;
		private DbgDlg dbgdlg;
		private Netman netman;
		private HexEditor hexedit;

		private const string projectsfile = "LastProjects.xml";
		/// <summary>
		/// Relative path; ReadSettings and SaveSettings combine it with AppDir, so the file is
		/// found next to the executable whatever the working directory is.
		/// </summary>
		private static string settingsfile = Path.Combine("config", "Fregat.config");

		private static string AppDir
		{
			// Application.ExecutablePath gives the exe's full path, so program files are looked up
			// next to the program and not in the current directory.
			get { return Path.GetDirectoryName(Application.ExecutablePath); }
		}

		// Окно всегда создается как Fregat
		private Fregat Self
		{
			// The services are handed the window typed as Fregat; the cast throws
			// InvalidCastException if the object is not a Fregat.
			get { return (Fregat)this; }
		}

		/// <summary>
		/// Runs once, before the first use of the type. If Functions.xml is missing, ReadXml throws
		/// and the type initializer fails, so no window can be created.
		/// </summary>
		static Telsadex()
		{
			dFunctions = new DataSet();
			dFunctions.ReadXml(Path.Combine(AppDir, Path.Combine("config", "Functions.xml")));
		}

		public Telsadex()
		{
			InitializeComponent();
			ReadSettings();

			settings = new Properties();
			outputwin = new OutputWindow();
			outputwin.SetParent(Self);

			hwconfig = new HardwareConfig();
			hwconfig.SetParent(Self);
			// The hardware DataSet is read first and kept in dHardware; only then is SetData
			// called on the catalog.
			dHardware = hwconfig.ReadConfig();
			hwconfig.SetData();

			connman = new Connman(Self);
			hmonitor = new HardwareMonitor(this, dockPanel);
			// Only the exact string "Да" starts the tray server; any other value leaves trayserv
			// null, which Telsadex_Closing checks.
			if (fgtsettings.Autoserve == "Да")
				trayserv = new Trayserv(true);

			// dProjects must exist before ProjectList is built on it; SaveProjectList later writes
			// this same DataSet object back to disk.
			ReadProjectList();
			projectlist = new ProjectList(Self, dProjects);

			// The output window and project list are shown in Load, after the form and its dock
			// panel exist.
			Load += new EventHandler(Telsadex_Load);
			Closing += new CancelEventHandler(Telsadex_Closing);
		}

		private void InitializeComponent()
		{
			mainMenu1 = new MainMenu();
			MenuItem m, sub;

			m = Top("Файл");
			Item(m, "Создать", delegate { NewProject(); }, false, Shortcut.CtrlN);
			Item(m, "Открыть...", delegate { OpenProject(); }, false, Shortcut.CtrlO);
			Item(m, "Открыть последний", delegate { if (SaveProject()) projectlist.OpenLast(); }, false);
			menuSave = Item(m, "Сохранить", new EventHandler(menuSave_Click), false, Shortcut.CtrlS);
			menuSave.Enabled = false;
			Item(m, "Закрыть", delegate { if (SaveProject()) CloseProject(); }, true);
			m.MenuItems.Add("-");
			sub = Item(m, "Импорт", null, false);
			Item(sub, "Программа APL с символами и комментариями...", delegate { Import(true); }, false);
			Item(sub, "Программа APL без символов...", delegate { Import(false); }, false);
			Item(m, "Печать...", delegate { project.program.PrintProgram(); }, true, Shortcut.CtrlP);
			m.MenuItems.Add("-");
			Item(m, "Выход", delegate { Close(); }, false);

			m = Top("Правка");
			Item(m, "Найти...", delegate { project.program.SearchCenter(); }, true, Shortcut.CtrlF);
			Item(m, "Заменить...", delegate { project.program.ReplaceCenter(); }, true, Shortcut.CtrlH);

			m = Top("Вид");
			Item(m, "Проект", delegate { project.Show(dockPanel); }, true);
			Item(m, "Программа", delegate { project.ShowProgram(); }, true);
			Item(m, "Таблица символов", delegate { project.ShowSymbols(); }, true);
			Item(m, "Таблица аппаратуры", delegate { project.hdwtable.Show(dockPanel); }, true);
			Item(m, "Таблицы сообщений HMI", new EventHandler(menuMessages_Click), true);
			m.MenuItems.Add("-");
			Item(m, "Сообщения", delegate { outputwin.Show(dockPanel); }, false);
			Item(m, "Свойства", delegate { settings.Show(dockPanel); }, false);
			Item(m, "Список проектов", delegate { projectlist.Show(dockPanel); }, false);

			m = Top("Проект");
			Item(m, "Сборка", delegate { project.program.BuildCode(false); }, true, Shortcut.F7);
			Item(m, "Сборка и загрузка в ПЛК", delegate { project.program.BuildCode(true); }, true);
			Item(m, "Настройки проекта", delegate { project.ShowSettings(); }, true);

			m = Top("ПЛК");
			Item(m, "Монитор", delegate { hmonitor.Show(dockPanel); }, false);
			Item(m, "Соединения", delegate { connman.Show(dockPanel); }, false);
			Item(m, "Сетевой обмен PROFIBUS", new EventHandler(menuNetman_Click), false);
			Item(m, "Редактор данных", new EventHandler(menuHexEditor_Click), false);
			Item(m, "Каталог аппаратуры", delegate { hwconfig.Show(dockPanel); }, false);

			m = Top("Сервис");
			Item(m, "Настройки программы", new EventHandler(menuSettings_Click), false);

			statusBar1 = new StatusBar();
			statusBar1.ShowPanels = true;
			StatusBarPanel panel = new StatusBarPanel();
			panel.AutoSize = StatusBarPanelAutoSize.Spring;
			panel.Text = "Готово";
			statusBar1.Panels.Add(panel);
			panel = new StatusBarPanel();			// сообщения проекта и редакторов
			panel.Width = 300;
			statusBar1.Panels.Add(panel);
			panel = new StatusBarPanel();			// состояние связи с ПЛК
			panel.Width = 160;
			statusBar1.Panels.Add(panel);

			dockPanel = new DockPanel();

			openFileDialog1 = new OpenFileDialog();
			openFileDialog1.DefaultExt = "fgp";
			openFileDialog1.Filter = "Projects|*.fgp|All files|*.*";

			// Панель окон добавляется первой: строка состояния размещается раньше нее
			Controls.Add(dockPanel);
			Controls.Add(statusBar1);
			Menu = mainMenu1;
			ClientSize = new System.Drawing.Size(1000, 700);
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Фрегат";
		}

		/// <summary>
		/// Every top-level menu gets menu_Popup, so the project-dependent items are refreshed each
		/// time any menu opens.
		/// </summary>
		private MenuItem Top(string text)
		{
			MenuItem mi = mainMenu1.MenuItems.Add(text);
			mi.Popup += new EventHandler(menu_Popup);
			return mi;
		}

		/// <summary>
		/// click may be null for an item that only holds a submenu, as "Импорт" does. Items with
		/// needproject set are enabled by menu_Popup only while a project is open, so their
		/// handlers can use project without a null check.
		/// </summary>
		private MenuItem Item(MenuItem parent, string text, EventHandler click, bool needproject, Shortcut key = Shortcut.None)
		{
			MenuItem mi = new MenuItem(text, click, key);
			parent.MenuItems.Add(mi);
			if (needproject)
				projectitems.Add(mi);
			return mi;
		}

		private void menu_Popup(object sender, EventArgs e)
		{
			// menuSave is not in this list; its Enabled state is set by CloseProject and
			// menuSave_Click instead.
			foreach (MenuItem mi in projectitems)
				mi.Enabled = project != null;
		}

		private void Telsadex_Load(object sender, EventArgs e)
		{
			outputwin.Show(dockPanel);
			projectlist.Show(dockPanel);
		}

		private void Telsadex_Closing(object sender, CancelEventArgs e)
		{
			// If the user cancels the save prompt, or the save leaves the project modified, the
			// window stays open and nothing else is saved.
			if (!SaveProject())
			{
				e.Cancel = true;
				return;
			}
			SaveProjectList();
			SaveSettings();
			if (trayserv != null)
				trayserv.ServerStop();
		}

		#region Состояние окна

		public StatusBar GetSBar()
		{
			return statusBar1;
		}

		public void WaitState(bool wait)
		{
			Cursor = wait ? Cursors.WaitCursor : Cursors.Default;
			// Setting Cursor.Current as well shows the wait cursor at once, while OpenProject
			// blocks the message loop.
			System.Windows.Forms.Cursor.Current = Cursor;
		}

		public void ShowDbgDlg(string txt)
		{
			// A closed dialog is disposed, so a new one is made rather than showing a dead
			// instance.
			if (dbgdlg == null || dbgdlg.IsDisposed)
				dbgdlg = new DbgDlg();
			dbgdlg.Show(dockPanel, txt);
		}

		public void ShowOffline()
		{
			// Panels[2] is the third status panel, the one made for the PLC connection state in
			// InitializeComponent.
			statusBar1.Panels[2].Text = "Нет связи с ПЛК";
		}

		public void TryToConnect()
		{
			statusBar1.Panels[2].Text = "Подключение...";
		}

		public void ShowOnline()
		{
			statusBar1.Panels[2].Text = "Связь с ПЛК";
		}

		/// <summary>
		/// Разрешает пункт меню, заданный путем через запятую, например "Файл,Сохранить".
		/// </summary>
		public void Enable(string path)
		{
			// The path is matched one level at a time against menu texts. For "Файл,Сохранить" it
			// finds "Файл" among the top menus, then "Сохранить" in its submenu, and enables only
			// that last item. A segment that matches nothing ends the search without any change.
			System.Windows.Forms.Menu.MenuItemCollection items = mainMenu1.MenuItems;
			MenuItem found = null;
			foreach (string name in path.Split(','))
			{
				found = null;
				foreach (MenuItem mi in items)
				{
					if (mi.Text == name)
					{
						found = mi;
						break;
					}
				}
				if (found == null)
					return;
				items = found.MenuItems;
			}
			found.Enabled = true;
		}

		public void SetFregatText(string name)
		{
			Text = name == "" ? "Фрегат" : "Фрегат - " + name;
		}

		#endregion

		#region Проекты

		/// <summary>
		/// Заносит текущий проект в список проектов (после сохранения или открытия).
		/// </summary>
		public void AddProject()
		{
			projectlist.AddToProjectList(project.prjprop.НаименованиеПроекта, project.prjprop.ФайлПроекта);
			SaveProjectList();
		}

		/// <summary>
		/// Предлагает сохранить измененный проект; false - пользователь отказался от действия.
		/// </summary>
		public bool SaveProject()
		{
			// Returns true when there is nothing to save. On "Yes" the result is whether the save
			// cleared the modified flag. On "No" the changes are dropped and callers go on.
			if (project == null || !project.IsModified)
				return true;
			DialogResult dr = MessageBox.Show("Сохранить изменения в проекте \"" + project.prjprop.НаименованиеПроекта + "\"?",
				"Фрегат", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
			if (dr == DialogResult.Cancel)
				return false;
			if (dr == DialogResult.Yes)
			{
				project.Save();
				return !project.IsModified;
			}
			return true;
		}

		public void OpenProject()
		{
			// The file is chosen before the save prompt, so cancelling either one leaves the
			// current project open.
			if (openFileDialog1.ShowDialog() != DialogResult.OK)
				return;
			if (!SaveProject())
				return;
			OpenProject(openFileDialog1.FileName);
		}

		/// <summary>
		/// Закрывает текущий проект без вопросов и открывает файл проекта.
		/// </summary>
		public void OpenProject(string path)
		{
			// The current project is closed even when the file turns out to be missing, which
			// leaves no project open.
			CloseProject();
			if (!File.Exists(path))
			{
				MessageBox.Show("Файл не найден: " + path, "Открыть проект");
				return;
			}
			WaitState(true);
			project = new ProjectExplorer(Self, dockPanel);
			// Only a project that opened is shown and added to the recent list; a failed one is
			// disposed.
			if (project.Open(path))
			{
				project.Show(dockPanel);
				project.Display();
				AddProject();
			}
			else
				project.Dispose();
			WaitState(false);
		}

		private void NewProject()
		{
			if (!SaveProject())
				return;
			CloseProject();
			project = new ProjectExplorer(Self, dockPanel);
			project.Create();
			project.Show(dockPanel);
			// The property pane shows the new project's properties. The project is not put in the
			// recent list here; AddProject does that later.
			settings.SelectedObject = project.prjprop;
			project.Display();
		}

		private void CloseProject()
		{
			if (project == null)
				return;
			project.Close();
			project.Dispose();		// обнуляет project
			settings.SelectedObject = null;
			menuSave.Enabled = false;
			SetFregatText("");
		}

		private void Import(bool symbols)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Title = "Импорт программы APL";
			dlg.Filter = "PROGRAM.BIN|*.bin;*.BIN|All files|*.*";
			if (dlg.ShowDialog() != DialogResult.OK)
				return;
			// With no project open, SaveProject inside NewProject returns true, so a new project
			// always exists when the import runs.
			if (project == null)
				NewProject();
			if (symbols)
				project.ImportStl(dlg.FileName);
			else
				project.ImportBinary(dlg.FileName);
		}

		private void ReadProjectList()
		{
			dProjects = new DataSet("Fregat");
			string path = Path.Combine(AppDir, projectsfile);
			// An existing file is read as it is. Otherwise an empty LastProjects table with Name,
			// Date and Path columns is built.
			if (File.Exists(path))
			{
				dProjects.ReadXml(path);
				return;
			}
			DataTable dt = dProjects.Tables.Add("LastProjects");
			dt.Columns.Add("Name", typeof(string));
			dt.Columns.Add("Date", typeof(string));
			dt.Columns.Add("Path", typeof(string));
		}

		private void SaveProjectList()
		{
			// With the schema written, the column types and table layout come back when the file
			// is read again.
			dProjects.WriteXml(Path.Combine(AppDir, projectsfile), XmlWriteMode.WriteSchema);
		}

		#endregion

		#region Настройки программы

		private void ReadSettings()
		{
			fgtsettings = new FregatSettings();
			string path = Path.Combine(AppDir, settingsfile);
			if (File.Exists(path))
			{
				try
				{
					// Any failure to read or cast the settings is ignored, and the default
					// FregatSettings stay in use.
					fgtsettings.DeserializeObject((object[])new Impex().ImportData(path));
				}
				catch
				{
				}
			}
		}

		private void SaveSettings()
		{
			new Impex().ExportData(fgtsettings.SerializeObject(), Path.Combine(AppDir, settingsfile));
		}

		#endregion

		#region Меню

		private void menuSave_Click(object sender, EventArgs e)
		{
			project.Save();
			// Save stays available if the project is still modified after saving.
			menuSave.Enabled = project.IsModified;
		}

		private void menuMessages_Click(object sender, EventArgs e)
		{
			// Новый проект создается без таблиц сообщений
			if (!project.dProject.Tables.Contains("Groups"))
				project.messages.SetData(project.dProject);
			project.messages.Show(dockPanel);
		}

		private void menuNetman_Click(object sender, EventArgs e)
		{
			if (netman == null || netman.IsDisposed)
				netman = new Netman(this);
			netman.Show(dockPanel);
		}

		private void menuHexEditor_Click(object sender, EventArgs e)
		{
			if (hexedit == null || hexedit.IsDisposed)
			{
				// A new editor is given an empty DataSet; an existing one keeps its data when
				// shown again.
				hexedit = new HexEditor(Self);
				hexedit.SetData(new DataSet());
			}
			hexedit.Show(dockPanel);
		}

		private void menuSettings_Click(object sender, EventArgs e)
		{
			// The same Properties pane also shows the project properties; here it is switched to
			// the program settings.
			settings.WindowCaptionText = "Настройки программы";
			settings.SelectedObject = fgtsettings;
			settings.Show(dockPanel);
		}

		#endregion
	}
}
