/*
 * Declares an internal exception that carries only a message, passed straight to the base
 * Exception.
 */
using System;
using Lazarus;
using LazarusHelper;
using WelmeVio.Core;
using WelmeVio.Traverser;

namespace WelmeVio.VMInstantBoot
{
    internal class InstantBootError : Exception
    {
        public InstantBootError(string msg) : base(msg) { }
    }
}
