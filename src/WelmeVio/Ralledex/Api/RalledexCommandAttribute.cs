/*
 * Tags a property or field with a command name.
 */
using System;

namespace WelmeVio.Ralledex.Api
{
    /// <summary>
    /// AllowMultiple lets one member name several commands, as Password does for both --create and
    /// --attach.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class RalledexCommandAttribute : Attribute
    {
        public string CommandName { get; set; }
        public RalledexCommandAttribute()
        {
        }
        public RalledexCommandAttribute(string commandName):this()
        {
            this.CommandName = commandName;
        }

    }
}
