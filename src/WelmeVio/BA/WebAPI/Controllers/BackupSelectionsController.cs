/*
 * Applies the backup selections from an API request onto the selection objects already held by a
 * SelectionsCollection. Each request DTO is turned into the concrete selection class named by its
 * SelectionType, and DTOs with no mapped result are dropped. Flags from every DTO are then merged
 * into any system selections. Each existing member whose runtime type matches a converted DTO has
 * its Selections replaced.
 */
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.Config;
using WelmeVio.Functional;
using System;
using System.Linq;
using System.Web.Http;
using System.Linq.Expressions;
using WelmeVio.BA.WebAPI.Helpers;

namespace WelmeVio.BA.WebAPI.Controllers
{
	public class BackupSelectionsController : ApiController
	{
		/// <summary>
		/// Returns null for any SelectionType not listed here, and SelectionsFromDto then filters
		/// out the resulting null mappings.
		/// </summary>
		public static Type GetBABackupSelectionsTypeForDto(Models.BackupSelection dto)
		{
			Type target = null;
			switch (dto.SelectionType)
			{
				case Models.BackupSelectionType.Volumes:
					target = typeof(BackupSelections.VolumeSelections);
					break;

				case Models.BackupSelectionType.FilesAndFolders:
					target = typeof(BackupSelections.FileSelections);
					break;

				case Models.BackupSelectionType.VSS:
					target = typeof(BackupSelections.VssSelections);
					break;
			
				case Models.BackupSelectionType.System:
					target = typeof(BackupSelections.SystemSelections);
					break;

				case Models.BackupSelectionType.Job:
					target = typeof(BackupSelections.BackupJobSelections);
					break;

				default:
					target = null;
					break;
			}

			return target;
		}

		public static void SelectionsFromDto(Models.BackupSelections backupSelectionsDto, SelectionsCollection selections)
		{
			if (selections == null)
				return;

			// A null request or null Selections list counts as empty: nothing is overridden, but
			// system selections are still marked as automatically selected.
			var selectionsDto = backupSelectionsDto?.Selections ?? Enumerable.Empty<Models.BackupSelection>();

			var convertedSelectionsDto = selectionsDto.Select(s =>
			{
				var backupSelection = MapperHelper.Instance.Map<BackupSelectionsBase>(s, GetBABackupSelectionsTypeForDto(s));
				return backupSelection;
			}).Where(s => s != null).ToList();

			var selectionsMemberscollection = selections.GetSelections();

			// Extended code to set the Bare Metal flag where part of Selections.
			bool enableSystemStateSelections = ConfigHelper.GetPropertyAsBool(Constants.Common.Config.BasketCategory, "BackupSystemStateEnabled", true);
			// Flags are OR-ed across every DTO, not only System ones, so they can be set but never
			// cleared here; e.g. a Volumes DTO with BareMetal true and a Files DTO with false
			// gives BareMetal true, and also SystemState true while BackupSystemStateEnabled is on
			// (its default).
			selectionsMemberscollection.OfType<SystemSelections>().ForAll(systemSelections =>
			{
				selectionsDto.ForAll(backupSelectionDto =>
				{
					systemSelections.BareMetal |= backupSelectionDto.BareMetal;
					systemSelections.BackupEntireSystem |= backupSelectionDto.BackupEntireSystem;
					if (enableSystemStateSelections)
					{
						systemSelections.SystemState |= backupSelectionDto.BareMetal;
					}
				});
				systemSelections.ValueWasEverSelectedAutomatically = true;
			});

			//Only overide with the details in the API request
			foreach (var jobSelections in selectionsMemberscollection)
			{
				// Matching is on exact runtime type and the first match wins; members with no
				// matching DTO keep their current selections.
				var apiSelections = convertedSelectionsDto
					.FirstOrDefault(sel => sel.GetType() == jobSelections.GetType());

				if (apiSelections != null)
				{
                    jobSelections.Selections = apiSelections.Selections;
				}
			}
		}

	}
}
