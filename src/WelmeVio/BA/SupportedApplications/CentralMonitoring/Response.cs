/*
 * Holds the central monitoring server's reply, either parsed from a response stream or built from
 * an exception. The expected reply has a nonblank first line and a second line whose first
 * nonblank character is a digit giving the result code. After these come a data line and a
 * free-text message. RawText gathers every line read, and Message always ends up non-empty.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Windows.Forms;

using WelmeVio.Settings;
using WelmeVio.Globalization;

namespace WelmeVio.BA.SupportedApplications.CentralMonitoring
{
    [Serializable]
    public class Response
	{
		[LocalizedSetting]
		[LocalizedSettingVerification(1, new string[] { })]
		private static string lsNetworkError;
		[LocalizedSetting]
		private static string lsUnknownError;
		[LocalizedSetting]
		private static string lsUnknownException;
		[LocalizedSetting]
        private static string lsBadResponse;

		/// <summary>
		/// Assigns the default texts before StaticSettings.Load(typeof(Response)) runs for this
		/// type's localized settings.
		/// </summary>
		static Response()
		{
			lsNetworkError = "Network error when connecting to PrineRex Central Monitoring Server:\n\n{0}\n\nCheck your Internet connection and firewall settings.";
			lsUnknownError = "No response was received.  The command possibly timed out.  Check your Internet connection and firewall settings and try again.";
			lsUnknownException = "An error occurred but no message was returned.  Try again.  If you continue to receive this error contact support.";
			lsBadResponse = "Bad response from the web server. Check security software is not blocking https access to https://www.monitoring-vendor.example/";
			StaticSettings.Load(typeof(Response));
		}
        
        private ResultEnum result;
        private ResultEnum originalResult;
        
        public ResultEnum Result { get { return result; } }
		public readonly string Data;
		public readonly string Message;
		public readonly string RawText;
		public readonly bool IsValid;

		public Response(Exception ex)
		{
			result = ResultEnum.Exception;

			// Network failures get the connection-advice text wrapped around the exception
			// message. Other exceptions keep their own message, and an empty one becomes the
			// unknown-exception text with " (2)" appended.
			if (ex is WebException)
			{
				Message = String.Format(lsNetworkError, ex.Message);
			}
			else
			{
				Message = ex.Message;
			}

			if (String.IsNullOrEmpty(Message))
			{
				Message = lsUnknownException + " (2)";
			}

			IsValid = false;
			RawText = String.Empty;
			Data = String.Empty;
		}

        public Response(StreamReader responseReader)
		{
			StringBuilder nsbRawBuffer = new StringBuilder();

			try
			{
				bool bad = false;

				string resultString = responseReader.ReadLine();
				if (String.IsNullOrWhiteSpace(resultString))
				{
					bad = true;
				}
				else
				{
					nsbRawBuffer.AppendLine(resultString);
				}

                string singleDataString = responseReader.ReadLine();
                if (String.IsNullOrWhiteSpace(singleDataString))
				{
					bad = true;
				}
				else
				{
					nsbRawBuffer.AppendLine(singleDataString);
				}

				short resultInt = -1;

				if (!bad)
				{
					// The result code is the first character of the trimmed second line. For
					// example, " 3 ok" gives "3" and Result 3, while "x" fails to parse. The reply
					// is also rejected when the raw text starts with "<html>", ignoring case.
					string substring = singleDataString.Trim().Substring(0, 1);
					bad = !short.TryParse(substring, out resultInt) || nsbRawBuffer.ToString().StartsWith("<html>", StringComparison.InvariantCultureIgnoreCase);
				}
				
				if (bad)
				{
					// On a rejected reply, the rest of the stream and the bad-response message are
					// added to RawText for diagnosis, and Data stays null.
					IsValid = false;
					Message = lsBadResponse;	
					result = ResultEnum.BadResponse;

					nsbRawBuffer.AppendLine(responseReader.ReadToEnd());
					nsbRawBuffer.AppendLine(Message);
				}
				else
				{
					IsValid = true;
					result = (ResultEnum)resultInt;
					Data = responseReader.ReadLine();
					nsbRawBuffer.AppendLine(Data);
					Message = responseReader.ReadToEnd();
					nsbRawBuffer.AppendLine(Message);
				}

			}
			catch (Exception ex)
			{
				result = ResultEnum.Exception;

				if (String.IsNullOrEmpty(ex.Message))
				{
					Message = lsUnknownException;
				}
				else
				{
					Message = ex.Message;
				}

				nsbRawBuffer.Append(responseReader.ReadToEnd());
			}
			finally
			{
				RawText = nsbRawBuffer.ToString();
				// Covers a valid reply with an empty message body, which gets the no-response
				// text.
				if (String.IsNullOrEmpty(Message))
				{
					Message = lsUnknownError;
				}
			}
		}

        /// <summary>
        /// Replaces Result and stores the value it had in originalResult.
        /// </summary>
        public void AdjustResult(ResultEnum adjustedResult)
        {
            this.originalResult = this.Result;
            this.result = adjustedResult;
        }
	}
}
