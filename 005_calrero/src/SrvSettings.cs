/*
 * Holds the server's settings for a property editor driven by the System.ComponentModel
 * attributes, and packs them into an object array and back. Every setter shown in the editor also
 * raises the shared changed flag, which callers read and clear through Changed. The constructor
 * assigns fields directly, so a new instance starts with defaults and Changed false.
 * SerializeObject and DeserializeObject must agree on the fixed slot index of each field.
 */
using System.ComponentModel;
using System.Data;

namespace calrero
{
	/// <summary>
	/// Класс хранения настроек сервера
	/// </summary>
	[DefaultProperty("1.Запуск и остановка")]
	public class SrvSettings
	{
		private string		_port;		
		private bool		_autorun;		
		private bool		_exit;		
		private bool		_savestate;
		private int			_asynct;			
		private bool		_netload;
		private int			_nsynct;			
		private bool		_ndebug;			
		private string		_hmiload;
		private string		_hmiremote;
		private int			_hmislide;
		private string		_interface;
		private DataTable	_plclist;


		/// <summary>
		/// Hidden from the editor, and its setter leaves changed alone, so swapping the table is
		/// not reported as a settings change.
		/// </summary>
		[Browsable(false)]
		public DataTable PlcList
		{
			get {return _plclist;}
			set {_plclist = value; }
		}

		/// <summary>
		/// Изменились ли настройки
		/// </summary>
		[Browsable(false)]
		public bool Changed
		{
			// The class only ever sets this to true; clearing it after a save is up to the caller.
			get {return changed;}
			set {changed = value;}
		}		
		
		/// <summary>
		/// запускать ли сервер при включении системы (да/нет)
		/// </summary>
		[Category("1.Запуск и остановка")]
		[Description("Запускать сервер при включении компьютера")]							
		public bool Autorun
		{
			get {return _autorun;}
			set
			{
				_autorun = value;
				changed=true;
			}
		}
		
		/// <summary>
		/// Номер проимера, на котором запускается сервер.
		/// </summary>		
		[Description("Устанавливать связь через порт с заданным номером.")]		
		[Category("1.Запуск и остановка")]
		public string Port
		{
			get {return _port;}
			set
			{
				_port = value;
				changed=true;
			}
		}

		/// <summary>
		/// Останов сервера
		/// </summary>
		[Browsable(false)]
		[Category("1.Запуск и остановка")]
		[Description("Немедленно остановить сервер.")]		
		public bool Exit
		{
			get {return _exit;}
			set
			{
				_exit = value;
				changed=true;
			}
		}

		[Description("Тип интерфейса.")]		
		[TypeConverter(typeof(InterfaceTypeConverter))]
		[Category("2.Связь")]
		public string InterfaceType
		{
			get { return _interface; }
			set 
			{
				_interface = value;
				changed=true;
			}
		}

		/// <summary>
		/// Автосохранение состояния симулятора при остановке сервера
		/// </summary>
		[Category("3.Симулятор CPU165")]
		[Description("Сохранить состояние симулятора при остановке сервера.")]
		public bool AutoSave
		{
			get {return _savestate;}
			set
			{
				_savestate = value;
				changed=true;
			}
		}

		[Description("Частота автосинхронизации симулятора в миллисекундах.")]
		[Category("3.Симулятор CPU165")]
		public int AutoSyncTime
		{
			get {return _asynct;}
			set
			{
				_asynct = value;
				changed=true;
			}
		}

		/// <summary>
		/// Автоматически читать сохраненную NETPLC программу при старте
		/// </summary>
		[Description("Читать программу NETPLC при запуске.")]		
		[Category("4.NETPLC")]
		public bool NetPlcLoad
		{
			get {return _netload;}
			set
			{
				_netload = value;
				changed=true;
			}
		}

		[Description("Частота автосинхронизации NETPLC в миллисекундах.")]		
		[Category("4.NETPLC")]
		public int NetSyncTime
		{
			get {return _nsynct;}
			set
			{
				_nsynct = value;
				changed=true;
			}
		}

		/// <summary>
		/// true - выполнение ПЛК, false - симуляция в отладчике 
		/// </summary>
		[Category("4.NETPLC")]
		[Description("Режим: true -  работа (ПЛК), false - отладка (симулятор).")]		
		public bool NetWork
		{
			// Backed by _ndebug, which is stored in slot 8 when serialized.
			get {return _ndebug;}
			set
			{
				_ndebug = value;
				changed=true;
			}
		}

		/// <summary>
		/// HMI-форма при запуске сервера.
		/// </summary>
		[Category("5.HMI")]
		[Description("Имя HMI-формы при старте.")]
		public string HmiLoad
		{
			get { return _hmiload; }
			set 
			{
				_hmiload = value;
				changed = true;
			}
		}

		/// <summary>
		/// Частота слайдинга HMI-экранов.
		/// </summary>
		[Description("Время смены форм HMI при автопоказе (секунды) 0- постоянно.")]		
		[Category("5.HMI")]
		public int HmiSlideTime
		{
			get { return _hmislide; }
			set 
			{				
				// No range check is done; per the description, 0 is a special value rather than a
				// period.
				_hmislide = value;
				changed = true;
			}
		}

		/// <summary>
		/// Адрес удаленного сервера.
		/// </summary>
		[Description("Подключаться к удаленному серверу HMI. Строка вида host:8989.")]		
		[Category("5.HMI")]
		public string HmiRemoteServer
		{
			get { return _hmiremote; }
			set 
			{
				_hmiremote = value;
				changed = true;
			}
		}

		/// <summary>
		/// The initializer runs before the constructor body, so a fresh object reports Changed as
		/// false.
		/// </summary>
		private bool	changed = false;
		
		/// <summary>
		/// Конструктор.
		/// </summary>
		public SrvSettings()
		{
			_port		= "8989";		
			_autorun	= false;		
			_exit		= false;		
			_asynct		= 100;		
			_nsynct		= 1000;			
			_netload	= false;			
			_ndebug		= false;			
			_savestate	= false;			
			_hmiload	= "";			
			_hmiremote	= "";
			_hmislide	= 0;
			_interface	= "RS232";
			CreatePlcList();
		}

			/// <summary>
			/// Создает таблицу для настройки проимера
			/// </summary>
		void CreatePlcList()
		{
			// Column defaults fill rows made with NewRow, e.g. NODE 0, COMPORT 1, PROTO "RS232",
			// PLCTYPE "" and CONNECTED false.
			DataTable dt = new DataTable("PLCLIST");
			DataColumn	dc;

			dc = new DataColumn("NODE",typeof(int));
			dc.DefaultValue = 0;
			dt.Columns.Add(dc);

			dc = new DataColumn("COMPORT",typeof(int));
			dc.DefaultValue = 1;
			dt.Columns.Add(dc);

			dc = new DataColumn("PROTO",typeof(string));
			dc.DefaultValue = "RS232";
			dt.Columns.Add(dc);

			dc = new DataColumn("PLCTYPE",typeof(string));
			dc.DefaultValue = "";
			dt.Columns.Add(dc);

			dc = new DataColumn("CONNECTED",typeof(bool));
			dc.DefaultValue = false;
			dt.Columns.Add(dc);

			_plclist = dt;
		}

		/// <summary>
		/// Создает объект для сериалиализации.
		/// </summary>
		public object[] SerializeObject()
		{
			// Only slots 0 to 11 are filled and the rest stay null; _exit is never stored, so Exit
			// goes back to its default after a round trip.
			object[] res = new object[100];

			res[0] = _port;
			res[1] = _autorun;
			res[2] = _asynct;
			res[3] = _nsynct;
			res[4] = _savestate;	
			res[5] = _hmiload;
			res[6] = _hmislide;
			res[7] = _plclist;
			res[8] = _ndebug;
			res[9] = _netload;
			res[10] = _interface;
			res[11] = _hmiremote;

			return res;
		}

		/// <summary>
		/// Reads in three guarded groups so an older or shorter array still loads its leading
		/// values. A failed cast or missing index stops the rest of its group, but earlier
		/// assignments in that group remain. For example, with a 6-element array, slots 0 to 5
		/// load, slot 6 throws and is caught, and hmislide through interface keep their current
		/// values. If so is null, every group fails and only _hmiremote is reset. Changed is not
		/// raised.
		/// </summary>
		public void DeserializeObject(object[] so)
		{			
			try 
			{				
				_port = (string)so[0];
				_autorun = (bool)so[1];
				_asynct = (int)so[2];
				_nsynct = (int)so[3];
				_savestate = (bool)so[4];
			} 
			catch {}

			try { _hmiload = (string)so[5]; } catch {}
			try 
			{
				_hmislide = (int)so[6];
				// Replaces the table built by the constructor with the one from the array rather
				// than copying rows into it.
				_plclist = (DataTable)so[7];
				_ndebug = (bool)so[8];
				_netload = (bool)so[9];
				_interface = (string)so[10];
			} 
			catch {}

			// Reset first so a missing slot 11 gives an empty address instead of the previous
			// value.
			_hmiremote = "";
			try {_hmiremote = (string)so[11];} catch { _hmiremote = ""; }
		}
	}
}
