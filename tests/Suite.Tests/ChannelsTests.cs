/*
 * Exercises HMI screen elements and measuring devices without the IDE. Elements are serialized
 * from one screen and recreated on another, and PLC bits are set and read through NetPlc directly.
 * An element's address is an octal string, so "4010" is bit 4 * 512 + 1 * 8 = 2056, the number
 * passed to SetBit. MeasuringDevices keeps static tables, and each test that uses them calls
 * CreateData first.
 */
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using calrero;
using Channels;
using Xunit;

public class ChannelsTests
{
	/// <summary>
	/// Each screen gets its own form, panel and NetAccessServ interface; ShowControls places the
	/// elements on that panel.
	/// </summary>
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
		// The FBase record goes first; the recreated element list keeps this order, as the sync
		// test's index 1 shows.
		records.Add(((IBase)new FBase(editor, false)).SerializeObject());
		records.Add(((IBase)lamp).SerializeObject());

		HMIPanel screen = NewScreen();
		screen.SetSerializableObject(records);
		NetPlc.SetBit(2056, true);
		screen.ShowControls();
		UControl uc = null;
		// The last visible UControl on the panel is taken as the lamp's control.
		foreach(Control c in screen.Panel.Controls)
			if(c.Visible && c is UControl)
				uc = (UControl)c;
		Assert.Equal("ВКЛ", uc.Text);

		// OnClick is protected, so it is called by reflection to run the click handling a mouse
		// click would.
		typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(uc, new object[] { System.EventArgs.Empty });
		Assert.False(NetPlc.GetBit(2056));
		// The text follows the bit only after ShowControls refreshes it.
		screen.ShowControls();
		Assert.Equal("ВЫКЛ", uc.Text);
	}

	[Fact]
	public void TimeElementKeepsItsSyncAddressThroughSaveAndLoad()
	{
		HMIPanel editor = NewScreen();
		TBase clock = new TBase(editor, false);
		clock.SyncType = "20";
		ArrayList records = new ArrayList();
		records.Add(((IBase)new FBase(editor, false)).SerializeObject());
		records.Add(((IBase)clock).SerializeObject());
		HMIPanel screen = NewScreen();
		screen.SetSerializableObject(records);
		// Index 1, because the FBase element sits at index 0.
		Assert.Equal("20", ((TBase)((ArrayList)TrayHost.Field(screen, "elements"))[1]).SyncType);
	}

	[Fact]
	public void TimeElementOfSyncTypeOneTimesTheBitsOnePhase()
	{
		TBase clock = new TBase(NewScreen(), false);
		clock.Address = "4030";
		// Octal 4030 is bit 2072.
		NetPlc.SetBit(2072, true);
		clock.Syncro = "1";
		// Only the end of the text is checked: two digits followed by " - ".
		Assert.Matches(@"\d\d - $", clock.cObject.Text);
	}

	[Fact]
	public void ControlWritesItsReportWhenItsBitReachesTheReportLevel()
	{
		string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N"));
		System.IO.Directory.CreateDirectory(dir);
		System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "template.xls"), "шаблон");
		HMIPanel screen = NewScreen();
		DContr valve = new DContr(screen, false);
		valve.Address = "4020";
		valve.EnaAddress = "4021";
		valve.ReportLevel = true;
		valve.ReportTemplateFile = System.IO.Path.Combine(dir, "template.xls");
		valve.ReportOutputFile = System.IO.Path.Combine(dir, "report_*.xls");
		// Octal 4020 and 4021 are bits 2064 and 2065; the report bit starts false while the enable
		// bit is on.
		NetPlc.SetBit(2064, false);
		NetPlc.SetBit(2065, true);
		valve.ShowControl();
		// No report while the bit is below ReportLevel.
		Assert.Empty(System.IO.Directory.GetFiles(dir, "report_*"));
		NetPlc.SetBit(2064, true);
		valve.ShowControl();
		// The element fills in the '*' of the output name, and the file holds the template's text,
		// so the template was copied.
		string[] reports = System.IO.Directory.GetFiles(dir, "report_*.xls");
		Assert.Single(reports);
		Assert.Equal("шаблон", System.IO.File.ReadAllText(reports[0]));
		System.IO.Directory.Delete(dir, true);
	}

	[Fact]
	public void JournalTakesFewerFiltersThanItHasGroups()
	{
		MeasuringDevices.CreateData();
		MeasuringDevices.Groups.Rows.Add(1, "Насосы");
		MeasuringDevices.Groups.Rows.Add(2, "Котлы");
		MBase journal = new MBase(NewScreen(), false);
		// One filter for two groups; the first button shows that filter's name.
		journal.Filters = new string[] { "Котлы" };
		Assert.Equal("Котлы", ((Button[])TrayHost.Field(journal, "tbs"))[0].Text);
	}

	[Fact]
	public void JournalIsNotPrintedWhenThePageSetupIsCancelled()
	{
		MeasuringDevices.CreateData();
		MBase journal = new MBase(NewScreen(), false);
		Timer t = new Timer();
		t.Interval = 100;
		// Clicks Cancel on any visible modal form that has such a button, which closes the page
		// setup PrintMessages opens.
		t.Tick += delegate
		{
			foreach(Form f in new System.Collections.Generic.List<Form>(TrayHost.OpenForms()))
				if(f.Visible && f.Modal && TrayHost.ButtonOf(f, "Cancel") != null)
					TrayHost.ButtonOf(f, "Cancel").PerformClick();
		};
		t.Start();
		try
		{
			TrayHost.Call(journal, "PrintMessages");
		}
		finally
		{
			t.Dispose();
		}
		// No page was counted, so nothing was printed.
		Assert.Equal(0, (int)TrayHost.Field(journal, "pagenumber"));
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
		// The application range 0..1000 maps onto -50..50: 500 is the middle and gives 0, and 25
		// maps back to (25 + 50) / 100 * 1000 = 750.
		Assert.Equal(0.0, d.AppToPhy(500), 6);
		Assert.Equal(0.5, d.NormalizedValue(), 6);
		Assert.Equal(750, d.PhyToApp(25));
		// With PercentScale 0, 10, 90, 100, a value of 0 lies at 50 % and counts as normal, while
		// 49 at 99 % and -49 at 1 % do not; CheckScale is true outside the zone and ScaleMessage
		// names the side.
		Assert.False(d.CheckScale(0));
		Assert.Equal("", d.ScaleMessage());
		Assert.True(d.CheckScale(49));
		Assert.Equal("выше нормы", d.ScaleMessage());
		Assert.True(d.CheckScale(-49));
		Assert.Equal("ниже нормы", d.ScaleMessage());
	}

	[Fact]
	public void DeviceRangeTextEditedInThePropertyGridIsReadBack()
	{
		System.ComponentModel.TypeConverter c = System.ComponentModel.TypeDescriptor.GetConverter(typeof(Device));
		Device d = new Device();
		d.PhyMin = -5;
		d.PhyMax = 50.5;
		// The range goes through the converter's string form and back, as the property grid edits
		// it; a negative minimum and a fractional maximum both survive.
		Device back = (Device)c.ConvertFrom(c.ConvertToString(d));
		Assert.Equal(-5, back.PhyMin);
		Assert.Equal(50.5, back.PhyMax);
	}
}
