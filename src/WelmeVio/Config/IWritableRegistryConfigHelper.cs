namespace WelmeVio.Config
{
	/// <summary>
	/// A config helper that also writes and deletes the registry values it reads.
	/// </summary>
	public interface IWritableRegistryConfigHelper : IConfigHelper
	{
		void SetProperty(string section, string property, string value);
		void SetProperty<T>(string section, string property, T value);
		void DeleteProperty(string section, string property);
	}
}
