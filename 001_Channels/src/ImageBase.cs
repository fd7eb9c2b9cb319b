/*
 * Image control that stores its picture in slot 30 of the base class's serialized object array.
 * SerializeObject writes it there and DeserializeObject reads it back with a cast.
 */
using System.Drawing;

namespace Channels
{
	/// <summary>
	/// Summary description for ImageBase.
	/// </summary>
	public class ImageBase : Channels.CBase, IBase
	{
		public object [] SerializeObject()
		{
			object [] o = base.SerializeObject();
			o[30] = uc.Image;
			return o;
		}
		public void DeserializeObject(object [] so)
		{
			base.DeserializeObject(so);
			uc.Image = (Image)so[30];
		}
		public ImageBase(HMIPanel f, bool show) : base(f, show)
		{
			this._type = "ImageBase";
			this._name = "ImageBase_" + panel.Controls.Count.ToString();
		}
	}
}
