using System;

namespace SQLRestore
{
    /// <summary>
    /// What one database's backup or restore came to, handed from the worker to the screens.
    /// </summary>
    public class ActionResults : EventArgs
    {
        public ActionResults(SQLRestorePair database, RestoreResult result, string resultMessage)
        {
            Database = database;
            Result = result;
            ResultMessage = resultMessage;
        }

        public SQLRestorePair Database { get; private set; }

        public RestoreResult Result { get; private set; }

        public string ResultMessage { get; private set; }

        public bool Success
        {
            get { return Result == RestoreResult.Success; }
        }

        public bool InUse
        {
            get { return Result == RestoreResult.InUse; }
        }
    }
}
