/*
 * Builds the UI for a scheme with backup chains by adding a BackupChainsSettingsControl after
 * whatever controls the base scheme supplies.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Windows.Forms.Components;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WelmeVio.Lazarus.LazarusEngine.BackupSchemes
{
	public static class LazarusSchemeHelper
	{
		public static ExpandableSettingControl[] UI_GetDestinationControls(ISchemeWithBackupChains scheme, ExpandableSettingControl[] baseControls)
		{
			// A null base array throws, while an empty one gives an array holding only the chains
			// control.
			if (baseControls == null)
			{
				throw new ArgumentNullException("baseControls");
			}

			List<ExpandableSettingControl> controls = new List<ExpandableSettingControl>();

			foreach (ExpandableSettingControl control in baseControls)
			{
				controls.Add(control);
			}
			controls.Add(new BackupChainsSettingsControl(scheme).ToExpandableControl());

			return controls.ToArray();
		}

		public static SettingContainer UI_GetWizardControl(ISchemeWithBackupChains scheme, SettingContainer baseControl)
		{
			SettingContainer container = new BackupChainsSettingsControl(scheme);
			// Without a base control only the chains control is returned; otherwise both sit in
			// one auto-sizing flow container, base control first.
			if (baseControl != null)
			{
				FlowSettingContainer flowSettingContainer = new FlowSettingContainer();
				flowSettingContainer.Add(baseControl);
				flowSettingContainer.Add(container);
				flowSettingContainer.AllowAutoResize = true;
				flowSettingContainer.AutoSize = true;
				container = flowSettingContainer;
			}
			return container;
		}
	}
}
