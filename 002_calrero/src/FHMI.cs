namespace calrero
{
	// HMI screens of the project; ProjectExplorer makes one per project.
	public class FHMI
	{
		private ProjectExplorer project;

		public FHMI(ProjectExplorer pe)
		{
			project=pe;
		}
	}
}
