/*
 * Shows when a bit last changed and how long it has held: the caption is a start time, a dash, and
 * either a running elapsed time or the end time. ShowControl compares each poll with the previous
 * one. Depending on which edge Syncro selects, it sets the sync state that decides whether to
 * record a start, update the elapsed time, record an end or leave both texts as they are. Format,
 * edge and images occupy slots 7 to 10.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;

namespace Channels
{
	public class TBase:RBase, IBase
	{
        #region TBase: Интерфейс отображения даты операции
        #region TBase: Интерфейс Сериализатора
        public new object[] SerializeObject()
        {
            object[] so = base.SerializeObject();

            so[10] = _format;
            so[7] = _front;
            so[8] = _imageidx_0;
            so[9] = _imageidx_1;

            return so;
        }

        public new void DeserializeObject(object[] so)
        {
            base.DeserializeObject(so);
            _format = (string) (so[10] ?? so[6]);
            _front = (string) so[7];
            _imageidx_0 = (int) so[8];
            _imageidx_1 = (int) so[9];
            // _appval at -1 makes the next poll count as a change when its bit matches the chosen
            // edge, so the first read of an active bit starts a new interval.
            _appval = -1;
        }
        #endregion

        #region TBase: Интерфейс IBase

        public override void ShowControl()
        {
            if (!SyncTime())
                return;
            int old = AppValue;
            AppValue = form.Interface.GetBit(_addr) ? 1 : 0;
            DateTimeFormatInfo datetimeformat = (new CultureInfo("ru-RU", false)).DateTimeFormat;
            switch (_front)
            {
                // For "1" and "0/1" the active level is 1: a 0→1 change sets 1 (start), 1 held
                // sets 2 (elapsed), 1→0 sets 3 (end), and 0 held sets 0. The "0" cases mirror this
                // with 0 as the active level. Any other text leaves sync at its previous value.
                case "1":
                case "0/1":
                    if (AppValue == 1)
                        sync = (old != AppValue) ? 1 : 2;
                    else
                        sync = (old == 1) ? 3 : 0;
                    break;
                case "0":
                case "1\\0":
                    if (AppValue == 0)
                        sync = (old != AppValue) ? 1 : 2;
                    else
                        sync = (old == 0) ? 3 : 0;
                    break;
            }
            if (sync == 1)
            {
                dt1 = dt2 = DateTime.Now;
                // The "T" pattern of the ru-RU culture gives the time of day, such as 14:05:07.
                dts1 = dt1.ToString("T", datetimeformat);
            }
            if (sync == 2)
            {
                dt2 = DateTime.Now;
                TimeSpan ts = dt2 - dt1;
                // Elapsed time is unpadded hours:minutes.seconds, e.g. 1 h 5 min 7 s gives "
                // 1:5.7"; days are not included.
                dts2 = string.Format(" {0}:{1}.{2}", ts.Hours, ts.Minutes, ts.Seconds);
            }
            if (sync == 3)
            {
                dt2 = DateTime.Now;
                dts2 = dt2.ToString("T", datetimeformat);
            }
            _datatext = dts1 + " - " + dts2;
            uc.Text = _datatext;
        }

        public override void ClickControl()
        {
        }

        #endregion

        #endregion
        #region TBase: Методы
        /// <summary>
        /// Holds the last chosen action; it starts at 0, which does nothing.
        /// </summary>
        int sync;
        protected int _imageidx_0;
        protected int _appearance;
        protected string _format = "F";
        protected string _front = "0/1";
        protected int _imageidx_1 = 1;
        protected string dts1 = "";
        protected string dts2 = "";
        protected DateTime dt1 = DateTime.Now;
        protected DateTime dt2 = DateTime.Now;
        string _datatext = "";
        public TBase(HMIPanel f, bool show):base(f, show)
        {
            _appval = -1;
            _page = 0;
            _type = "TBase";
            _name = "TBase_" + panel.Controls.Count.ToString();
            this._imageidx_0 = -1;
			this._imageidx_1 = -1;
        }
        #endregion

        #region TBase: ***** Свойства *****

        [Category("Base.2D")]
        [Description("Значение")]
        public new int AppValue
		{
			get { return _appval; }
			set { _appval = value; }
		}

        [Category("Base.2D")]
        [Description("Картинка 0")]
        public int ImageFalse
		{
			get{return _imageidx_0;}
			set {_imageidx_0=value; uc.ImageIndex =_imageidx_0;}

		}

        [Category("Base.2D")]
        [Description("Картинка 1")]
        public int ImageTrue
		{
			get{return _imageidx_1;}
			set {_imageidx_1=value; uc.ImageIndex =_imageidx_1;}
		}

        [Category("Base.2D")]
        [Description("Значение")]
        [Browsable(false)]
        public int AppValueInt
		{
			get { return _appval; }
			set { _appval = value; }
		}

        [Category("Base.2A.Обработка")]
		[Description("Формат")]
		public string DateTimeFormat
		{
            get { return _format; }
			set 
            { 
                _format = value;
                // Setting this in the grid runs a full poll, which can move the recorded times.
                ShowControl(); 
            }
		}

        [Category("Base.2A.Обработка")]
        [Description("Тип синхронизации")]
        [TypeConverter(typeof(SyncTypeConverter))]
        public string Syncro
		{
            get {return _front;}
			set 
            { 
                _front = value;
                ShowControl();
            }
        }
		#endregion
        #region TBase: Тип данных в окне вывода значения. *****

        private static string[] Synctypes = { "0", "1", "0/1", "1\\0" };
        /// <summary>
        /// Offers the four edge texts in the grid; the list is not exclusive, so other strings are
        /// accepted and match no case.
        /// </summary>
        internal class SyncTypeConverter : StringConverter
		{
			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{return true;}

            public override StandardValuesCollection
				GetStandardValues(ITypeDescriptorContext context)
			{return new StandardValuesCollection(Synctypes);}
		}
		#endregion
    }
}
