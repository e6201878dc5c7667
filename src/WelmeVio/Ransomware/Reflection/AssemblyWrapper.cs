/*
 * Gives access to the application base directory and to the executing and entry assemblies through
 * an interface, so callers can replace them.
 */
using System;
using System.Reflection;

namespace WelmeVio.Ransomware.Reflection
{
    public class AssemblyWrapper : IAssemblyWrapper
    {
        #region IAssemblyWrapper Members

        public string BaseDirectory => AppDomain.CurrentDomain.BaseDirectory;

        public Assembly GetExecutingAssembly()
        {
            return Assembly.GetExecutingAssembly();
        }

        public Assembly GetEntryAssembly()
        {
            return Assembly.GetEntryAssembly();
        }

        #endregion
    }
}
