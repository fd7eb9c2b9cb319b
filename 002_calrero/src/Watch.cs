namespace calrero
{
	public class Watch : WeifenLuo.WinFormsUI.DockContent
	{
	}
}
