namespace calrero
{
	public class ProjectSettings
	{
	}
}
