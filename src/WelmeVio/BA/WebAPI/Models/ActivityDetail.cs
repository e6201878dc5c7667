/*
 * Holds two small models: an immutable encryption percentage that defaults to zero, and a base
 * activity detail whose ToString emits its JSON.
 */
using Newtonsoft.Json;
using WelmeVio.BA.BackupDestinations;

namespace WelmeVio.BA.WebAPI.Models
{
	public class ConfigureEncryptionProgress
	{
		public ConfigureEncryptionProgress(int percent = 0)
		{
			Percent = percent;
		}
		public int Percent { get; }
	}

  public class ActivityDetail
  {
    public string UISelector { get; set; }

    public override string ToString() => JsonConvert.SerializeObject(this);
  }
}
