/*
 * Serves as the figure that holds the whole page: it maps location, size, colors and caption onto
 * the HMIPanel's panel rather than onto its own hidden UControl. Besides the panel's appearance,
 * its serialized array carries settings held by the form: the image list's stream and image size
 * and the grid spacing, so loading it restores these for the form as a whole. Loading also sets
 * the form caption from the panel's Tag. It shows no value: the poll and animation methods are
 * empty and Value returns 0.
 */
using System.Windows.Forms;
using System.Drawing;
namespace Channels
{
	/// <summary>
	/// Базовый класс для всех фигур
	/// </summary>
	public class FBase:IBase
	{
        protected UControl uc;
        protected Panel panel;
        protected HMIPanel form;
        protected string _type;
        protected int _page;
        protected int _appval;
        protected bool _enabled;
        protected bool _error;
        protected string _name;

        #region FBase: Тривиальные свойства **************************
        /// <summary>
        /// Объект - фйи по данному адресу
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string cType
        {
            get { return _type; }
            set { _type = value; }
        }
        public string cName
        {
            get { return _name; }
            set { _name = value; }
        }
        public System.Drawing.Point cLocation
        {
            // Unlike CBase, location and size read and move the panel itself.
            get { return panel.Location; }
            set { panel.Location = value; }
        }
        public System.Drawing.Size cSize
        {
            get { return panel.Size; }
            set { panel.Size = value; }
        }
        /// <summary>
        /// Объект - риса в UControl по данному адресу
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public UControl cObject
        {
            get { return uc; }
        }
        public System.Windows.Forms.Panel Panel
        {
            get { return panel;}
            set { panel = value; }
        }
        #endregion ***************************** Тривиальные свойства

        #region Serializable

        /// <summary>
        /// Slots 0–5 match the CBase layout; slots 20–32 hold the panel and form values, including
        /// the image list itself in slot 28.
        /// </summary>
        public object[] SerializeObject()
        {
            object[] so = new object[128];
            so[0] = _type;
            so[1] = _page;
            so[2] = _appval;
            so[3] = _enabled;
            so[4] = _error;
            so[5] = _name;
            so[20] = panel.BackgroundImage;
            so[21] = panel.Location;
            so[22] = panel.Size ;
            so[23] = (string) panel.Tag;
            so[24] = panel.ForeColor;
            so[25] = panel.BackColor;
            so[26] = panel.Font;
            so[27] = panel.BorderStyle;
            // Storing the image list stream lets the images travel inside the page's array; on
            // load it is applied after the image size.
            so[28] = form.ImageList.ImageStream;
            so[29] = panel.Dock;
            so[30] = form.ImageList.ImageSize;
            so[31] = form.gridX;
            so[32] = form.gridY;
            return so;
        }
        
        public void DeserializeObject(object[] so)
        {
            _type = (string) so[0];
            _page = (int)so[1];
            _appval = (int)so[2];
            _enabled = (bool)so[3];
            _error = (bool)so[4];
            _name = (string)so[5];
            
            // Each value that older arrays may lack is restored in its own try, so a missing slot
            // keeps the current value instead of stopping the load.
            try
            {
                panel.BackgroundImage = (Image)so[20];
            }
            catch { }
            panel.Location = (Point)so[21];
            panel.Size = (Size)so[22];
            panel.Tag = (string)so[23];
            panel.ForeColor = (Color)so[24];
            panel.BackColor = (Color)so[25];
            panel.Font = (Font) so[26];
            panel.BorderStyle = (BorderStyle) so[27];
            // Для совместимости со списком, в которых нет значения Dock
            try {panel.Dock = (DockStyle) so[29];}
            catch{panel.Dock = DockStyle.Fill;}
            // Для совместимости со списком, в которых нет значения размерров рисунков
            try {form.ImageList.ImageSize = 
            (System.Drawing.Size) so[30]; }catch{}

            try
            {
             form.ImageList.ImageStream = (ImageListStreamer)so[28];
             }catch{}
            try
            {
                form.gridX = (int)so[31];
                form.gridY = (int)so[32];
            }
            catch { }
            // An empty Tag gives the caption "HMI"; any other text is used as is.
            string s = (string) panel.Tag;
            if(s=="") s="HMI";
            form.CaptionText = s;
        }
        #endregion SerializeObject *************** Serializable

        #region FBase: Свойства класса 1.Интерфейс IBase *******************************************
        
        /// <summary>
        /// Установка параметров объекта
        /// </summary>
        public void ShowProperty()
        {
            // Outside design mode a click on the page leaves the property grid unchanged.
            if(form.DesignMode)
            form.PropertyGrid.SelectedObject = this;
        }

        /// <summary>
        /// Показ в режиме исполнения
        /// </summary>
        public void ShowControl()
        {
        }
        
        /// <summary>
        /// Анимация в режиме исполнения
        /// </summary>
        public void AnimateControl()
        {
        }

        /// <summary>
        /// Обработка щелчка мыши
        /// </summary>
        public virtual void ClickControl()
        {
        }

        /// <summary>
        /// Абстрактный визуализируемый объект - для фигуры возвращается 0
        /// </summary>
        /// <returns>Значение</returns>
        public int Value()
        {
            return 0;
        }
        #endregion ***************************** Свойства класса 1.Интерфейс IBase
        #region 3.FBase: Свойства класса IRecord *****************************************
        /// <summary>
        /// Запуск на обновление для объектов, подлежащих регистрации
        /// </summary>
        public virtual int Sync()
        {
            return -1;
        }
        #endregion

        #region FBase:*********************************** Конструктор

        /// <summary>
        /// The name is fixed as FBase_0 and the UControl stays hidden; the panel is the same
        /// form.Panel that other elements take in their constructors.
        /// </summary>
        public FBase(HMIPanel f, bool show)
        {
            form = f;
            panel = form.Panel;
            _type = "FBase";
            _name = "FBase_0";
            _enabled = false;
            uc = new UControl(f,this);
            uc.SetImageList(form.ImageList);
            uc.Visible = false;
        }
        #endregion
        #region FBase: ************************************ Управление рисованием
        /// <summary>
        /// Draws every image of the form's list in a row of 50 by 25 cells at y = 200, with image i
        /// starting at x = i * 50; the fourth image (i = 3) goes to x = 150.
        /// </summary>
        private void panel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            Graphics grfx = e.Graphics;
            for (int i = 0; i < form.ImageList.Images.Count; i++)
            {
                form.ImageList.Draw(grfx,
                    i * 50, 200, 50, 25, i);
            }
        }
        #endregion
    }
}
