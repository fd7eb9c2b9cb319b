namespace calrero
{
	public class LadToStl
	{
	}
}
