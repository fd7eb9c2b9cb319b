/*
 * Provides an editable value window: a text box docked at the bottom of the control sends what the
 * operator types to the connection interface at the element's address. BYTE and WORD values pass
 * through the Device's PhyToApp conversion before the write, while TEXT only mirrors the text into
 * the caption. The data type and device settings occupy slots 10 and 11 of the array built through
 * RBase and CBase.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Channels
{
	public class AWBase: RBase, IBase
	{
        #region AWBase: Интерфейс окна вывода значения **********************************************

        #region AWBase: Интерфейс метода Serializable
        /// <summary>
        /// The device is nested as its own array in slot 11.
        /// </summary>
        public new object[] SerializeObject()
        {
            object[] so = base.SerializeObject();
            so[10] = _datatype;
            so[11] = _device.SerializeObject();
            return so;
        }

        /// <summary>
        /// Own slots are read before the base chain, and a missing or mistyped value skips the rest
        /// of the try. ChangeParameters runs last so the text box takes the border and back color
        /// the base has just restored.
        /// </summary>
        public new void DeserializeObject(object[] so)
        {
            try
            {
                _datatype = (string)so[10];
                _device.DeserializeObject((object[])so[11]);
            }
            catch
            {
            }
            base.DeserializeObject(so);
            ChangeParameters();
        
        }
        #endregion

        #region AWBase: Интерфейс IBase

        /// <summary>
        /// Only grows the height, to at least the text box height plus 8: a 20-pixel control with a
        /// 23-pixel box becomes 31.
        /// </summary>
        public override void ShowControl()
        {
            uc.Size = new System.Drawing.Size(uc.Width,
                Math.Max(uc.Height,textbox.Height+8));
            uc.Refresh();
        }
        #endregion

        #endregion
        #region AWBase: Методы
        protected string _datatype ="WORD";
        private TextBox textbox;

        protected Device _device;

        public AWBase(HMIPanel f, bool show)
            : base(f, show)
        {
            textbox = new TextBox();
            _device = new Device();
            _type = "AWBase";
            _name = "AWBase_" + panel.Controls.Count.ToString();
            uc.Controls.Add(textbox);
            textbox.Dock= DockStyle.Bottom;
            textbox.TextAlign = HorizontalAlignment.Center;
            textbox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textbox_KeyUp);
        
        }
        private void ChangeParameters()
		{
            textbox.BorderStyle = uc.BorderStyle;
            textbox.BackColor = uc.BackColor;
            uc.Size = new System.Drawing.Size(uc.Width,
                Math.Max(uc.Height, textbox.Height + 8));
        }
        #endregion

        #region AWBase: Свойства

        [Category("Base.2A.Тип данных")]
        [Description("Тип данных")]
        [TypeConverter(typeof(DataTypeConverter))]
        public string DataType
		{
			get{return _datatype;}
			set
			{
				_datatype = value;
                ChangeParameters();
                ShowControl();
			}
        }

        [Category("Base.2A")]
        [Description("Тип датчика или преобразователя ")]
        public Device Device
        {
            get { return _device; }
            set { _device = value; }
        }
        #endregion

        #region AWBase: ***** События *****
        private void uc_Paint(object sender, PaintEventArgs e)
        {
            this.uc.Size = new System.Drawing.Size(uc.Width,
                Math.Max(uc.Height, textbox.Height + 8));
        }
        #endregion

        #region AWBase: Тип данных в окне вывода значения. *****

        internal class DataTypeConverter : StringConverter
		{
			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{return true;}
            public override StandardValuesCollection
				GetStandardValues(ITypeDescriptorContext context)
			{
                // The list is not marked exclusive, so the grid also accepts other strings; KeyUp
                // parses those on Enter but writes nothing.
                string[] Datatypes = { "BYTE", "WORD","TEXT"};
				return new StandardValuesCollection(Datatypes);
			}
		}
		#endregion

        

        /// <summary>
        /// TEXT mirrors every key release into the caption. Other types act only on Enter: the text
        /// is parsed as a double in the current culture, converted by the device and written to
        /// _addr. Any exception is shown in a message box and nothing is written.
        /// </summary>
        private void textbox_KeyUp(object sender, KeyEventArgs e)
        {
            if (_datatype == "TEXT")
            {uc.Text = textbox.Text;return;}

            if (e.KeyCode == Keys.Return) 
            {
               try
               {
                   double k = Convert.ToDouble(textbox.Text);
                   int v = _device.PhyToApp(k);
                   if (_datatype == "WORD")
                       form.Interface.SetWord(_addr, v);
                   if (_datatype == "BYTE")
                       form.Interface.SetByte(_addr, v);
               }
               catch (Exception ex)
               {
                   MessageBox.Show(ex.Message, "Значение не записано");
               }
            
            }

        }

        
    }
}
