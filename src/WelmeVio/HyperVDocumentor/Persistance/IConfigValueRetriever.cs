/*
 * Looks up a string by key and parameter; each implementation decides how to use both.
 */
namespace WelmeVio.HyperVDocumentor.Persistance
{
    public interface IConfigValueRetriever
    {
        string GetValue(string key, string parameter);
    }
}
