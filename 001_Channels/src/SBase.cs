/*
 * Adds an enable-bit address to the base control, stored in serialized slot 15 and edited as octal
 * text; each refresh reads that bit to set enabled state before the base draws.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace Channels
{
	public class SBase : SABase, IBase
	{
		
		protected int _ain;

		public override object[] SerializeObject()
		{
			object[] so = base.SerializeObject();
			so[15] = _ain;
			return so;
		}

		public override void DeserializeObject(object[] so)
		{
			try
			{
				// A missing or non-int slot leaves the address unchanged.
				_ain = (int)so[15];
			}
			catch
			{
			}
			base.DeserializeObject(so);
		}

		[Category("Base.2 Connection"), Description("Адрес ячейки разрешения работы (8)")]
		public string Ainput
		{
			get
			{
				return Convert.ToString(_ain,8);
			}
			set
			{
				// "17" becomes 15; non-octal text throws.
				_ain = Convert.ToInt32(value,8);
				
			}
		}


		public SBase(HMIPanel f, bool show) : base(f,show)
		{
			
		}

		public override void ShowControl()
		{
			// Set before the base call so it sees the state.
			_enabled = form.Interface.GetBit(_ain);
			base.ShowControl();
		}
	}
}
