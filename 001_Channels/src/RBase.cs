/*
 * Adds the connection settings used by the polled elements: the data address, node, sync-bit
 * address and two registration flags, with both addresses edited in the property grid as octal
 * strings. SyncTime gates the poll in the derived classes, and Sync reports the sync address.
 * These fields occupy slots 6 and 16 to 19 of the array that CBase starts.
 */
using System;
using System.Windows.Forms;
namespace Channels
{
	public class RBase:CBase,IBase
	{
        #region RBase: Интерфейс метода Serializable
        public new object[] SerializeObject()
        {
            object[] so = base.SerializeObject();

            so[6] = _sync;
            so[16] = _regdata;
            so[17] = _regmess;
            so[18] = _addr;
            so[19] = _node;

            return so;
        }

        /// <summary>
        /// Each group is read in its own try, so an array lacking a slot keeps the field's current
        /// value, such as the default address, and still reaches the base load.
        /// </summary>
        public new void DeserializeObject(object[] so)
        {
            try
            {
                _sync = (int) so[6];
            }
            catch
            {
            }

            try
            {
                _regdata = (bool)so[16];
                _regmess = (bool)so[17];
            }
            catch
            {
            }

            try
            {
                _addr = (int)so[18];
                _node = (int)so[19];
            }
            catch
            {
            }
            base.DeserializeObject(so);
        }
        #endregion

        #region RBase:Interface **********************************************

        #region RBase:Interface-IRecord
        /// <summary>
        /// Запуск на обновление для объектов, подлежащих регистрации
        /// </summary>
        public override int Sync()
        {
            return _sync;
        }
        #endregion IRecord
        #endregion Interface *************************************************

        #region RBase: Свойства

        public RBase(HMIPanel f, bool show) : base(f, show)
        {
            hmif = f;
        }

        protected bool SyncTime()
        {
            // Zero means no sync bit: the derived ShowControl runs its update on every call.
            if (_sync == 0)
            {
                // every loop
                return true;
            }
            // Otherwise the update happens only while the bit at _sync reads 1.
            return form.Interface.GetBit(_sync);
        }

        /// <summary>
        /// The default 2048 shows in the grid as "4000".
        /// </summary>
        protected int _addr = 2048;
        private HMIPanel hmif;
        protected int _node;
        protected int _sync;
        protected bool _regdata;
        protected bool _regmess;

        [System.ComponentModel.Category("Base.2 Connection")]
        [System.ComponentModel.Description("Адрес  в восьмеричной системе")]
        public String Address
        {
            get { return Convert.ToString(_addr, 8); }
            // Input is parsed as base 8, so "17" sets 15; a digit 8 or 9 or other text throws and
            // the address keeps its old value.
            set { _addr = Convert.ToInt32(value, 8); }
        }
        [System.ComponentModel.Category("Base.2 Connection")]
        [System.ComponentModel.Description("Узел")]
        public int Node
        {
            get { return _node; }
            set { _node = value; }
        }
        [System.ComponentModel.Category("Base.2 Connection")]
        [System.ComponentModel.Description("Адрес бита синхронизации (8). Если адрес >0, то обновление при значении 1 в данном адресе. При 0 обновляется на каждом такте.")]
        public String SyncType
        {
            get { return Convert.ToString(_sync, 8); ;}
            set { _sync = Convert.ToInt32(value, 8); }
        }
        [System.ComponentModel.Category("Base.2 Connection")]
        [System.ComponentModel.Description("Регистрация сообщений")]
        public bool RegMessages
        {
            get { return _regmess; }
            set { _regmess = value; }
        }
        [System.ComponentModel.Category("Base.2 Connection")]
        [System.ComponentModel.Description("Регистрация данных")]
        public bool RegData
        {
            get { return _regdata; }
            set { _regdata = value; }
        }
        #endregion
	}
}
