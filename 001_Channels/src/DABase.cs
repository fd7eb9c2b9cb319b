/*
 * Shows a two-bit status as text and as a cycling image. ShowControl enables the control from the
 * bit at _addrc and reads the bit pair at _addr. AnimateControl then steps the image index in the
 * direction those bits select.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace Channels
{
	#region DABase
	public class DABase : Channels.DContr, IBase
	{
		protected ImageList _imageList1;
		protected int appval0 = -1;
		protected int appval1 = -1;

		public object[] SerializeObject()
		{
			uc.ImageIndex = _imageidx_0;
			return base.SerializeObject();
		}

		public void DeserializeObject(object[] so)
		{
			base.DeserializeObject(so);
			uc.ImageIndex = 0;
			_imageList1 = uc.ImageList;
		}
		public override void ShowControl()
		{
			// The control is enabled only when the bit at _addrc equals _enalevel, and
			// AnimateControl checks Enabled afterwards.
			bool EN = form.Interface.GetBit(_addrc);
			if(EN == _enalevel)
				this.Enabled = true;
			else 
				this.Enabled = false;
			if(!SyncTime())
				return;
			appval0 = form.Interface.GetBit(_addr    ) ? 1 : 0;
			appval1 = form.Interface.GetBit(_addr + 1) ? 1 : 0;
			// The bit at _addr takes precedence when both bits are set, so _text_1 appears only
			// for the pattern 0,1.
			if(appval0 == 0 && appval1 == 0)
			{
				uc.Text = "";
			}
			else if(appval0 == 1)
			{
				uc.Text = _text_0;
			}
			else
			{
				uc.Text = _text_1;
			}
		}

		public override void AnimateControl()
		{
			int blink = 0;
			int idx = 0;

			if(!this.Enabled)
			{
				uc.ImageIndex = 0;
				return;
			}
			if(appval0 != 0 || appval1 != 0 )
				if(appval0 == 1 )
					blink = 1;
				else	
					blink = -1;
			try
			{
				// Frame 0 is reserved for the disabled state, so frames wrap inside 1..Count-1.
				// With 5 images, 4+1 gives 5 % 5 = 0, which is raised to 1, and 1-1 gives 0, which
				// is replaced by 4.
				idx = uc.ImageIndex + blink;
				if(idx < 1) 
					idx = _imageList1.Images.Count - 1;
				idx %= _imageList1.Images.Count;
				if(idx < 1)
					idx = 1;
			}
			catch{}
			uc.ImageIndex = idx;
		}

		public override void ClickControl()
		{
		}

		public DABase(HMIPanel f, bool show) : base(f, show)
		{
			this._appval = -1;
			this._page = 0;
			this._type = "DABase";
			this._name = "DABase_" + panel.Controls.Count.ToString();
			this._imageList1 = new ImageList();
			this._imageList1.ImageSize = new Size(32,32);
		}
		[Category("Base.2D")]
		[Description("Список изображений")]
		public ImageList ImageList
		{
			get
			{
				return _imageList1;
			}
			set
			{
				_imageList1 = value;
			}
		}
	}
	#endregion
}
