/*
 * Draws a step chart of one bit's recent history. Data holds the last _els samples, oldest first.
 * Each ShowControl that SyncTime allows shifts them left by one, appends the bit as 0 or 1 and
 * repaints. uc_Paint then draws each sample as a horizontal segment, with hatched vertical marks
 * every _lab samples. Changing the sample count reallocates Data and trims the width to a multiple
 * of it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Channels
{
	public class GRBase:RBase,IBase
	{
        #region GRBase:Interface **********************************************

        #region GRBase: Interface-Serializable

        public new object[] SerializeObject()
        {
            object[] so = base.SerializeObject();

            so[14] = _penwidth;
            so[15] = _color;
            so[16] = _els;
            so[17] = _lab;
            
            return so;
        }

        /// <summary>
        /// Own fields come first so InitData sizes Data from the loaded count. After the base
        /// restores the saved size, the width is trimmed again, e.g. 205 pixels with 10 samples
        /// becomes 200.
        /// </summary>
        public new void DeserializeObject(object[] so)
        {
            try
            {
                _penwidth = (int) so[14];
                _color = (Color) so[15];
                _els = (int) so[16];
                _lab = (int) so[17];
            }
            catch
            { };

            InitData();
            
            base.DeserializeObject(so);
            this.uc.Width = (this.uc.Width/_els)*_els;
        }
        #endregion

        #region GRBase: Interface-IBase
        public override void ShowControl()
        {
            if (!SyncTime())
            return;
            // Shifting toward index 0 drops the oldest sample; the newest always lands at _els -
            // 1.
            for (int i = 0; i < _els - 1; i++)
            {
                Data[i] = Data[i + 1];
            }
            AppValue = Data[_els - 1] = form.Interface.GetBit(_addr) ? 1 : 0;
            this.uc.Refresh();
        }

        public override void ClickControl()
        {
        }
        #endregion

        #endregion

        #region GRBase: Методы

        protected int[] Data = null;

        public GRBase(HMIPanel f, bool show)
            : base(f, show)
        {
            _penwidth =	1;
            _els = 10;
            _lab = 5;
            labelpen = new System.Drawing.Pen(brush, 1);
            InitData();
            _color = System.Drawing.Color.Black;
            _type = "GRBase";
            _name = "GRBase_" + panel.Controls.Count.ToString();
            this.uc.Paint += new System.Windows.Forms.PaintEventHandler(this.uc_Paint);
            if (f.DesignMode)
            this.uc.Resize += new System.EventHandler(this.uc_Resize);
        }
        #endregion

        #region GRBase: ***** Свойства *****

        /// <summary>
        /// Управление цветом
        /// </summary>
        [System.ComponentModel.Category("Base.2 Connection")]
        [System.ComponentModel.Description("Цвет")]
        public System.Drawing.Color Colors
        {
            get { return _color; }
            set { _color = value; }
        }

        /// <summary>
        /// Управление количеством точек
        /// </summary>
        [System.ComponentModel.Category("Base.2 Connection")]
        [System.ComponentModel.Description("Число точек")]
        public int Elements
        {
            get { return _els; }
            set
            {
                _els = value; 
                InitData();
            }
        }
        /// <summary>
        /// Управление меткой на оси
        /// </summary>
        [System.ComponentModel.Category("Base.2 Connection")]
        [System.ComponentModel.Description("Интервал меток")]
        public int LabelInt
        {
            get { return _lab; }
            set { _lab = value; 
            InitData();
            
            }
        }
        /// <summary>
        /// Управление толщиной линии
        /// </summary>
        [System.ComponentModel.Category("Base.2 Connection")]
        [System.ComponentModel.Description("Толщина линии")]
        public int LineWidth
        {
            get { return _penwidth; }
            set { _penwidth = value;}
        }

        #endregion

        #region GRBase: ***** Программные переменные *****

        protected int _els;
        protected System.Drawing.Color _color;
        protected int _lab;
        protected int _penwidth;
        HatchBrush brush = new HatchBrush(HatchStyle.DarkHorizontal,
											 Color.Black, Color.White);
        Pen labelpen;



        #endregion

        #region GRBase: Инициализация

        /// <summary>
        /// Replaces the history with zeros. _els must be positive: zero makes the division throw,
        /// and a negative count makes the allocation throw.
        /// </summary>
        void InitData()
        {
            Data = new int[_els];
            this.uc.Width = (this.uc.Width / _els) * _els;
        }

        #endregion

        #region GRBase: Отображение
        private void uc_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            int Width = this.uc.Width;
            int Height = this.uc.Height;
            Graphics grfx = e.Graphics;
            Point[] aptPoints = new Point[_els * 2];
            Pen pen = new Pen(_color, _penwidth);
			int iv0 = Height - 10;
			int delta = Height - 20;
			// dx truncates, which is why the width is kept a multiple of _els.
			int dx = Width / _els;
			for (int i = 0; i < _els; ++i)
			{	
				// _lab must be nonzero once there are two or more samples. With 10 samples and
				// _lab 5, one mark is drawn at x = 5 * dx.
				if (i>0)if(i%_lab==0)
				grfx.DrawLine(labelpen,i*dx,0,i*dx,Height);
				// Point(int) takes x from the low 16 bits and y from the high 16 bits, so x + (y
				// << 16) packs both. A 1 sits at y = Height - 10 - (Height - 20) = 10 and a 0 at
				// Height - 10. With Height 100, Width 200 and 10 samples, a 1 at i = 2 gives
				// points (40,10) and (60,10).
				aptPoints[2*i] = new Point(i * dx + ((iv0 -delta * Data[i])<<16 ));
				aptPoints[2*i+1] = new Point((i + 1) * dx + ((iv0 - delta * Data[i])<<16 ));
			}
            
		    e.Graphics.DrawLines(pen,aptPoints);
        
		}

        #endregion

        #region GRBase: События
        private void uc_Resize(object sender, System.EventArgs e)
        {
        }

        #endregion		
	}
}
