/*
 * Copy-and-modify helper: the action mutates a fresh clone, and that clone is returned instead of
 * the original.
 */
using System;

namespace WelmeVio.Functional
{
    public static class Cloneable
    {
        public static T With<T>(this T imm, Action<T> a)
            where T : ICloneable<T>
        {
            var clone = imm.Clone();
            a(clone);
            return clone;
        }
    }
}
