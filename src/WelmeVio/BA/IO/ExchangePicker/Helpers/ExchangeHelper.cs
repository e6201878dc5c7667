/*
 * Empty serializable class with a parameterless constructor and no state.
 */
using System;

#region Helpers

namespace WelmeVio.BA.IO.ExchangePicker.Helpers
{
    [Serializable]
    public class ExchangeHelper
    {
        public ExchangeHelper()
        {
        }
    }
}

#endregion
