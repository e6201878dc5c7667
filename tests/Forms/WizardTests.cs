using System.Collections.Generic;
using WelmeVio.Windows.Forms.Wizard;
using Xunit;

namespace WelmeVio.Tests.FormsTests
{
	public class WizardTests
	{
		private class Step : WizardStep
		{
			public bool AllowNext = true;
			public readonly List<string> Log;

			public Step(string name, List<string> log)
			{
				StepName = name;
				Log = log;
			}

			public override bool QueryMoveNext()
			{
				return AllowNext;
			}

			public override void WizardFinalize(WizardAction action)
			{
				Log.Add(StepName + " finalized");
			}
		}

		private class TestWizard : WizardControlWithHeader
		{
			public WizardStep Current { get { return currentStep; } }
		}

		[Fact]
		public void WizardSkipsStepsAndFinishesOnlyWhenTheStepAgrees()
		{
			var log = new List<string>();
			var first = new Step("Server", log);
			var skipped = new Step("Backup type", log) { SkipOver = true };
			var last = new Step("Restore", log) { AllowNext = false };
			var wizard = new TestWizard();
			wizard.AddStep(first);
			wizard.AddStep(skipped);
			wizard.AddStep(last);
			bool finished = false;
			wizard.Finish += delegate { finished = true; };
			wizard.Ready();
			Assert.Same(first, wizard.Current);

			wizard.GoNext();
			Assert.Same(last, wizard.Current);

			wizard.DoFinish();
			Assert.False(finished);

			last.AllowNext = true;
			wizard.DoFinish();
			Assert.True(finished);
			Assert.Equal(new[] { "Server finalized", "Restore finalized" }, log);

			wizard.GoBack();
			Assert.Same(first, wizard.Current);
		}
	}
}
