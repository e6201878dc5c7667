/*
 * Lets a component expose its child components, so callers can walk the hierarchy recursively.
 */
using System.Collections.Generic;

namespace WelmeVio.VSSInterop
{
    public interface IComponentTree : IComponent
    {
        IEnumerable<IComponentTree> Children { get; }
    }
}
