/*
 * Models for contacting support: the request with an optional diagnostics flag, a progress report
 * for sending it, and the support address to show.
 */
using WelmeVio.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Diagnostics.CodeAnalysis;

namespace WelmeVio.BA.WebAPI.Models
{
    public class ContactSupportDetails : IContactSupportDetails
    {
        public string Email { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public bool IncludeDiagnostics { get; set; }
    }

    public class ContactSupportProgress
    {
        /// <summary>
        /// A new instance starts at zero percent, status None and an empty error string, so
        /// LastError serializes as "" rather than null.
        /// </summary>
        public ContactSupportProgress()
        {
            Percent = 0;
            Status = OperationStatus.None;
            LastError = "";
        }

        public double Percent { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public OperationStatus Status { get; set; }

        public string LastError { get; set; }
    }

    public class ContactSupportSetup
    {
        public string SupportEmail { get; set; }
    }
}
