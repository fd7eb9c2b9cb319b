using System;
using System.Windows.Forms;
using System.Drawing;
namespace Channels
{
	/// <summary>
	/// Базовый класс для всех элементов
	/// </summary>
    public class CBase : IBase
    {
        protected UControl uc;
        protected System.Windows.Forms.Panel panel;
        protected HMIPanel form;
        protected string _type;
        protected int _page;
        protected int _appval;
        protected bool _enabled;
        protected bool _error;
        protected string _name;

        #region CBase: Интерфейс IBase

        /// <summary>
        /// Объект - фйи по данному адресу
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public UControl cObject
        {
            get { return uc; }
        }

        /// <summary>
        /// Тип
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string cType
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Имя
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string cName
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Положение объекта
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public System.Drawing.Point cLocation
        {
            get { return uc.Location; }
            set { uc.Location = value; }
        }

        /// <summary>
        /// Размер объекта
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public System.Drawing.Size cSize
        {
            get { return uc.Size; }
            set { uc.Size = value; }
        }

        /// <summary>
        /// Перевод объекта в массив объектов
        /// </summary>
        /// <returns></returns>
        public object[] SerializeObject()
        {
            object[] so = new object[128];

            so[0] = _type;
            so[1] = _page;
            so[2] = _appval;
            so[3] = _enabled;
            so[4] = _error;
            so[5] = _name;
            so[21] = uc.Location;
            so[22] = uc.Size;
            so[23] = uc.Text;
            so[24] = uc.ForeColor;
            so[25] = uc.BackColor;
            so[26] = uc.Font;
            so[27] = uc.BorderStyle;
            so[28] = uc.ImageAlign;
            so[29] = uc.TextAlign;
            try
            {
                so[20] = uc.ImageIndex; // индекс картинки в массиве картинок
            }
            finally
            {
                
            }
            return so;
        }
        
        /// <summary>
        /// Формирование объекта из массива объектов
        /// </summary>
        /// <param name="so"></param>
        public void DeserializeObject(object[] so)
        {
            uc.SetImageList(form.ImageList);
            _type = (string)so[0];
            _page = (int)so[1];
            _appval = (int)so[2];
            _enabled = (bool)so[3];
            _error = (bool)so[4];
            _name = (string)so[5];

            try{uc.ImageIndex = (int)so[20];}catch{}
            uc.Location = (Point)so[21];
            uc.Size = (Size)so[22];
            uc.Text = (string)so[23];
            uc.ForeColor = (Color)so[24];
            uc.BackColor = (Color)so[25];
            uc.Font = (Font)so[26];
            uc.BorderStyle = (BorderStyle)so[27];
            uc.ImageAlign = (ContentAlignment) so[28];
            uc.TextAlign = (ContentAlignment) so[29];
        }

        /// <summary>
        /// Установка параметров объекта
        /// </summary>
        public void ShowProperty()
        {
           form.PropertyGrid.SelectedObject = this;
        }

        /// <summary>
        /// Показ в режиме исполнения
        /// </summary>
        public virtual void ShowControl()
        {
        }
        
        /// <summary>
        /// Анимация в режиме исполнения
        /// </summary>
        public virtual void AnimateControl()
        {
        }
        
        /// <summary>
        /// Обработка щелчка мыши
        /// </summary>
        public virtual void ClickControl()
        {
        }
        
        /// <summary>
        /// Абстрактный визуализируемый объект
        /// </summary>
        /// <returns>Значение</returns>
        public int Value()
        {
            return _appval;
        }
        #endregion                   
        
        #region CBase: Интерфейс IRecord
        /// <summary>
        /// Запуск на обновление для объектов, подлежащих регистрации
        /// </summary>
        public virtual int Sync()
        {
            return -1;
        }
        #endregion 		
        
        #region CBase: Конструктор объекта
        
        /// <summary>
        /// Конструктор объекта
        /// </summary>
        /// <param name="f">Форма</param>
        /// <param name="show">Показывать в режиме конструирования</param>
        public CBase(HMIPanel f, bool show)
        {
            form = f;
            panel = form.Panel;
			_appval = 0;
			_page = 0;
			_type = "CBase";
			_name = "CBase_" + panel.Controls.Count.ToString();
			_enabled = false;
            uc = new UControl(f, this);
			this.uc.Visible = true;
        }
        #endregion
        #region CBase: Свойства
        /// <summary>
        /// Параметры объекта в режиме конструирования: Элемент
        /// </summary>
        public UControl UObject
        {
            // Установка и считывание элемента взможно только в программе
            get { return uc; }
        }
        /// <summary>
        /// Параметры объекта в режиме конструирования: Тип
        /// </summary>
        [System.ComponentModel.Description("Тип")]
        [System.ComponentModel.Category("Base.1")]
        public string Type
        {
            get { return _type; }
        }
		/// <summary>
		/// Параметры объекта в режиме конструирования: Имя
		/// </summary>
        [System.ComponentModel.Category("Base.1")]
        [System.ComponentModel.Description("Имя")]
        public string Name
        {
			get{return _name;}
			set{_name = value;}
        }
		/// <summary>
		/// Параметры объекта в режиме конструирования: Значение
		/// </summary>
		/// 
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Description("Значение")]
        [System.ComponentModel.Category("Base.1")]
        public int AppValue
		{
			get{ return _appval;}
			set{_appval = value;}				
		}
        /// <summary>
        /// Параметры объекта в режиме конструирования: Управление
        /// </summary>
        [System.ComponentModel.Description("Управление")]
        [System.ComponentModel.Category("Base.1")]
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
        /// <summary>
        /// Параметры объекта в режиме конструирования: Ошибка
        /// </summary>
        [System.ComponentModel.Category("Base.1")]
        [System.ComponentModel.Description("Ошибка")]
        public bool Error
        {
            get { return _error; }
            set { _error = value; }
        }
        #endregion
    }
}
