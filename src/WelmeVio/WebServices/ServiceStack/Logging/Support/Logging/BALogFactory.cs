/*
 * Hands ServiceStack a new BALogger on each call, named by the type or type name given.
 */
namespace ServiceStack.Logging.Support.Logging
{
	public class BALogFactory : ILogFactory
	{
		public ILog GetLogger(System.Type type)
		{
			return new BALogger(type);
		}

		public ILog GetLogger(string typeName)
		{
			return new BALogger(typeName);
		}
	}
}
