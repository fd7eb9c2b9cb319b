namespace calrero
{
	public class FuncChoose : System.Windows.Forms.Form
	{
	}
}
