namespace calrero
{
	public class ServiceGrid : WeifenLuo.WinFormsUI.DockContent
	{
	}
}
