using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using calrero;
using Channels;
using Xunit;

public class ChannelsTests
{
	static HMIPanel NewScreen()
	{
		HMIPanel screen = new HMIPanel(new Form());
		screen.Panel = new Panel();
		screen.Interface = new NetAccessServ();
		return screen;
	}

	[Fact]
	public void ScreenRecreatesItsElementsShowsPlcBitAndClickTogglesIt()
	{
		HMIPanel editor = NewScreen();
		DBase lamp = new DBase(editor, false);
		lamp.Address = "4010";
		lamp.TextTrue = "ВКЛ";
		lamp.TextFalse = "ВЫКЛ";
		lamp.Enabled = true;
		ArrayList records = new ArrayList();
		records.Add(((IBase)new FBase(editor, false)).SerializeObject());
		records.Add(((IBase)lamp).SerializeObject());

		HMIPanel screen = NewScreen();
		screen.SetSerializableObject(records);
		NetPlc.SetBit(2056, true);
		screen.ShowControls();
		UControl uc = null;
		foreach(Control c in screen.Panel.Controls)
			if(c.Visible && c is UControl)
				uc = (UControl)c;
		Assert.Equal("ВКЛ", uc.Text);

		typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(uc, new object[] { System.EventArgs.Empty });
		Assert.False(NetPlc.GetBit(2056));
		screen.ShowControls();
		Assert.Equal("ВЫКЛ", uc.Text);
	}

	[Fact]
	public void DeviceScalesBothWaysAndReportsLeavingTheNormalZone()
	{
		Device d = new Device();
		d.AppMin = 0;
		d.AppMax = 1000;
		d.PhyMin = -50;
		d.PhyMax = 50;
		d.PercentScale = new double[] { 0, 10, 90, 100 };
		Assert.Equal(0.0, d.AppToPhy(500), 6);
		Assert.Equal(0.5, d.NormalizedValue(), 6);
		Assert.Equal(750, d.PhyToApp(25));
		Assert.False(d.CheckScale(0));
		Assert.Equal("", d.ScaleMessage());
		Assert.True(d.CheckScale(49));
		Assert.Equal("выше нормы", d.ScaleMessage());
		Assert.True(d.CheckScale(-49));
		Assert.Equal("ниже нормы", d.ScaleMessage());
	}
}
