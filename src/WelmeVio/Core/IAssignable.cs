namespace WelmeVio.Core
{
    /// <summary>
    /// An object whose settings can be copied from another object of the same contract.
    /// </summary>
    public interface IAssignable<T>
    {
        void Assign(T other);
    }
}
