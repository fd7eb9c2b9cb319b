/*
 * Displays one analog input channel on a panel control. On each poll ShowControl reads a word from
 * the interface at _addr and converts it through the Device into a physical value. It then appends
 * a scaled sample to a rolling buffer, sets the control text to the formatted value plus any scale
 * message, and repaints. The Paint handler picks a drawing routine by the Appearance string: the
 * scales colour zones from Device.PercentScale and place the value from Device.NormalizedValue,
 * while the chart plots the rolling buffer. Serialization adds the appearance, the device and the
 * max-hold flag in slots 10 to 12 of the base array.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;

namespace Channels
{
    /// <summary>
    /// Класс базового физического параметра с бесконечной периодичностью опроса и условием.
    /// </summary>
    public class ABase: RBase, IBase 
    {
        /// <summary>
        /// Number of PercentScale entries read; consecutive pairs bound the three coloured zones,
        /// so only indices 0 to 3 are used.
        /// </summary>
        private const int ZoneLimits = 4;
        /// <summary>
        /// Hatched brushes behind labelpen (vertical sample markers in the chart) and hlabelpen
        /// (horizontal grid lines), so those lines come out patterned rather than solid.
        /// </summary>
        private HatchBrush brush = new HatchBrush(HatchStyle.DarkHorizontal, Color.Gray, Color.White);
        private HatchBrush hbrush = new HatchBrush(HatchStyle.DarkVertical, Color.Gray, Color.White);
        private Pen labelpen, hlabelpen;
        /// <summary>
        /// The chart keeps one header band above and one below the plotted area, so the plot height
        /// is the control height minus 2*header.
        /// </summary>
        protected int header = 16;    // высота шкалы 
        /// <summary>
        /// Sample count shared by bufnval and pt; each poll that passes adds one sample, so the
        /// chart shows the last 250 accepted readings.
        /// </summary>
        protected int bufsize = 250;  // размер буфера графика
        protected double _phyval;     // физическое значение
        private string _appearance = "Цифровой";  // тип отображения
        /// <summary>
        ///  Логический флаг, позволяющий удерживать максимальное значение
        /// </summary>
        protected bool _keepmax;      // флаг удержания максимального значения
        /// <summary>
        /// Переменная, в которой хранится максимальное значение
        /// </summary>
        protected int maxvalue;       // максимальное входное значение
        /// <summary>
        /// Oldest sample at index 0, newest at bufsize-1; values are already pixel heights above
        /// the plot bottom.
        /// </summary>
        protected int[] bufnval;      // буфер измеренных значений
        protected int bufptr;         // указатель для буфера графика 
        /// <summary>
        /// Zone colours by zone number 0..2: the zone between PercentScale[k] and PercentScale[k+1]
        /// uses entry k.
        /// </summary>
        private Brush[] scalestate = { Brushes.DeepSkyBlue, 
                          Brushes.WhiteSmoke, Brushes.Red };
        /// <summary>
        /// Reused on every chart repaint instead of allocating a new array.
        /// </summary>
        protected Point[] pt;         // график
        private Device _device;       // датчик или преобразователь

        ///<inheritdoc/>
        public object[] SerializeObject()
        { object []so = base.SerializeObject();
            // Slots 10 to 12 of the base array belong to this class, so the base must size the
            // array to include them; the device is nested as its own object array.
            so[10] = _appearance;
            so[11] = _device.SerializeObject();
            so[12] = _keepmax;
            return so; 
        }
        ///<inheritdoc/>
        public void DeserializeObject(object[] so)
        {
            // Each slot is restored in its own try, so a short array or a wrong type leaves that
            // field at its current value without stopping the rest.
            try { _appearance = (string)so[10]; }
            catch { }
            try { _device.DeserializeObject((object[])so[11]); }
            catch { }
            try {_keepmax = (bool)so[12]; }
            catch { }
            // Base fields are restored after this class's own slots.
            base.DeserializeObject(so);
            // Clears any image selection once restoring is done.
            uc.ImageIndex = -1;
        }
        ///<inheritdoc/>
        public override void ShowControl()
         {
           // заказываем чтение тега
           if(!SyncTime())return;
           // SyncTime above returning false skips the whole poll, so nothing changes; otherwise
           // this is the raw register value.
           int ival =form.Interface.GetWord(_addr);      // входное значение ( регистра ответа)
           //двигаем буфер
            if(_keepmax && ival<maxvalue) return;
            // With KeepMaxValue set, a lower reading returns before anything is updated, so text
            // and chart stay at the peak; maxvalue is overwritten by every reading that passes, so
            // without the flag it just holds the last one.
            maxvalue=ival;
            int j; 
            // Shifts the buffer left by one, dropping the oldest sample: with bufsize 250, entries
            // 1..249 move to 0..248 and slot 249 takes the new value.
            for(j=1;j<bufsize;j++)bufnval[j-1]=bufnval[j];  // сдвиг буфера
            // Stores the normalized value as a pixel height within the plot area: with a control
            // 232 px high and header 16, a normalized 0.5 gives 0.5*(232-32)=100.
            bufnval[bufsize-1]=(int)(_device.NormalizedValue()*(uc.Height-header*2));
           // для строки физического значения
            AppValueInt=ival;            // костыль на случай использования базового класса без атрибутов
            string s=PhyTextValue(_phyval);      // перевод в строковое представление без погрешности
            // _error takes the device's verdict on whether the value lies outside its set limits.
            _error=_device.CheckScale(_phyval);  // логическое подтверждение выхода в ошибку 
            string err=_device.ScaleMessage();   // для добавления в строку возможного сообщения о превышении установок

            // A non-empty scale message is appended to the value text after a comma and a space.
            if(err!="")s=s+", "+err;
            // Refresh after the text forces uc_Paint to redraw the selected appearance with the
            // new sample.
            uc.Text=s;
            // перерисовка
            uc.Refresh();         
            if(RegData);  // пишем в регистр, если есть что и куда
        }
        ///<inheritdoc/>
        public override void ClickControl()
        {
            // The dialog edits this channel directly and is modal, so the refresh runs only after
            // it closes.
            CtrParams fp=new CtrParams(this);
            fp.ShowDialog();
            uc.Refresh();
        }
        /// <summary>
        /// перевод физического значения в текст 
        /// </summary>
        /// <param name="phyval">физическое значение</param>
        public string PhyTextValue(double phyval)
        {
            // Rounds to Device.Precision digits; when the result has no comma (a whole number) and
            // Precision is above zero, a comma and Precision zeros are appended, e.g. 12 with
            // Precision 2 becomes "12,00" before the units.
            string s=Math.Round(phyval,_device.Precision).ToString();
            if(s.IndexOf(",")<0 && _device.Precision>0)s+=",".PadRight(_device.Precision+1,'0');
            s=s+" "+_device.Units;
            return s;
        }
        /// <summary>
        /// перевод числового значения в текст (массив: 0-значение, 1-единицы)
        /// </summary>
        /// <param name="phyval">физическое значение</param>
        public string[] PhyTextValueNum(double phyval)
        {
            // Returns the rounded number and a unit text as two separate strings instead of one
            // joined string.
            string[] s={"",""};
            s[0]=Math.Round(phyval,_device.Precision).ToString();
            s[1]="ед.";
            if(s[0].IndexOf(",")<0)
                { s[0]+=",".PadRight(_device.Precision+1,'0');
                s[1]=_device.Units;}
            return s;
        }
        /// <summary>
        /// конструктор
        /// </summary>
        /// <param name="f">родитель</param>
        /// <param name="show">флаг запрета отображения</param>
        public ABase(HMIPanel f,bool show): base (f,show)
        { 
            
            labelpen=new Pen(brush,1);
            hlabelpen=new Pen(hbrush,1);
            // Both buffers are sized once from bufsize; bufnval starts all zero, so a fresh chart
            // lies along the plot bottom.
            bufnval=new int[bufsize];
            pt=new Point[bufsize];
            // переопределенные параметры
            _appval=0;
            _page=0;
            _type="ABase";
            // The default name uses the current count of panel controls, e.g. "ABase_7" when seven
            // controls exist.
            _name="ABase_"+panel.Controls.Count.ToString();
            _enabled=false;          // устройство уже запрашивается через сложный регистр фаз
            _device=new Device();
            // доп обработчики
            uc.SetImageList(form.ImageList);
            uc.Paint+=new PaintEventHandler(uc_Paint);
            // The resize handler is attached only in design mode.
            if(f.DesignMode)uc.Resize+=new EventHandler(uc_Resize);
        }
        /// <summary>
        /// обработчик изменения размеров 
        /// </summary>
        private void uc_Resize(object sender, EventArgs e)
        {}
        /// <summary>
        /// смена параметров преобразователей
        /// </summary>
        public void ChangeParameters(){ _appval=-1;_device.ReInit();}
        /// <summary>
        ///  Закрытое логическое поле содержащее физическое значение
        /// </summary>
        [Category("Base.2A"),
        Description("Значение")
        ]
        public double PhyValue
        { 
            get{return _phyval; }
            // Setting PhyValue directly does not touch _appval, unlike AppValueInt.
            set { _phyval=value; }
        }
        /// <summary>
        ///  Закрытое логическое поле содержащее флаг удержания максимального значения
        /// </summary>
		[Description("Удерживать максимальное значение")
		]
        [Category("Base.2A")]
        public bool KeepMaxValue
        { 
            get{return _keepmax; }
            set { _keepmax=value; }
        }
        /// <summary>
        ///  Закрытый объект класса Device, содержащий параметры физических датчиков или преобразователей используемых в системе
        /// </summary>
        [Category("Base.2A"),
        Description("Тип датчика или преобразоателя "),
        ]
        public Device Device
        { 
            get{return _device; }
            set { _device=value; }
        }
        /// <summary>
        ///  Закрытое логическое поле содержащее входное значение
        /// </summary>
        [Description("Значение")
        ]
        [Category("Base.2A.Обработка")]
        public int AppValueInt
        { 
            get{return _appval; }
            // Keeps _phyval in step with every raw value written here.
            set { _appval=value;_phyval=_device.AppToPhy(_appval);}
        }
        /// <summary>
        ///  Закрытое логическое поле содержащее типа отображения элемента
        /// </summary>
      	[Description("Тип отображения элемента")
      	]
        [TypeConverter(typeof(AppearanceTypeConverter))]
        [Category("Base.2A.Обработка")]
        public string Appearance
        {
            get { return _appearance; }
            // Changing the appearance resets _appval to -1 and reinitializes the device, then runs
            // a poll at once; that poll may still return early at SyncTime.
            set { _appearance = value; ChangeParameters(); ShowControl(); }
        }
    #region properties
        #endregion
        /// <summary>
        /// Переменная типа string[] для Appearance (Выпадающий список)
        /// </summary>
        static string[] Appearances = new string[]{ "Цифровой",
                         "Горизонтальная шкала",
                         "Круговая шкала",
                         "Полукруговая шкала",
                         "График" };
        /// <summary>
        /// Перечислитель для Appearance
        /// </summary>
        internal class AppearanceTypeConverter : StringConverter 
        {
            /// <summary>
            /// Enables the drop-down in the property grid; the list comes from Appearances, and
            /// since exclusivity is not overridden, typed text outside the list is also accepted.
            /// </summary>
            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {  return true; }
            public override TypeConverter.StandardValuesCollection 
                    GetStandardValues(ITypeDescriptorContext context)
            {
              return new StandardValuesCollection
                            (Appearances);
            }
        }
        /// <summary>
        /// перерисовка метки от  вызова делегата доступа к свойству Text
        /// </summary>
        private void uc_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
         Graphics g = e.Graphics;
         Rectangle bounds = uc.Bounds;
         // Any string other than the four scale names, including "Цифровой", goes to
         // StandardScale.
         switch (_appearance)
         {
            case "Полукруговая шкала": HalfCircleScale(g,bounds);break; 
            case "Круговая шкала": CircleScale(g,bounds);break;
            case "Горизонтальная шкала": HorizontalScale(g,bounds);break; 
            case "График": ScaledGraphics(g,bounds);break;
            default: StandardScale(g,bounds);break;
         }
        }
        private void StandardScale(Graphics g,Rectangle bounds)
        {
        }
        private void ScaledGraphics(Graphics g,Rectangle bounds)
        { Rectangle r=bounds;
          // Sizes are clamped to at least 1 so a collapsed control gives no zero or negative
          // heights; vmaxheight is the plot bottom, vheight the plot height between the two header
          // bands.
          int height=Math.Max(r.Height,1);
          int vmaxheight=Math.Max(height-header,1);
          int vheight=Math.Max(height-header*2,1);
          int width=r.Width;
          float[] interval=new float[ZoneLimits];
          float[] ticks=new float[11];
         // заливка защит и предупреждений
          for(int j=0;j<ZoneLimits;j++)
              { interval[j]=(float)_device.PercentScale[j]*vheight/100;
              // Limits are percentages of the plot height; for j from 1 to 3 a 2-pixel line marks
              // limit j-1 in colour j-1, so PercentScale[3] draws no line.
              if(j>0)g.FillRectangle(scalestate[j-1],
                  0,vmaxheight-interval[j-1],
                  width,2);               
              }
          // нанесение линий подписей и координат
          StringFormat sf=new StringFormat(StringFormat.GenericDefault);
          for(int j=0;j<11;j++)
          {
            // Eleven grid lines at tenths of the plot height; j*vheight/10 is integer division,
            // e.g. vheight 205 puts j=3 at 61.
            ticks[j]=j*vheight/10;
            
            g.DrawLine(hlabelpen,0,vmaxheight-ticks[j],width,vmaxheight-ticks[j]);
            sf.Alignment=StringAlignment.Near;

            // Label value is PhyMin plus j tenths of PhyDiap rounded to Precision, drawn
            // left-aligned starting at its line's y.
            double lf=_device.PhyMin+Math.Round(j*(_device.PhyDiap/10),_device.Precision);
            string s=lf.ToString();

            g.DrawString(s, panel.Font, Brushes.Black, new Point(0,(vmaxheight-(int)ticks[j])), sf);
          }
          // нанесение графика
            Pen ppen = new Pen(uc.ForeColor);
            // Pixels per sample, at least 1: width 600 gives 2, width 200 gives 0 and is raised to
            // 1, so the curve then uses only the first 250 pixels.
            int smin=Math.Max(width/bufsize,1);
            for(int j=0;j<bufsize;j++)
            {
               // Vertical markers every 25 samples, skipping the left edge.
               if((j>0)&&(j%25==0))g.DrawLine(labelpen,j*smin,header,j*smin,vmaxheight);
               // Sample heights are measured up from vmaxheight, matching how ShowControl scaled
               // them.
               pt[j]=new Point(j*smin,(vmaxheight-bufnval[j]));// координаты 
            }
            g.DrawLines(ppen, pt); 
        }
        private void HorizontalScale(Graphics g,Rectangle bounds)
        { Rectangle r=bounds;
          int height=Math.Max(r.Height,1);
          int width=r.Width;
          float[] interval=new float[ZoneLimits];
          float[] ticks=new float[11];
          double pval=_device.NormalizedValue()*100;
         // заливка защит и предупреждений
          for(int j=0;j<ZoneLimits;j++)
              { interval[j]=(float)_device.PercentScale[j]*width/100;
              // Limits become x pixels across the full width and each band fills the top half in
              // its colour, e.g. limits 0, 60, 80, 100 on a 200-pixel control give bands 0-120,
              // 120-160 and 160-200.
              if(j>0)g.FillRectangle(scalestate[j-1],
                  interval[j-1],0,
                  interval[j]-interval[j-1],(height/2));
                }
          // нанесение черточек и подписей
          StringFormat sf=new StringFormat(StringFormat.GenericDefault);
          for(int j=0;j<11;j++)
          {
            // Tick x is integer-divided like the chart grid before becoming a float.
            ticks[j]=j*width/10;
            g.DrawLine(Pens.Black,ticks[j],0,ticks[j],(height/2));
            // Labels left of the middle tick end at the tick, those right of it start there and
            // the middle one is centred, keeping the end labels inside the control.
            if(j>5)sf.Alignment=StringAlignment.Near;
            else if(j<5)sf.Alignment=StringAlignment.Far;
            else  sf.Alignment=StringAlignment.Center;
            double lf=_device.PhyMin+Math.Round(j*(_device.PhyDiap/10),_device.Precision);
            string s=lf.ToString();
            g.DrawString(s, panel.Font, Brushes.Black, new Point((int)ticks[j],0), sf);
          }
         // показание стрелкой
            pval=_device.NormalizedValue()*width;
            // The pointer is a filled triangle with its tip at the value's x on the top edge and a
            // 10-pixel base at mid-height; filling closes the open path.
            Point p1=new Point((int)pval,0);
            Point p2=new Point((int)(pval-5),height/2);
            Point p3=new Point((int)(pval+5),height/2);
            GraphicsPath gp=new GraphicsPath();
            gp.AddLine(p1,p2);
            gp.AddLine(p2,p3);
            g.FillPath(Brushes.Black, gp);
        }
        private void CircleScale(Graphics g,Rectangle bounds)
        { Rectangle r=bounds;
          int height=Math.Max(r.Height,1);
          int width=r.Width;
          float[] interval=new float[ZoneLimits];
          float[] ticks=new float[11];
          double pval=_device.NormalizedValue()*100;
          // Radius leaves 4 pixels from the nearer edge; q and p are the horizontal and vertical
          // radii, kept equal so the dial is round.
          int q=Math.Min(width/2,height/2)-4;  // радиус шкалы
          int p=q;
         // заливка защит и предупреждений
          for(int j=0;j<ZoneLimits;j++)
              { interval[j]=135+(float)(_device.PercentScale[j]*2.7);
              // Zone arcs start at 135 degrees and sweep 2.7 degrees per percent, so 0% sits lower
              // left, 100% at 405 (lower right) and the dial spans 270 degrees; GDI+ angles run
              // clockwise from the x axis.
              if(j>0)g.DrawArc(new Pen(scalestate[j-1],5),
                        width/2-q,height/2-p,
                        2*q,2*p,
                        interval[j-1],
                        interval[j]-interval[j-1]);
              }
          // нанесение черточек и подписей
          StringFormat sf=new StringFormat(StringFormat.GenericDefault);
          for(int j=0;j<11;j++)
          {
            // Tick j lies at 45-27j degrees, converted to radians: j=0 at 45 (lower right), j=10
            // at -225, the same point as the arc's 135 start; each tick runs from 8 pixels inside
            // the radius to 2 outside.
            ticks[j]=(float)((45-j*27)*0.01745329251994329509);
            g.DrawLine(Pens.Black,width/2+(float)((q-8)*Math.Cos(ticks[j])),
                        height/2+(float)((p-8)*Math.Sin(ticks[j])),
                        width/2+(float)((q+2)*Math.Cos(ticks[j])),
                        height/2+(float)((p+2)*Math.Sin(ticks[j])));
            if(j>5)sf.Alignment=StringAlignment.Near;
            else if(j<5)sf.Alignment=StringAlignment.Far;
            else  sf.Alignment=StringAlignment.Center;
            // Labels count down as j grows because j=0 is the high end at lower right: j=0 shows
            // PhyMin plus the full PhyDiap, j=10 shows PhyMin.
            double lf=_device.PhyMin+Math.Round((10-j)*(_device.PhyDiap/10),_device.Precision);
            // csh rises from 0 at both ends to 5 at the top, so the label's horizontal radius
            // q-10+(2<<csh) runs from q-8 up, e.g. q+22 at j=4; the vertical position always uses
            // p-8.
            int csh=5-Math.Abs(5-j);
            string s=lf.ToString();
            g.DrawString(s, panel.Font, Brushes.Black,
                new Point(width/2+(int)((q-10+(2<<csh))*Math.Cos(ticks[j])),
                         height/2+(int)((p-8)*Math.Sin(ticks[j]))), sf);
           }
         // показание стрелкой
           double a=(135+pval*2.7)*0.01745329251994329509;
           // Needle: a is the tip angle on the same 135..405 sweep as the zones, b and c lie 90
           // degrees either side for the 5-pixel base points, and p4 is a tail 10 pixels behind
           // the centre.
           double b=(45+pval*2.7)*0.01745329251994329509;
           double c=(225+pval*2.7)*0.01745329251994329509;
           int hm=5;
           Point p1=new Point((int)(width/2+hm*Math.Cos(b)),(int)(height/2+hm*Math.Sin(b)));
           Point p2=new Point((int)(width/2+q*Math.Cos(a)),(int)(height/2+p*Math.Sin(a)));
           Point p3=new Point((int)(width/2+hm*Math.Cos(c)),(int)(height/2+hm*Math.Sin(c)));
           Point p4=new Point((int)(width/2-2*hm*Math.Cos(a)),(int)(height/2-2*hm*Math.Sin(a)));
           GraphicsPath gp=new GraphicsPath();
           gp.AddLine(p1,p2);
           gp.AddLine(p2,p3);
           gp.AddLine(p3,p4);
           g.FillPath(Brushes.Black, gp);
        }
        private void HalfCircleScale(Graphics g,Rectangle bounds)
        { Rectangle r=bounds;
          // The drawing area is almost twice the control height, so its centre at height/2
          // (control height minus 8) sits near the bottom edge and only the upper half of the dial
          // shows; width is kept at least 20.
          int height=Math.Max(r.Height*2-16,1);
          int width=Math.Max(r.Width-4,20);
          float[] interval=new float[ZoneLimits];
          float[] ticks=new float[11];
          double pval=_device.NormalizedValue()*100;
          int q=Math.Min(width/2,height/2)-4;  // радиус шкалы
          int p=q;
         // заливка защит и предупреждений
          for(int j=0;j<ZoneLimits;j++)
              { interval[j]=180+(float)(_device.PercentScale[j]*1.8);
              // Zone arcs run from 180 degrees (left) through 270 (top) to 360 (right), 1.8
              // degrees per percent.
              if(j>0)g.DrawArc(new Pen(scalestate[j-1],5),
                        width/2-q,height/2-p,
                        2*q,2*p,
                        interval[j-1],
                        interval[j]-interval[j-1]);
              }
          // нанесение черточек и подписей
          StringFormat sf=new StringFormat(StringFormat.GenericDefault);
          for(int j=0;j<11;j++)
          {
            // Ticks at 0, -18 ... -180 degrees: j=0 is the right end and, by the label formula
            // below, shows the top of the range; j=10 is the left end showing PhyMin.
            ticks[j]=(float)(-(j*18)*0.01745329251994329509);
            g.DrawLine(Pens.Black,width/2+(float)((q-8)*Math.Cos(ticks[j])),
                        height/2+(float)((p-8)*Math.Sin(ticks[j])),
                        width/2+(float)((q+2)*Math.Cos(ticks[j])),
                        height/2+(float)((p+2)*Math.Sin(ticks[j])));
            if(j>5)sf.Alignment=StringAlignment.Near;
            else if(j<5)sf.Alignment=StringAlignment.Far;
            else  sf.Alignment=StringAlignment.Center;
            double lf=_device.PhyMin+Math.Round((10-j)*(_device.PhyDiap/10),_device.Precision);
            int h=5-Math.Abs(5-j);
            // dlt lifts labels by 2 pixels per step away from the middle, e.g. 10 pixels at j=0
            // and j=10, so the end labels clear the bottom edge.
            int dlt=-Math.Abs(j-5)*2;
            string s=lf.ToString();
            g.DrawString(s, panel.Font, Brushes.Black,
                new Point(width/2+(int)((q-10+(2<<h))*Math.Cos(ticks[j])),
                         height/2+dlt+(int)((p-8)*Math.Sin(ticks[j]))), sf);
           }
         // показание стрелкой
           double a=(180+pval*1.8)*0.01745329251994329509;
           // Same needle shape as the round dial, with the tip on the 180..360 sweep.
           double b=(90+pval*1.8)*0.01745329251994329509;
           double c=(270+pval*1.8)*0.01745329251994329509;
           int hm=5;
           Point p1=new Point((int)(width/2+hm*Math.Cos(b)),(int)(height/2+hm*Math.Sin(b)));
           Point p2=new Point((int)(width/2+q*Math.Cos(a)),(int)(height/2+p*Math.Sin(a)));
           Point p3=new Point((int)(width/2+hm*Math.Cos(c)),(int)(height/2+hm*Math.Sin(c)));
           Point p4=new Point((int)(width/2-2*hm*Math.Cos(a)),(int)(height/2-2*hm*Math.Sin(a)));
           GraphicsPath gp=new GraphicsPath();
           gp.AddLine(p1,p2);
           gp.AddLine(p2,p3);
           gp.AddLine(p3,p4);
           g.FillPath(Brushes.Black, gp);
        }
   }
}
