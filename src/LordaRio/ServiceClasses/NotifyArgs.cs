namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// A command's data for one workspace (a browse or search tab), named by its id.
    /// </summary>
    public class NotifyArgs
    {
        public int WorkspaceId;
        public object Data;

        public NotifyArgs(int workspaceId, object data)
        {
            WorkspaceId = workspaceId;
            Data = data;
        }
    }
}
