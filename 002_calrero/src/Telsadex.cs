namespace calrero
{
	public class Telsadex : System.Windows.Forms.Form
	{
	}
}
