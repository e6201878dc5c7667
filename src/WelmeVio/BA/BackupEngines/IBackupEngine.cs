/*
 * Declares the engine contract and a step callback: a GenericStep gets the activity tree and a
 * StepCommand telling it to set up, run or skip the step, and returns a bool.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using WelmeVio.Activities;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;

namespace WelmeVio.BA.BackupEngines
{
    public delegate bool GenericStep(ActivityCollection root, StepCommand stepCommand);
    public enum StepCommand { SetupActivity, RunStep, SkipStep }

    public interface IBackupEngine
    {
        string ProtectionTypeName { get; set; }
        Image TitleImage { get; set; }
        ICollection<Type> SupportedDestinationTypes { get; }
        void OnFinalizingExecution();
    }
}
