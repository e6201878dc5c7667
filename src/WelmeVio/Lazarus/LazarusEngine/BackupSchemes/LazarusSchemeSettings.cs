/*
 * Holds the four backup-chain settings and clamps each value as it is set, with stricter limits in
 * reverse-incremental mode. Only a new instance gets defaults; a deserialized one keeps its stored
 * values.
 */
using WelmeVio.Logging;
using WelmeVio.Settings;
using System;
using System.Runtime.Serialization;

namespace WelmeVio.Lazarus.LazarusEngine.BackupSchemes
{
	[ClassSetting(ClassSectionType.BackupScheme)]
	[Serializable]
	public class LazarusSchemeSettings : SettingsBase, ILazarusSchemeSettings
	{
		[Setting] private int _maxNumberOfChains;
		[Setting] private int _maxChainLength;
		[Setting] private bool _reverseIncremental;
		[Setting] private int _backupsToKeepAtLeast;

		public LazarusSchemeSettings()
		{
			Initialize(false);
		}

		public LazarusSchemeSettings(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);
			Initialize(true);
		}

		private void Initialize(bool deserializing)
		{
			if (!deserializing)
			{
				// Reverse incremental is set just above, so the defaults come out as chain length
				// 10000, one chain and 10 backups kept.
				_reverseIncremental = true;
				_maxChainLength = _reverseIncremental ? 10000 : 5;
				_maxNumberOfChains = _reverseIncremental ? 1 : 2;
				_backupsToKeepAtLeast = _reverseIncremental ? 10 : 3;
			}
		}

		public int MaxNumberOfChains
		{
			get
			{
				return _maxNumberOfChains;
			}

			set
			{
				int newValue = value;
				// In reverse-incremental mode any value becomes 1, so 3 gives 1; otherwise values
				// below 1 become 1.
				if (_reverseIncremental && newValue != 1)
				{
					LogDebug("LazarusSchemeSettings", String.Format("Overriding MaxNumberOfChains set value {0} to 1 for reverse-incremental initial release", value));
					newValue = 1;
				}

				_maxNumberOfChains = Math.Max(1, newValue);
			}
		}

		public int MaxChainLength
		{
			get
			{
				return _maxChainLength;
			}

			set
			{
				int newValue = value;
				// Reverse mode raises anything below 2 to 2, so 1 gives 2; otherwise the floor is
				// 1, so 0 gives 1.
				if (_reverseIncremental && newValue < 2)
				{
					LogDebug("LazarusSchemeSettings", String.Format("Ensuring MaxChainLength ({0}) >= 2 for reverse incremental", newValue));
					newValue = Math.Max(2, newValue);
				}

				_maxChainLength = Math.Max(1, newValue);
			}
		}

		public bool ReverseIncremental
		{
			get
			{
				return _reverseIncremental;
			}

			set
			{
				// Changing the mode does not revisit the other three values; their limits apply
				// only on their next set.
				_reverseIncremental = value;
			}
		}

		public int BackupsToKeepAtLeast
		{
			get
			{
				return _backupsToKeepAtLeast;
			}

			set
			{
				// Capped at the current MaxChainLength, so that must be set first: with a chain
				// length of 5, 8 gives 5; in reverse mode 0 gives 2.
				int newValue = Math.Min(MaxChainLength, value);
				if (_reverseIncremental && newValue < 2)
				{
					LogDebug("LazarusSchemeSettings", String.Format("Ensuring {0} ({1}) >= 2 for reverse incremental", "BackupsToKeepAtLeast", newValue));
					newValue = Math.Max(2, newValue);
				}

				_backupsToKeepAtLeast = Math.Max(1, newValue);
			}
		}
	}
}
