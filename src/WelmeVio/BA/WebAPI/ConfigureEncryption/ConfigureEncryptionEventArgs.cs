/*
 * Event data carrying one ConfigureEncryptionProgress, fixed at construction;
 * ConfigureEncryptionProgressTracker raises it with the weighted overall progress.
 */
using System;

namespace WelmeVio.BA.WebAPI.ConfigureEncryption
{
    public class ConfigureEncryptionEventArgs : EventArgs
    {
        private readonly Models.ConfigureEncryptionProgress progress;

        public ConfigureEncryptionEventArgs(Models.ConfigureEncryptionProgress progress)
        {
            this.progress = progress;
        }

        public Models.ConfigureEncryptionProgress Progress
        {
            get { return progress; }
        }
    }
}
