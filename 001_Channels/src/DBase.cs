/*
 * Shows one bit of the connection interface as one of two texts and two images, and toggles that
 * bit on click when the element is enabled. ShowControl polls the bit at _addr when RBase.SyncTime
 * allows and keeps it in _appval as 1 or 0. A value of -1 after construction or loading means not
 * read yet, which AppValue reports as false. Texts and image indices occupy slots 8 to 11 of the
 * serialized array.
 */
namespace Channels
{
	public class DBase:RBase, IBase
	{
        #region DBase: Интерфейс генератора. ***********

        #region DBase: Интерфейс Serializable
        public new object[] SerializeObject()
        {
            // Resetting the caption image first makes CBase store the false-state image in slot
            // 20.
            uc.ImageIndex = _imageidx_0;
            object[] so = base.SerializeObject();
            so[8] = _imageidx_0;
            so[9] = _imageidx_1;
            so[10] = _text_0;
            so[11] = _text_1;
            return so;
        }

        public new void DeserializeObject(object[] so)
        {

            base.DeserializeObject(so);
            try
            {
                _text_0 = (string)so[10];
                _text_1 = (string)so[11];
            }
            catch { }
            _imageidx_0 = (int) so[8];
            _imageidx_1 = (int) so[9];
            // Forces the not-read state so the display follows the bit from the next poll.
            _appval = -1;
        }
        #endregion

        #region DBase: Интерфейс IBase
        
        public override void ShowControl()
        {
            if (!SyncTime())
                return;
            AppValue = form.Interface.GetBit(_addr);
            uc.Text = (AppValue ? _text_1 : _text_0);
            uc.ImageIndex = (AppValue ? _imageidx_1 : _imageidx_0);
        }

        /// <summary>
        /// Writes the inverse of the last polled value; the display changes only when a later
        /// ShowControl reads the bit back.
        /// </summary>
        public override void ClickControl()
        {
            if(_enabled)
            {
              form.Interface.SetBit(_addr, !AppValue);
            }
        }

        #endregion
		#endregion	

        #region DBase: Методы

        protected string _text_1 = "1";
        protected string _text_0 = "0";
		protected int _imageidx_0;
		protected int _imageidx_1 = 1;

        public DBase(HMIPanel f, bool show) : base(f, show)
        {
            _appval = -1;
            _page = 0;
            _type = "DBase";
            _name = "DBase_" + panel.Controls.Count.ToString();
        }
        #endregion ************************ Методы

        #region DBase: Свойства

        [System.ComponentModel.Category("Base.2D")]
        [System.ComponentModel.Description("Значение")]
        public new bool AppValue
        {
            // Hides the base int AppValue; -1 and 0 both read as false.
            get { return _appval == 1; }
            set { _appval = value ? 1 : 0; }
        }

        [System.ComponentModel.Category("Base.2D")]
        [System.ComponentModel.Description("Текст 0")]
        public string TextFalse
        {
            get { return _text_0; }
            set { _text_0 = value; }
        }

        [System.ComponentModel.Category("Base.2D")]
        [System.ComponentModel.Description("Текст 1")]
        public string TextTrue
        {
            get { return _text_1; }
            set { _text_1 = value; }
        }

        [System.ComponentModel.Category("Base.2D")]
        [System.ComponentModel.Description("Картинка 0")]
        public int ImageFalse
        {
            get { return _imageidx_0; }
            set { _imageidx_0 = value; uc.ImageIndex = _imageidx_0; }

        }

        [System.ComponentModel.Category("Base.2D")]
        [System.ComponentModel.Description("Картинка 1")]
        public int ImageTrue
        {
            get { return _imageidx_1; }
            // Setting either image also previews it on the control until the next poll picks the
            // image for the bit.
            set { _imageidx_1 = value; uc.ImageIndex = _imageidx_1; }
        }

        [System.ComponentModel.Category("Base.2D")]
        [System.ComponentModel.Description("Значение")]
        [System.ComponentModel.Browsable(false)]
        public int AppValueInt
        {
            get { return _appval; }
            set { _appval = value; }
        }

        #endregion
	}
}
