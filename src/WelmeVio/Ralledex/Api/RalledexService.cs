/*
 * Wraps the text reply of a Ralledex service command. The string constructor splits the reply into
 * ordered key/value pairs, then sets Successfull from a success key and fills Errors with a
 * message for each error code through RalledexErrorCodes. Callers read values with
 * TryGetResultValue, can take the fsid with UpdateFsId and can add their own errors with AddError.
 * RalledexLimits holds the minimum sizes for file systems and virtual disk images.
 */
using WelmeVio.Core;
using WelmeVio.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelmeVio.Ralledex.Api
{
    public struct RalledexLimits
    {
        /// <summary>
        /// Both minimums are computed once through StorageSizeUnitConverter when the type is first
        /// used: 1 GB for file systems and 1000 MB for disk images.
        /// </summary>
        public static readonly ulong MinFileSystemSizeBytes = StorageSizeUnitConverter.ToBytesFrom(1, StorageSizeUnit.GB);
        public static readonly ulong MinVirtualDiskImageSizeBytes = StorageSizeUnitConverter.ToBytesFrom(1000, StorageSizeUnit.MB);
    }


    public class RalledexCommandResult
    {
        public bool Successfull { get; internal set; }
        public string RawResult { get; protected set; }
        public IList<KeyValuePair<string, string>> ResultValues { get; protected set; }
        public IDictionary<string, string> Errors { get; protected set; }

        public IFsId FileSystemId { get; internal set; }

        public Exception Exception { get; internal set; }

        public string CommandName { get; internal set; }
        /// <summary>
        /// This constructor and the exception constructor leave ResultValues, Errors and RawResult
        /// null. Only the string constructor creates them.
        /// </summary>
        public RalledexCommandResult()
        {
            this.Successfull = false;
        }
        public RalledexCommandResult(Exception exception)
            : this()
        {
            this.Exception = exception;
        }
        public RalledexCommandResult(string rawResult)
        {
            this.RawResult = rawResult;
            // Errors is created before parsing so it exists even when parsing throws.
            this.Errors = new Dictionary<string, string>();

            try
            {
                this.ResultValues = this.ParseRawResult(this.RawResult);
                this.AnalyseRawResult();

            }
            catch (Exception e)
            {
                // A parse failure, for example a null reply, is logged here and leaves the result
                // unsuccessful with ResultValues null.
                EventLog.LogError(ErrorLevel.Medium, "Ralledex", "", "Exception", e);
                this.Successfull = false;
            }

        }

        public string ErrorMessages()
        {
            // An empty Errors gives the fixed no-errors text. Otherwise each stored message
            // becomes one line, and messages merged by AddError keep their inner line breaks.
            if (this.Errors.Count == 0)
            {
                return RalledexErrorCodes.NoErrorsReportedMessage;
            }

            StringBuilder sb = new StringBuilder();

            foreach (string err in this.Errors.Values)
            {
                sb.AppendLine(err);
            }

            return sb.ToString();
        }

        public bool TryGetResultValue(string attributeName, out string attributeValue)
        {
            bool found = false;
            attributeValue = string.Empty;

            // Keys match ignoring case, and when a key repeats only the first pair counts.
            // attributeValue stays empty when nothing matches.
            foreach (var kvp in this.ResultValues.Where(kvp => kvp.Key.Equals(attributeName, StringComparison.InvariantCultureIgnoreCase)))
            {
                attributeValue = kvp.Value;
                found = true;

                break;
            }

            return found;
        }

        public bool TryGetResultValueAsInt(string attributeName, out int attributeValue)
        {
            attributeValue = 0;
            string resultValue;
            bool found = this.TryGetResultValue(attributeName, out resultValue);

            if (found)
            {
                // A value that is present but not numeric also returns false, with attributeValue
                // set to 0.
                found = Int32.TryParse(resultValue, out attributeValue);
            }

            return found;
        }

        /// <summary>
        /// Extract FSID from result
        /// </summary>
        public void UpdateFsId()
        {
            string strFsId = "";
            int intFsId;

            // Nothing changes when fsid is missing or is not an integer.
            if (this.TryGetResultValue("fsid", out strFsId) && int.TryParse(strFsId, out intFsId))
            {
                if (this.FileSystemId == null)
                {
                    this.FileSystemId = new FsId(intFsId);
                }
                else
                {
                    // An existing id object is changed in place, so any caller still holding that
                    // IFsId sees the new number.
                    this.FileSystemId.Id = intFsId;
                }

            }


        }

        public void AddError(object errorKey, string message)
        {
            string strErrorKey = errorKey.ToString();

            if (this.Errors.ContainsKey(strErrorKey))
            {
                // A repeated key keeps both messages: AddError(-4, "a") then AddError(-4, "b")
                // stores "a\nb" under "-4".
                this.Errors[strErrorKey] = this.Errors[strErrorKey] + "\n" + message;
            }
            else
            {
                this.Errors[strErrorKey] = message;
            }
        }

        private IList<KeyValuePair<string, string>> ParseRawResult(string rawResult)
        {

            IList<KeyValuePair<string, string>> resultLines = new List<KeyValuePair<string, string>>();

            // tagEnd marks the start of the current line and valueEnd the first '=' in it, which
            // is -1 until one is seen. Both reset after each line break.
            int tagEnd = 0;
            int valueEnd = -1;


            string tagName;
            string valueName;

            for (int i = 0; i < rawResult.Length; i++)
            {
                if (valueEnd == -1 && rawResult[i] == '=')
                {
                    valueEnd = i;
                }

                // Only text followed by a line break becomes a pair, so anything after the last
                // break is not added.
                if (rawResult[i] == '\n' || rawResult[i] == '\r')
                {

                    // With "\r\n" endings the '\n' comes right after the '\r', so this empty
                    // segment is skipped and the next line starts after it.
                    if (i - tagEnd < 1)
                    {
                        tagEnd = i + 1;
                        continue;
                    }

                    if (valueEnd == -1)
                    {
                        tagName = rawResult.Substring(tagEnd, i - tagEnd - 1);
                        valueName = "";
                    }
                    else
                    {
                        // For "success=1\r\nerror=-6\r\n", the '=' at 7 and '\r' at 9 give key
                        // Substring(0,7) "success" and value Substring(8,1) "1". The '\n' at 10 is
                        // then skipped. Next, the '=' at 16 and '\r' at 19 give "error" and "-6".
                        // Text after the first '=' stays in the value, so "a=b=c" gives key "a"
                        // and value "b=c".
                        tagName = rawResult.Substring(tagEnd, valueEnd - tagEnd);
                        valueName = rawResult.Substring(valueEnd + 1, i - (valueEnd + 1));
                    }

                    resultLines.Add(new KeyValuePair<string, string>(tagName, valueName));
                    tagEnd = i + 1;
                    valueEnd = -1;

                }

            }


            return resultLines;



        }

        private void AnalyseRawResult()
        {

            // Success needs a key equal to RalledexAttributeNames.Success, ignoring case, with the
            // exact value "1". Anything else, including a missing key, leaves it false. Errors are
            // gathered separately, so a successful result can still list errors.
            this.Successfull = this.ResultValues.Any(attr => attr.Key.Equals(RalledexAttributeNames.Success, StringComparison.InvariantCultureIgnoreCase) && attr.Value.Equals("1"));


            // This key comparison is case-sensitive, and a repeated error code is stored only
            // once, under its code.
            foreach (KeyValuePair<string, string> resultValue in this.ResultValues.Where(attr => attr.Key.Equals(RalledexAttributeNames.Error)))
            {
                string errCode = resultValue.Value;
                this.Errors[errCode] = RalledexErrorCodes.ErrorMessage(errCode);
            }



        }

    }
}
