using System;
using System.Windows.Forms;

using System.ComponentModel;
namespace Channels
{
    /// <summary>
    /// Класс дискретного управляющего параметра
    /// </summary>
    public class DContr: DCBase, IBase 
    {
        /// <summary>
        /// Закрытый адрес управляющего сигнала разрешения 
        /// </summary>
        protected int _addrc=8*0x80;  // адрес разрешения
        /// <summary>
        /// Закрытый уровень управляющего сигнала разрешения 
        /// </summary>
        protected bool _enalevel=true;   // уровень разрешения
        /// <summary>
        /// Закрытая переменная, содержащая путь к файлу шаблона
        /// </summary>
        protected string _pathr="";  // Путь к файлу шаблона отчета
        /// <summary>
        /// Закрытая переменная содержащая  путь к файлу вывода отчета в формате *Excel*
        /// </summary>
        protected string _patho="";  // Путь к выходному файлу отчета
        protected bool _prtval=false;  // уровень управляющего сигнала для отчета
        ///<inheritdoc/>
        public object[] SerializeObject()
        { object []so =  base.SerializeObject();
        so[30]=_addrc;so[31]=_enalevel; so[32]=_pathr; so[33]=_patho;so[34]=_prtval;
        return so; 
        }
        ///<inheritdoc/>
        public void DeserializeObject(object[] so)
        {
            base.DeserializeObject(so);
            try{ _addrc = (int)so[30];_enalevel=(bool)so[31]; }
            catch  {}
            try{ _pathr = (string)so[32];_patho=(string)so[33]; _prtval = (bool)so[34];}
            catch { }
        }
        ///<inheritdoc/>
        public override void ShowControl()
        {
            bool enaval=form.Interface.GetBit(_addrc);
            if(enaval==_enalevel)Enabled=true;  // обработка интерфейса
            else Enabled=false;              // анализ условия

            bool oldval=this.AppValue;
            base.ShowControl();
            if(_pathr!="" && oldval!=AppValue)
            {
                if(AppValue==_prtval)form.Report(_pathr,_patho);
            }
         }
        /// <summary>
        /// конструктор
        /// </summary>
        /// <param name="f">родитель</param>
        /// <param name="show">флаг запрета отображения</param>
		public DContr(HMIPanel f,bool show): base (f,show)
        { // переопределенные параметры
            _type="DContr";
            _name="DContr_"+panel.Controls.Count.ToString();
        }
        #region properties
        /// <summary>
        ///  EnaAddress
        /// </summary>
        [Category("Base.2E"),
         Description("Адрес сигнала разрешения (8)")
         ]
         public  string EnaAddress
        { 
            get{return Convert.ToString( _addrc,8); }
            set { _addrc=Convert.ToInt32(value,8); }
        }
        /// <summary>
        ///EnaLevel
        /// </summary>
        [Category("Base.2E"),
         Description("Разрешающий уровень 0-'false', 1-'true'")
         ]
        public  bool EnaLevel
        { 
            get{return _enalevel; }
            set { _enalevel=value; }
        }
        /// <summary>
        ///ReportTemplateFile
        /// </summary>
		[Description("Файл шаблона отчета")
		]
        [Category("Base.2E")]
        public  string ReportTemplateFile
        { 
            get{return _pathr; }
            set { _pathr=value; }
        }
        /// <summary>
        ///ReportOutputFile
        /// </summary>
        [Category("Base.2E"),
         Description("Файл отчета. Звездочка заменяется на дату-время")
         ]
        public  string ReportOutputFile
        { 
            get{return _patho; }
            set { _patho=value; }
        }
        /// <summary>
        ///ReportLevel
        /// </summary>
        [Category("Base.2E"),
         Description("Уровень управляющего сигнала для запуска отчета: 0-'false', 1-'true'")
         ]
        public  bool ReportLevel
        { 
            get{return _prtval; }
            set { _prtval=value; }
        }
        #endregion
    }
}
