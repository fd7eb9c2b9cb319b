/*
 * Extends the two-state bit display with a back color and a text color per state, applied
 * alongside DBase's text and image on each poll. The four colors occupy slots 12 to 15, after
 * DBase's slots 8 to 11. Loading shows the false-state colors until the first poll.
 */
using System.Drawing;
using System.Windows.Forms;
namespace Channels
{
	public class DCBase:DBase, IBase
	{
        #region DCBase Интерфейс генератора.**********************************************

        #region DCBase: Интерфейс Serializable
        public new object[] SerializeObject()
        {
            uc.ImageIndex = _imageidx_0;
            object[] so = base.SerializeObject();
            so[12] = _bcolor_0;
            so[13] = _bcolor_1;
            so[14] = _fcolor_0;
            so[15] = _fcolor_1;
            return so;
            
        }
        public new void DeserializeObject(object[] so)
        {
            base.DeserializeObject(so);
            // One try covers all four colors: a failed cast leaves that color and those after it
            // at their current values.
            try
            {
                _bcolor_0 = (System.Drawing.Color)so[12];
                _bcolor_1 = (Color) so[13];
                _fcolor_0 = (Color) so[14];
                _fcolor_1 = (Color) so[15];
            }
            catch{}
            // With _appval at -1 AppValue reads false, so the state-0 colors are applied at once,
            // before any poll.
            _appval = -1;
            uc.BackColor = (AppValue? _bcolor_1 : _bcolor_0);
            uc.ForeColor = (AppValue ? _fcolor_1 : _fcolor_0);
        }
        #endregion

        #region DCBase: Интерфейс IBase
        /// <summary>
        /// Polls only when SyncTime allows; colors, text and image all come from the same read,
        /// e.g. bit 1 gives BackColor1, ForeColor1, TextTrue and ImageTrue.
        /// </summary>
        public override void ShowControl()
        {
            if (!SyncTime())
            return;
            AppValue = form.Interface.GetBit(_addr);
            uc.BackColor = (AppValue ? _bcolor_1 : _bcolor_0);
            uc.ForeColor = (AppValue ? _fcolor_1 : _fcolor_0);
            uc.Text = (AppValue ? _text_1 : _text_0);
            uc.ImageIndex = (AppValue ? _imageidx_1 : _imageidx_0);
        }

        public override void ClickControl()
        {
            if (_enabled)
            {
                // Toggles from the last polled value; when _enabled is false the click does
                // nothing.
                form.Interface.SetBit(_addr, !AppValue);
            }
        }
        #endregion
        #endregion

        #region DCBase: Методы

        protected Color _bcolor_0 = Color.ForestGreen;
        protected Color _bcolor_1 = Color.Green;
        protected Color _fcolor_0 = Color.Green;
        protected Color _fcolor_1 = Color.LightGreen;

        public DCBase(HMIPanel f, bool show) : base(f, show)
        {
            // Setting both images to -1 replaces DBase's defaults of 0 and 1.
            _imageidx_0 = -1;
		    _imageidx_1 = -1;
            _appval = -1;
            _page = 0;
            _type = "DCBase";
            _name = "DCBase_" + panel.Controls.Count.ToString();
        }
        #endregion

        #region DCBase: Свойства

        [System.ComponentModel.Category("Base.3")]
        [System.ComponentModel.Description("Цвет фона 0")]
        public Color BackColor0
        {
            // The color setters only store the value; the control shows a new color after the next
            // poll or load.
            get { return _bcolor_0; }
            set { _bcolor_0 = value; }
        }

        [System.ComponentModel.Category("Base.3")]
        [System.ComponentModel.Description("Цвет фона 1")]
        public Color BackColor1
        {
            get { return _bcolor_1; }
            set { _bcolor_1 = value; }
        }

        [System.ComponentModel.Category("Base.3")]
        [System.ComponentModel.Description("Цвет текста 0")]
        public Color ForeColor0
        {
            get { return _fcolor_0; }
            set { _fcolor_0 = value; }
        }

        [System.ComponentModel.Category("Base.3")]
        [System.ComponentModel.Description("Цвет текста 1")]
        public Color ForeColor1
        {
            get { return _fcolor_1; }
            set { _fcolor_1 = value; }
        }

        #endregion		
	}
}
