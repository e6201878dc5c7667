/*
 * A control that lets the user pick an assembly loaded in the current application domain, then a
 * type from it that has settings, and raises SettingClassSelected with that type. On load, the
 * assembly list is bound and the class list is filled at once. Each change of assembly rebuilds
 * the class list with a reflection scan. The button reports whichever class is selected at that
 * moment.
 */
using System;
using System.ComponentModel;
using System.Reflection;

using WelmeVio.Globalization;

namespace WelmeVio.Settings
{
	[IgnoreLocalizedSettings]
	public class SettingClassSelector : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ComboBox classComboBox;
		private WelmeVio.Windows.Forms.Components.CortexButton selectButton;
		private System.Windows.Forms.ComboBox assemblyComboBox;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public SettingClassSelector()
		{
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this,typeof(SettingClassSelector));
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.classComboBox = new System.Windows.Forms.ComboBox();
			this.selectButton = new WelmeVio.Windows.Forms.Components.CortexButton();
			this.assemblyComboBox = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// classComboBox
			// 
			this.classComboBox.Location = new System.Drawing.Point( 23, 34 );
			this.classComboBox.Name = "classComboBox";
			this.classComboBox.Size = new System.Drawing.Size( 115, 21 );
			this.classComboBox.TabIndex = 0;
			// 
			// selectButton
			// 
			this.selectButton.Location = new System.Drawing.Point( 43, 61 );
			this.selectButton.Name = "selectButton";
			this.selectButton.Size = new System.Drawing.Size( 75, 23 );
			this.selectButton.TabIndex = 1;
			this.selectButton.Text = "Select";
			this.selectButton.Click += new System.EventHandler( this.selectButton_Click );
			// 
			// assemblyComboBox
			// 
			this.assemblyComboBox.Location = new System.Drawing.Point( 23, 7 );
			this.assemblyComboBox.Name = "assemblyComboBox";
			this.assemblyComboBox.Size = new System.Drawing.Size( 115, 21 );
			this.assemblyComboBox.TabIndex = 2;
			this.assemblyComboBox.SelectedIndexChanged += new System.EventHandler( this.assemblyComboBox_SelectedIndexChanged );
			// 
			// SettingClassSelector
			// 
			this.Controls.Add( this.assemblyComboBox );
			this.Controls.Add( this.selectButton );
			this.Controls.Add( this.classComboBox );
			this.Name = "SettingClassSelector";
			this.Load += new System.EventHandler( this.SettingClassSelector_Load );
			this.ResumeLayout( false );
		}
		#endregion

		private void selectButton_Click( object sender, EventArgs e )
		{
			OnSettingClassSelected();
		}

		public event SettingClassSelectedEventHandler SettingClassSelected;

		protected void OnSettingClassSelected()
		{
			// No event is raised when there are no subscribers.
			if (SettingClassSelected != null)
			{
				// If the class list is empty, SelectedItem is null and the event carries a null
				// Type.
				SettingClassSelected(this,new SettingClassSelectedEventArgs((Type) classComboBox.SelectedItem));
			}
		}

		private void SettingClassSelector_Load( object sender, EventArgs e )
		{
			assemblyComboBox.DisplayMember = "Name";
			assemblyComboBox.ValueMember = "FullName";
			assemblyComboBox.DataSource = AppDomain.CurrentDomain.GetAssemblies();
			// Called directly so the class list is filled for the assembly selected first, without
			// waiting for the user to change the selection.
			assemblyComboBox_SelectedIndexChanged(sender,e);
		}

		private Type[] GetAllClassesWithSettings( Assembly assembly )
		{
			System.Collections.ArrayList settingTypes = new System.Collections.ArrayList();
			foreach (Type type in assembly.GetTypes())
			{
				// Types accepted here skip the member scan below.
				if (ClassSettingAttribute.IsSettingType(type))
				{
					settingTypes.Add(type);
				}
				else
				{
					// Only static members declared on the type itself are checked, whether public
					// or not, so inherited and instance members do not count.
					foreach (MemberInfo info in type.GetMembers(System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.DeclaredOnly|System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.NonPublic))
					{
						if (info.IsDefined(typeof(MemberSettingAttribute),true))
						{
							settingTypes.Add(type);
							// Stops after the first marked member so each type is added only once.
							break;
						}
					}
				}
			}

			return (Type[]) settingTypes.ToArray(typeof(Type));
		}

		private void assemblyComboBox_SelectedIndexChanged( object sender, EventArgs e )
		{
			classComboBox.DisplayMember = "FullName";
			classComboBox.ValueMember = "AssemblyQualifiedName";
			// The combo box shows each type's full name.
			classComboBox.DataSource = GetAllClassesWithSettings((Assembly) assemblyComboBox.SelectedItem);
		}

		[TargetedLocalizedSetting(new string[] { "selectButton", "Text" })] protected static string lsSelectButtonText = "Select";
	}
}
