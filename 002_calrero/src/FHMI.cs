namespace calrero
{
	public class FHMI
	{
	}
}
