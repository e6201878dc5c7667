/*
 * Root object that a key-info JSON reply is deserialized into.
 */
using System.Collections.Generic;

namespace WelmeVio.BA.WebServices
{
    public class KeyInfoList
    {
        public List<KeyInfoData> keys { get; set; }
    }
}
