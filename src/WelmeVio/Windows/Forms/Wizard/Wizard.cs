/*
 * Delegates for wizard navigation handlers, each given the step number and its WizardStep.
 */
using System.Windows.Forms;

using IDesign.Helpers;

namespace WelmeVio.Windows.Forms.Wizard
{
    public delegate void MoveNextHandler(int stepNumber, WizardStep step);
	public delegate void MoveBackHandler(int stepNumber, WizardStep step);
}
