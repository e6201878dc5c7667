/*
 * Adds a caption string to the writer id, logical path and name inherited from IComponent.
 */
namespace WelmeVio.VSSInterop
{
    public interface IComponentWithCaption : IComponent
    {
        string Caption { get; }
    }
}
