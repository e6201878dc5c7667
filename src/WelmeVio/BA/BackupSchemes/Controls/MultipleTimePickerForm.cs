/*
 * An OK/Cancel BannerForm dialog that hosts a MultipleTimePicker2 for editing a daily backup
 * schedule. The parameterless constructor gives the picker a new SchOptDailySchedule. The other
 * constructor passes the caller's schedule to the picker and turns on ValidateOnClose. Pressing OK
 * calls the picker's SaveMe. Both constructors localize only after InitializeComponent has built
 * the form.
 */
namespace WelmeVio.BA.BackupSchemes.Controls
{
	//All dialogues that have a banner now inherit from BannerForm.
	//Aside from simplifying this form and providing a slightly
	//nicer layout, the idea behind subclassing is that you will
	//only have to edit the BannerForm to change
	//the appearance of every dialogue at once

	public class MultipleTimePickerForm : WelmeVio.Windows.Forms.Components.BannerForm.BannerForm
	{
		/// <summary>
		/// Each string is the localized default for the named form property, and
		/// InitializeComponent sets the same literal.
		/// </summary>
		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] { "Title" })]                        
		private static string lsTitle = "Specify the backup schedule";
		/// <summary>
		/// These say text for the overall title of the property page - but they are legacy from the setting/wizard win xp window merge
		/// </summary>
		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] { "Text" })]                        
		private static string lsText = " PrineRex - Scheduling";
		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] { "Description" })]                        
		private static string lsDescription = "Add one or more times per day to run your backup.";

		private WelmeVio.BA.BackupSchemes.Controls.MultipleTimePicker2 multipleTimePicker1;
		private System.ComponentModel.IContainer components;

		public MultipleTimePickerForm()
		{	
			this.InitializeComponent();
			WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(MultipleTimePickerForm));

			// The picker only exists after InitializeComponent, so the schedule must be assigned
			// after that call.
			this.multipleTimePicker1.Schedule = new SchOptDailySchedule();
		}

		public MultipleTimePickerForm(SchOptDailySchedule schedule)
		{
			this.InitializeComponent();
			WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(MultipleTimePickerForm));
			// Only this constructor turns on validation when the form closes.
			this.ValidateOnClose = true;

			this.multipleTimePicker1.Schedule = schedule;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
        
		void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultipleTimePickerForm));
            this.multipleTimePicker1 = new WelmeVio.BA.BackupSchemes.Controls.MultipleTimePicker2();
            this.SuspendLayout();
            // 
            // multipleTimePicker1
            // 
            this.multipleTimePicker1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.multipleTimePicker1.BackColor = System.Drawing.Color.White;
            this.multipleTimePicker1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.multipleTimePicker1.Location = new System.Drawing.Point(10, 70);
            this.multipleTimePicker1.LogicalDayApplied = true;
            this.multipleTimePicker1.MultiTimeDaysRunShifted = false;
            this.multipleTimePicker1.Name = "multipleTimePicker1";
            this.multipleTimePicker1.ScrollLocked = false;
            this.multipleTimePicker1.Size = new System.Drawing.Size(390, 367);
            this.multipleTimePicker1.TabIndex = 2007;
            this.multipleTimePicker1.TimeSpans = new System.TimeSpan[0];
            // 
            // MultipleTimePickerForm
            // 
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.OKCancel;
            this.ClientSize = new System.Drawing.Size(409, 479);
            this.Controls.Add(this.multipleTimePicker1);
            this.Description = "Add one or more times per day to run your backup.";
            this.Name = "MultipleTimePickerForm";
            this.Text = " PrineRex - Scheduling";
            this.Title = "Specify the backup schedule";
            this.OnButtonClicked += new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm.ButtonClickedEventHandler(this.MultipleTimePickerForm_OnButtonClicked);
            this.Controls.SetChildIndex(this.multipleTimePicker1, 0);
            this.ResumeLayout(false);

		}
		
		#region BannerForm events

		private void MultipleTimePickerForm_OnButtonClicked(object sender, ref WelmeVio.Windows.Forms.Components.BannerFormEventArgs e)
		{
			// Any button other than OK returns without calling SaveMe.
			if ( e.buttonClicked == WelmeVio.Windows.Forms.Components.BannerFormType.Ok )
			{
				multipleTimePicker1.SaveMe();
			}
		}
		
		#endregion
	}

}
