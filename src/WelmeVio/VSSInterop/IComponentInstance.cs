/*
 * One component instance: its type and identity, its own instance id, and flags for explicit
 * inclusion and dummy entries.
 */
using System;

namespace WelmeVio.VSSInterop
{
    public interface IComponentInstance : IComponentWithType, IComponent
    {
        Guid InstanceId { get; }

        bool CanBeExplicitlyIncluded { get; }

        bool IsDummy { get; }
    }
}
