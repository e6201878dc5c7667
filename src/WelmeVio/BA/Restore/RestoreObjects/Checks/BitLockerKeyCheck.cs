/*
 * Restore check for whether a BitLocker password will be needed. PerformCheck reads the restorer's
 * PromptForBitLockerPassword flag and returns a Warning result when it is set and Success
 * otherwise. Category holds whatever the caller stores, and nothing here assigns ResultMessage, so
 * it stays empty.
 */
using System;
using WelmeVio.Restore;
using WelmeVio.BA.Restore.Reporting;
using WelmeVio.BA.Restore.RestoreObjects.Checks;
using WelmeVio.Globalization;
namespace WelmeVio.BA.Restore.RestoreObjects.Checks
{
    public class BitLockerKeyCheck : IRestoreCheck
    {
        private string message = String.Empty;
        public string ResultMessage
        {
            get { return message; }
        }

        public CheckType CheckType
        {
            get { return CheckType.BitLockerPasswordRequired; }
        }

        private string category;

        public string Category
        {
            get { return category; }
            set { category = value; }
        }
        


        public Result PerformCheck(Restorer restorer)
        {
            // Only ResultType is assigned; every other member keeps the value the Result
            // constructor gives it.
            Result result = new Result();

            if(restorer.PromptForBitLockerPassword)
                result.ResultType = Images.ResultImagesType.Warning;
            else
                result.ResultType = Images.ResultImagesType.Success;

            return result;
        }   
    }
}
