namespace calrero
{
	public class DataGridRowHeightSetter
	{
	}
}
