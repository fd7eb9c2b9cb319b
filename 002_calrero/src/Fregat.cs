namespace calrero
{
	public class Fregat : Telsadex
	{
	}
}
