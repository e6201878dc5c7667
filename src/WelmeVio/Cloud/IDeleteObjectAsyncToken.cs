/*
 * Per-call delete counters keyed by a name string: the single-object token tracks locked objects,
 * while the batch token adds totals, errors, Clear, and BeforeDelete/AfterDelete passing an opaque
 * context between them.
 */
namespace WelmeVio.Cloud
{
    public interface IDeleteObjectAsyncToken
    {
        void AddLocked(string objectNamesFirst, int locked);

        int GetLocked(bool all);
    }

    public interface IDeleteObjectsAsyncToken : IDeleteObjectAsyncToken
    {
        void AddTotal(string objectNamesFirst, int total);

        int GetTotal(bool all);

        void AddErrors(string objectNamesFirst, int errors);

        int GetErrors(bool all);

        void Clear();

        object BeforeDelete(string contextName);

        void AfterDelete(object context, int deleted);
    }
}
