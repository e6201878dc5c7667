using System;
using System.Runtime.Serialization;
using WelmeVio.Activities;
using WelmeVio.BA.BackupEngines.Lazarus;
using WelmeVio.Settings;

namespace WelmeVio.Lazarus.LazarusEngine
{
	/// <summary>
	/// What a running Lazarus job shows in the monitor: the engine's current operation, the volume
	/// it works on and whether the job can still be cancelled.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.Public)]
	[ActivityDetailDisplay("WelmeVio.Lazarus.LazarusEngine.Controls.LazarusEngineStatusDisplay, WelmeVio.Lazarus.LazarusEngine")]
	public class LazarusEngineStatus : SettingsBase
	{
		[Setting] private string _executionKey;
		[Setting] private LazarusOperation _operation;
		[Setting] private string _volume = string.Empty;
		[Setting] private bool _cancelButtonEnabled = true;

		public LazarusEngineStatus()
		{
		}

		public LazarusEngineStatus(string executionKey)
		{
			_executionKey = executionKey;
		}

		public LazarusEngineStatus(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public string ExecutionKey => _executionKey;

		public LazarusOperation Operation { get { return _operation; } set { _operation = value; } }

		public string Volume { get { return _volume; } set { _volume = value ?? string.Empty; } }

		public bool CancelButtonEnabled { get { return _cancelButtonEnabled; } set { _cancelButtonEnabled = value; } }

		/// <summary>
		/// Hands the status to the activity, so the monitor shows it.
		/// </summary>
		public void Update(Activity activity, LazarusOperation operation, string volume)
		{
			Operation = operation;
			Volume = volume;
			activity.Detail = this;
		}
	}

	/// <summary>
	/// The localized texts of the engine's operations.
	/// </summary>
	public static class LazarusOperations
	{
		public static string GetDescription(LazarusOperation operation)
		{
			return WelmeVio.Globalization.LocalizedEnums.ToString(operation);
		}
	}
}
