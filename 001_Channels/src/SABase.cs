using System;

namespace Channels
{
	/// <summary>
	/// Базовый класс для элементов с разрешением работы: показ слова по адресу, недоступен без разрешения
	/// </summary>
	public class SABase : RBase, IBase
	{
		public new virtual object[] SerializeObject()
		{
			return base.SerializeObject();
		}

		public new virtual void DeserializeObject(object[] so)
		{
			base.DeserializeObject(so);
		}

		public override void ShowControl()
		{
			uc.Enabled = _enabled;
			if(!SyncTime())
				return;
			_appval = form.Interface.GetWord(_addr);
			uc.Text = _appval.ToString();
		}

		public SABase(HMIPanel f, bool show) : base(f, show)
		{
			_type = GetType().Name;
			_name = _type + "_" + panel.Controls.Count.ToString();
		}
	}
}
