// Stands in for ServiceStack v3's Markdown support (ServiceStack.Markdown, the MarkdownFormat
// plugin of ServiceStack.WebHost.Endpoints.Formats; no package registry serves v3 here): as the web
// service part (050) uses it, a plugin answering in text/markdown and the base of a markdown page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ServiceStack.ServiceHost;

namespace ServiceStack.WebHost.Endpoints.Formats
{
	/// <summary>Answers a request asking for text/markdown with the response's properties as a markdown list.</summary>
	public class MarkdownFormat : IPlugin
	{
		public const string ContentType = "text/markdown";

		public void Register(IAppHost appHost)
		{
			appHost.ContentTypeFilters.Register(ContentType, SerializeToStream, (type, stream) => ServiceStack.Text.JsonSerializer.DeserializeFromStream(type, stream));
		}

		public static void SerializeToStream(IRequestContext requestContext, object dto, Stream stream)
		{
			var writer = new StreamWriter(stream);
			if (dto != null)
			{
				writer.WriteLine("# " + dto.GetType().Name);
				writer.WriteLine();
				foreach (var property in dto.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
				{
					writer.WriteLine("- **{0}**: {1}", property.Name, property.GetValue(dto, null));
				}
			}
			writer.Flush();
		}
	}
}

namespace ServiceStack.Markdown
{
	/// <summary>Base of a markdown page: the values the page is rendered with are in ScopeArgs.</summary>
	public abstract class MarkdownViewBase
	{
		public Dictionary<string, object> ScopeArgs { get; set; }

		/// <summary>Runs before the page renders; the scope values are there from here on.</summary>
		public virtual void OnLoad()
		{
			if (ScopeArgs == null)
			{
				ScopeArgs = new Dictionary<string, object>();
			}
		}
	}
}
