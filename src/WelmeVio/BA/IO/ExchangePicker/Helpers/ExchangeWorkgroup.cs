/*
 * Holds only the name of a network group that EPHelper2 classed as a workgroup because its PDC
 * lookup failed.
 */
using System;
using WelmeVio.UserId;

namespace WelmeVio.BA.IO.ExchangePicker.Helpers
{
    [Serializable]
    public class ExchangeWorkgroup
    {
        private string name;

        public ExchangeWorkgroup(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }
    }
}
