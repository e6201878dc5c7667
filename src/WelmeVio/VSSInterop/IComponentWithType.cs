/*
 * Adds the component's ComponentType to the identity members inherited from IComponent.
 */
namespace WelmeVio.VSSInterop
{
    public interface IComponentWithType : IComponent
    {
        ComponentType Type { get; }
    }
}
