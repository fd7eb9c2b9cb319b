namespace calrero
{
	public class Findrep : System.Windows.Forms.Form
	{
	}
}
