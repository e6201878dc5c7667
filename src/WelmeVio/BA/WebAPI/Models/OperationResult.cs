/*
 * Uniform result envelope for API calls. It holds a Success, Warning or Error kind, a numeric
 * code, a message, a details text and an optional payload. The static factories build a fresh
 * instance each time. The With methods change that instance and return it, so calls can be
 * chained. The overloads that take a backup condition use the enum's integer value as the code and
 * its localized text as the message.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelmeVio.BA.WebAPI.Models
{
    public enum OperationResultType
    {
        [LocalizedString(Name = "Success")]
        Success,
        [LocalizedString(Name="Warning")]
        Warning,
        [LocalizedString(Name = "Error")]
        Error
    }

    public class OperationResult
    {
        /// <summary>
        /// The message and details default to empty strings rather than null, so a serialized
        /// result carries "" for any text that was left out.
        /// </summary>
        public OperationResult(OperationResultType type, int code, object resultValue = null, string message = "", string details = "")
        {
            OperationResultType = type;
            Code = code;
            ResultValue = resultValue;
            Message = message;
            Details = details;
        }

        public OperationResult(OperationResultType type, int code, object resultValue, string message, IEnumerable<string> details)
        {
            OperationResultType = type;
            Code = code;
            ResultValue = resultValue;
            Message = message;

            // Joins the items with an HTML line break between them, with none before the first
            // item or after the last. For example, ["a","b"] becomes "a<br/>b", and an empty
            // sequence gives "".
            var detailsBuffer = new StringBuilder();
            foreach (var item in details)
            {
                if (detailsBuffer.Length > 0)
                    detailsBuffer.Append(@"<br/>");

                detailsBuffer.Append(item);
            }

            Details = detailsBuffer.ToString();
        }

        /// <summary>
        /// OK is the code that every success factory uses. GenericError is the default code when an
        /// error is built from an exception.
        /// </summary>
        [IgnoreDataMember]
        public const int OK = 0;
        [IgnoreDataMember]
        public const int GenericError = -1;

        /// <summary>
        /// Serialized as the enum name, for example "Warning", rather than as its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public OperationResultType OperationResultType { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
        public string Details { get; set; }

        public object ResultValue { get; set; }

        //////////////////////////////////////////////////////////////////////////////////////////
        public OperationResult WithMessage(string message)
        {
            Message = message;
            return this;
        }

        public OperationResult WithDetails(string details)
        {
            Details = details;
            return this;
        }

        /// <summary>
        /// Replaces the payload on this instance; passing null clears it.
        /// </summary>
        public OperationResult WithResultValue(object resultValue)
        {
            ResultValue = resultValue;
            return this;
        }

        //////////////////////////////////////////////////////////////////////////////////////////
        public static OperationResult Success
        {
            // A new object is built on each read, so chaining With calls on it never changes a
            // result that another caller already holds.
            get { return new OperationResult(OperationResultType.Success, OK); }
        }

        public static OperationResult SuccessWithValue(object result)
        {
            return new OperationResult(OperationResultType.Success, OK, result);
        }

        public static OperationResult Warning(int code, string message = "", string details = "")
        {
            // The named arguments skip resultValue, so warnings carry no payload.
            return new OperationResult(OperationResultType.Warning, code, message: message, details: details);
        }

        public static OperationResult Warning(BackupConditionEnum backupCondition)
        {
            // Casts the condition to its integer value for the code and uses its localized name as
            // the message.
            return Warning((int) backupCondition, LocalizedEnums.ToString(backupCondition));
        }

        public static OperationResult Error(int errorCode, string message = "", string details = "")
        {
            return new OperationResult(OperationResultType.Error, errorCode, message: message, details: details);
        }

        public static OperationResult Error(BackupConditionEnum backupCondition)
        {
            return Error((int)backupCondition, LocalizedEnums.ToString(backupCondition));
        }

        public static OperationResult Error(System.Exception e, int code = GenericError)
        {
            // The message gets the exception's Message, and the details get its full ToString
            // output, which includes the exception type and the stack trace.
            return Error(code, e.Message, e.ToString());
        }
    }
}
