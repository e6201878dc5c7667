/*
 * Adds no members, so only those inherited from BaseDefinition apply.
 */
namespace WelmeVio.HyperVDocumentor.Business
{
    public class TaskDefinition : BaseDefinition
    {
    }
}
