/*
 * Recipient addresses and the send policy for emails, with the policy serialized as its enum name.
 */
using WelmeVio.BA.BackupReporting;
using System.Collections.Generic;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace WelmeVio.BA.WebAPI.Models.Settings
{
    public class EmailSettings
    {
        public List<string> EmailAddresses { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public EmailSendPolicy SendPolicy { get; set; }
    }
}
