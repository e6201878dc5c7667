using System;

namespace WelmeVio.Restore
{
    /// <summary>
    /// Asks for another medium (tape, disc, cartridge) holding the rest of the backup. The
    /// handler shows PromptToChange and sets Ignore to go on without it.
    /// </summary>
    public class ChangeMediumEventArgs : EventArgs
    {
        public ChangeMediumEventArgs(string expectedLabel, string promptToChange)
        {
            ExpectedLabel = expectedLabel;
            PromptToChange = promptToChange;
        }

        public string ExpectedLabel { get; private set; }

        public string PromptToChange { get; private set; }

        public bool Ignore { get; set; }
    }
}
