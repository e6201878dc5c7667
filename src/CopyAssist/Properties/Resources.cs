namespace CopyAssist.Properties
{
	/// <summary>
	/// The program's resources (Resources.resx): its name.
	/// </summary>
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
					resourceMan = new global::System.Resources.ResourceManager("CopyAssist.Properties.Resources", typeof(Resources).Assembly);
				return resourceMan;
			}
		}

		internal static string AppName
		{
			get { return ResourceManager.GetString("AppName"); }
		}
	}
}
