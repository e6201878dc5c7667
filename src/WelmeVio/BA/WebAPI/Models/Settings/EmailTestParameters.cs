/*
 * List of addresses that a test email is sent to.
 */
using System.Collections.Generic;

namespace WelmeVio.BA.WebAPI.Models.Settings
{
    public class EmailTestParameters
    {
        public List<string> EmailAddresses { get; set; }
    }
}
