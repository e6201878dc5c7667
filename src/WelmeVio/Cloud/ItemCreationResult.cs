/*
 * Pairs an item with a flag telling whether it was newly created.
 */
namespace WelmeVio.Cloud;

public struct ItemCreationResult<TItem>
{
    public bool Created;
    public TItem Item;
}
