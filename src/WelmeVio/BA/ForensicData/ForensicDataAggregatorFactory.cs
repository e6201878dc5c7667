using WelmeVio.BA.ForensicData.Collectors;
using WelmeVio.Config;
using WelmeVio.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace WelmeVio.BA.ForensicData
{
	/// <summary>
	/// Factory class used to construct a <see cref="ForensicDataAggregator"/>
	/// </summary>
	public static class ForensicDataAggregatorFactory
	{
		/// <summary>
		/// Create a <see cref="ForensicDataAggregator"/> containing an instance of all the
		/// <see cref="IForensicDataCollector"/>s that are available in the current assembly
		/// </summary>
		/// <param name="forensicsPathDestination">The folder where the results should be saved</param>
		/// <param name="executionKey">The current execution key</param>
		/// <returns>A <see cref="ForensicDataAggregator"/> instance containing an instance of all the available
		/// <see cref="IForensicDataCollector"/>s</returns>
		public static ForensicDataAggregator CreateAggregator(string forensicsPathDestination, string executionKey)
		{
			var aggregator = new ForensicDataAggregator(forensicsPathDestination, executionKey);

			// Excluded types are read once per aggregator.
			var excludedCollectorTypes = GetExcludedCollectorTypes();

			// The types we are interested in are the instantiatable collectors in the current assembly
			var forensicDataCollectorTypes = Assembly.GetExecutingAssembly().GetTypes()
				.Where(assemblyType => IsValidCollectorType(assemblyType));

			foreach (var forensicDataCollectorType in forensicDataCollectorTypes)
			{
				// An instance is created before the exclusion check because ForensicDataType is an
				// instance property.
				IForensicDataCollector instantiatedCollector = (IForensicDataCollector)Activator.CreateInstance(forensicDataCollectorType);
				if (excludedCollectorTypes.Contains(instantiatedCollector.ForensicDataType))
				{
					EventLog.LogDebug(nameof(ForensicDataAggregatorFactory), string.Format("Ignoring collector {0} as it has been excluded due to registry setting.", forensicDataCollectorType.Name));
					continue;
				}

				if (!instantiatedCollector.CanRun)
				{
					EventLog.LogDebug(nameof(ForensicDataAggregatorFactory), string.Format("Ignoring collector {0} as {1} return false.", forensicDataCollectorType.Name, nameof(instantiatedCollector.CanRun)));
					continue;
				}

				aggregator.Register(instantiatedCollector);
			}

			return aggregator;
		}

		private static List<ForensicDataType> GetExcludedCollectorTypes()
		{
			var excludedCollectorTypes = new List<ForensicDataType>();

			// Comma-separated ForensicDataType names. Names that cannot be parsed are logged and
			// skipped, and the rest still apply.
			string forensicCollectorExclusionListString = ConfigHelper.RegistryOnly.GetProperty(string.Empty, "ForensicCollectionExcludedCollectorTypes", string.Empty);
			if (string.IsNullOrWhiteSpace(forensicCollectorExclusionListString))
			{
				return excludedCollectorTypes;
			}

			foreach(var exclusionTypeString in forensicCollectorExclusionListString.Split(',').Select(c => c.Trim()))
			{
				ForensicDataType typeParsed;
				// Enum.TryParse is case-sensitive here and also accepts numeric strings.
				if (Enum.TryParse<ForensicDataType>(exclusionTypeString, out typeParsed))
				{
					excludedCollectorTypes.Add(typeParsed);
				}
				else
				{
					EventLog.LogError(ErrorLevel.Error, nameof(ForensicDataAggregatorFactory), string.Empty, string.Format("Unable to parse '{0}' as {1} in registry value {2}", exclusionTypeString, nameof(ForensicDataType), "ForensicCollectionExcludedCollectorTypes"));
				}
			}

			return excludedCollectorTypes;
		}

		private static bool IsValidCollectorType(Type assemblyType)
		{
			if (!typeof(IForensicDataCollector).IsAssignableFrom(assemblyType))
			{
				return false;
			}

			var constructor = assemblyType.GetConstructor(Type.EmptyTypes);
			// Requires a public parameterless constructor so Activator.CreateInstance can build
			// the collector.
			return constructor != null && constructor.IsPublic;
		}
	}
}
