using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace calrero
{
	/// <summary>
	/// Главное окно под именем Fregat (все члены - в Telsadex) и точка входа программы.
	/// </summary>
	public class Fregat : Telsadex
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new Fregat());
		}
	}

	/// <summary>
	/// Настройки программы (fgtsettings); хранятся в config/Fregat.config рядом с программой.
	/// </summary>
	public class FregatSettings
	{
		private string autoserve = "Нет";
		private string autoread = "Нет";

		[Category("Фрегат"), Description("Версия программы; проекты другой версии преобразуются при открытии.")]
		public string ФрегатВерсия
		{
			get { return "1.0"; }
		}

		[Category("Связь с ПЛК"), Description("Да - запускать сервер Фрегат вместе с программой; соединение с узлом local работает со встроенным симулятором."), TypeConverter(typeof(YesNoConverter))]
		public string Autoserve
		{
			get { return autoserve; }
			set { autoserve = value; }
		}

		[Category("Связь с ПЛК"), Description("Да - при установке связи читать программу из ПЛК."), TypeConverter(typeof(YesNoConverter))]
		public string Autoread
		{
			get { return autoread; }
			set { autoread = value; }
		}

		public object[] SerializeObject()
		{
			return new object[] { autoserve, autoread };
		}

		public void DeserializeObject(object[] so)
		{
			autoserve = (string)so[0];
			autoread = (string)so[1];
		}
	}
}
