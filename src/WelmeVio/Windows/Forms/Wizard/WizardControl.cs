using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Wizard.Helpers;

namespace WelmeVio.Windows.Forms.Wizard
{
	public delegate void FinishHandler();
	public delegate void CloseHandler();

	/// <summary>
	/// Runs a sequence of WizardSteps: the current step fills the page, a side list shows every
	/// step and its state, and the Back, Next, Finish and Close buttons move through the steps.
	/// A step may refuse a move (QueryMoveNext, QueryMoveBack), may be skipped (SkipOver), and
	/// may ask for buttons to be enabled or disabled. Steps are added with AddStep, then Ready
	/// shows the first one.
	/// </summary>
	public class WizardControl : UserControl
	{
		protected List<WizardStep> stepList = new List<WizardStep>();
		readonly HashSet<WizardStep> initializedSteps = new HashSet<WizardStep>();
		protected WizardStep currentStep;
		protected int currentStepNumber = -1;

		private readonly List<WizardStepLabel> stepLabels = new List<WizardStepLabel>();
		private readonly List<int> stepLevels = new List<int>();

		protected Panel sideBarPanel;
		protected Panel stepPanel;
		protected Panel buttonPanel;
		protected Separator buttonSeparator;
		protected CortexButton btnBack;
		protected CortexButton btnNext;
		protected CortexButton btnFinish;
		protected CortexButton btnClose;

		/// <summary>
		/// Raised when the last step has accepted Finish.
		/// </summary>
		public event FinishHandler Finish;

		/// <summary>
		/// Raised when the user closes the wizard without finishing.
		/// </summary>
		public event CloseHandler Close;

		public event MoveNextHandler MoveNext;
		public event MoveBackHandler MoveBack;

		/// <summary>
		/// Raised before a button's enabled state changes; a handler may cancel the change.
		/// </summary>
		public event EventHandler<WizardButtonChangingEnabledStateEventArgs> WizardButtonChangingEnabledState;

		public WizardControl()
		{
			this.sideBarPanel = new Panel();
			this.stepPanel = new Panel();
			this.buttonPanel = new Panel();
			this.buttonSeparator = new Separator();
			this.btnBack = new CortexButton();
			this.btnNext = new CortexButton();
			this.btnFinish = new CortexButton();
			this.btnClose = new CortexButton();
			this.SuspendLayout();

			this.sideBarPanel.Dock = DockStyle.Left;
			this.sideBarPanel.Width = 210;
			this.sideBarPanel.BackColor = Color.White;
			this.sideBarPanel.Padding = new Padding(0, 10, 0, 0);
			this.sideBarPanel.Name = "sideBarPanel";

			this.stepPanel.Dock = DockStyle.Fill;
			this.stepPanel.Padding = new Padding(10, 5, 10, 5);
			this.stepPanel.Name = "stepPanel";

			this.buttonSeparator.Dock = DockStyle.Bottom;
			this.buttonSeparator.Name = "buttonSeparator";

			this.buttonPanel.Dock = DockStyle.Bottom;
			this.buttonPanel.Height = 36;
			this.buttonPanel.Name = "buttonPanel";
			SetupButton(this.btnClose, "btnClose", "Close", 1);
			SetupButton(this.btnFinish, "btnFinish", "&Finish", 2);
			SetupButton(this.btnNext, "btnNext", "&Next >", 3);
			SetupButton(this.btnBack, "btnBack", "< &Back", 4);
			this.btnBack.Click += new EventHandler(this.btnBack_Click);
			this.btnNext.Click += new EventHandler(this.btnNext_Click);
			this.btnFinish.Click += new EventHandler(this.btnFinish_Click);
			this.btnClose.Click += new EventHandler(this.btnClose_Click);

			this.Controls.Add(this.stepPanel);
			this.Controls.Add(this.sideBarPanel);
			this.Controls.Add(this.buttonSeparator);
			this.Controls.Add(this.buttonPanel);
			this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.Size = new Size(641, 447);
			this.ResumeLayout(false);
		}

		private void SetupButton(CortexButton button, string name, string text, int fromRight)
		{
			button.Name = name;
			button.Text = text;
			button.Size = new Size(75, 23);
			button.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			button.Location = new Point(this.buttonPanel.Width - fromRight * 81 - 4, 7);
			this.buttonPanel.Controls.Add(button);
		}

		/// <summary>
		/// The page of the current step fills what the side list and the bands that subclasses
		/// add (such as a header) leave, so it is docked last.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs e)
		{
			if (Controls.GetChildIndex(stepPanel) != 0)
				stepPanel.BringToFront();
			base.OnLayout(e);
		}

		/// <summary>
		/// Shows or hides the side list of steps.
		/// </summary>
		[DefaultValue(true)]
		public bool SideBarVisible
		{
			get { return sideBarPanel.Visible; }
			set { sideBarPanel.Visible = value; }
		}

		/// <summary>
		/// Whether clicking a completed step in the side list goes back to it.
		/// </summary>
		[DefaultValue(true)]
		public bool AllowMouseBack { get; set; } = true;

		/// <summary>
		/// The form the wizard sits on, or null while it is on none.
		/// </summary>
		[Browsable(false)]
		public Form FoundParentForm
		{
			get { return FindForm(); }
		}

		[Browsable(false)]
		public WizardStep CurrentStep
		{
			get { return currentStep; }
		}

		public void AddStep(WizardStep step)
		{
			AddStep(step, 0);
		}

		/// <summary>
		/// Appends a step; level indents its entry in the side list, for a step that belongs
		/// to the one before it.
		/// </summary>
		public virtual void AddStep(WizardStep step, int level)
		{
			step.Visible = false;
			step.Dock = DockStyle.Fill;
			step.RequestButtonsEnable += new EventHandler<EnableButtonsEventArgs>(this.step_RequestButtonsEnable);
			step.RequestButtonsDisable += new EventHandler<EnableButtonsEventArgs>(this.step_RequestButtonsDisable);
			step.RequestLabelRefresh += new EventHandler(this.step_RequestLabelRefresh);
			stepList.Add(step);
			stepLevels.Add(level);
			stepPanel.Controls.Add(step);

			WizardStepLabel label = new WizardStepLabel(stepList.Count - 1, true);
			label.Text = step.StepName;
			label.Dock = DockStyle.Top;
			label.Padding = new Padding(3 + 15 * level, 3, 3, 0);
			label.Click += new EventHandler(this.stepLabel_Click);
			stepLabels.Add(label);
			sideBarPanel.Controls.Add(label);
			label.BringToFront();
		}

		/// <summary>
		/// Called once all steps are added: shows the first step that is not skipped.
		/// </summary>
		public void Ready()
		{
			int first = NextShownStep(-1, 1);
			if (first < 0)
				return;
			ShowStep(first, WizardAction.Normal);
		}

		/// <summary>
		/// Sets the buttons and the side list for the current step.
		/// </summary>
		protected virtual void SetupControls(WizardAction action)
		{
			bool isLast = NextShownStep(currentStepNumber, 1) < 0;
			SetButtonEnabled(btnBack, WizardAction.Back, NextShownStep(currentStepNumber, -1) >= 0);
			SetButtonEnabled(btnNext, WizardAction.Next, !isLast);
			SetButtonEnabled(btnFinish, WizardAction.Finish, isLast);
			if (isLast)
				FoundParentFormAccept(btnFinish);
			else
				FoundParentFormAccept(btnNext);

			for (int i = 0; i < stepLabels.Count; i++)
			{
				stepLabels[i].Text = stepList[i].StepName;
				if (i == currentStepNumber)
					stepLabels[i].Status = StepStatus.InProgress;
				else if (stepList[i].SkipOver)
					stepLabels[i].Status = i < currentStepNumber ? StepStatus.SkippedBefore : StepStatus.SkippedAfter;
				else
					stepLabels[i].Status = i < currentStepNumber ? StepStatus.Complete : StepStatus.Pending;
			}
		}

		private void FoundParentFormAccept(IButtonControl button)
		{
			Form form = FoundParentForm;
			if (form != null)
				form.AcceptButton = button;
		}

		/// <summary>
		/// The next step in the given direction that is not skipped, or -1.
		/// </summary>
		private int NextShownStep(int from, int direction)
		{
			for (int i = from + direction; i >= 0 && i < stepList.Count; i += direction)
			{
				if (!stepList[i].SkipOver)
					return i;
			}
			return -1;
		}

		private void ShowStep(int stepNumber, WizardAction action)
		{
			WizardStep previous = currentStep;
			if (previous != null)
			{
				previous.WizardLostFocus(action);
				previous.Visible = false;
			}
			currentStepNumber = stepNumber;
			currentStep = stepList[stepNumber];
			// a step sets itself up when it is first shown, from what the steps before it chose
			if (initializedSteps.Add(currentStep))
				currentStep.WizardInitialize();
			currentStep.Visible = true;
			SetupControls(action);
			currentStep.WizardGotFocus(action);
		}

		/// <summary>
		/// Moves one step on, if the current step agrees. When it asks for it, the steps after
		/// it start again from scratch.
		/// </summary>
		public void GoNext()
		{
			if (currentStep == null || !currentStep.QueryMoveNext())
				return;
			if (currentStep.IsResetOfTheFollowingStepsRequired())
			{
				for (int i = currentStepNumber + 1; i < stepList.Count; i++)
					stepList[i].ResetContent();
			}
			int next = NextShownStep(currentStepNumber, 1);
			if (next < 0)
				return;
			if (MoveNext != null)
				MoveNext(next, stepList[next]);
			ShowStep(next, WizardAction.Next);
		}

		/// <summary>
		/// Moves one step back, if the current step agrees.
		/// </summary>
		public void GoBack()
		{
			if (currentStep == null || !currentStep.QueryMoveBack())
				return;
			int back = NextShownStep(currentStepNumber, -1);
			if (back < 0)
				return;
			if (MoveBack != null)
				MoveBack(back, stepList[back]);
			ShowStep(back, WizardAction.Back);
		}

		/// <summary>
		/// Ends the wizard, if the current step agrees: every step finishes its work, then
		/// Finish is raised.
		/// </summary>
		public void DoFinish()
		{
			if (currentStep == null || !currentStep.QueryMoveNext())
				return;
			foreach (WizardStep step in stepList)
			{
				if (!step.SkipOver)
					step.WizardFinalize(WizardAction.Finish);
			}
			if (Finish != null)
				Finish();
		}

		private void btnBack_Click(object sender, EventArgs e)
		{
			GoBack();
		}

		private void btnNext_Click(object sender, EventArgs e)
		{
			GoNext();
		}

		private void btnFinish_Click(object sender, EventArgs e)
		{
			DoFinish();
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			if (Close != null)
				Close();
		}

		/// <summary>
		/// A completed step's entry in the side list takes the user back to it.
		/// </summary>
		private void stepLabel_Click(object sender, EventArgs e)
		{
			WizardStepLabel label = (WizardStepLabel)sender;
			if (!AllowMouseBack || label.Status != StepStatus.Complete)
				return;
			while (currentStepNumber > label.StepNumber)
			{
				int before = currentStepNumber;
				GoBack();
				if (currentStepNumber == before)
					break;
			}
		}

		private void step_RequestButtonsEnable(object sender, EnableButtonsEventArgs e)
		{
			SetButtonsEnabled(sender, e.Actions, true);
		}

		private void step_RequestButtonsDisable(object sender, EnableButtonsEventArgs e)
		{
			SetButtonsEnabled(sender, e.Actions, false);
		}

		private void SetButtonsEnabled(object step, WizardAction[] actions, bool enable)
		{
			if (step != currentStep)
				return;
			foreach (WizardAction action in actions)
			{
				switch (action)
				{
					case WizardAction.Back:
						SetButtonEnabled(btnBack, action, enable);
						break;
					case WizardAction.Next:
						SetButtonEnabled(btnNext, action, enable);
						break;
					case WizardAction.Finish:
						SetButtonEnabled(btnFinish, action, enable);
						break;
				}
			}
		}

		private void SetButtonEnabled(CortexButton button, WizardAction action, bool enable)
		{
			if (button.Enabled == enable)
				return;
			var handler = WizardButtonChangingEnabledState;
			if (handler != null)
			{
				var args = new WizardButtonChangingEnabledStateEventArgs(action, enable);
				handler(this, args);
				if (args.Cancel)
					return;
			}
			button.Enabled = enable;
		}

		private void step_RequestLabelRefresh(object sender, EventArgs e)
		{
			int index = stepList.IndexOf((WizardStep)sender);
			if (index >= 0)
				stepLabels[index].Text = stepList[index].StepName;
		}
	}
}
