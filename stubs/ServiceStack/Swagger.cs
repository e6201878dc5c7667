// Stands in for ServiceStack v3's Swagger API documentation attributes (ServiceStack.Api.Swagger; no
// package registry serves v3 here), as the web service parts (050, 052) use them.
using System;
using System.Linq;

namespace ServiceStack.Api.Swagger
{
	/// <summary>The values a DTO member takes, for the documentation: an enum's names.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public class ApiAllowableValuesAttribute : Attribute
	{
		public ApiAllowableValuesAttribute(string name, Type enumType)
		{
			Name = name;
			Type = "LIST";
			Values = Enum.GetNames(enumType);
		}

		public ApiAllowableValuesAttribute(string name, params string[] values)
		{
			Name = name;
			Type = "LIST";
			Values = values.ToArray();
		}

		public string Name { get; set; }
		public string Type { get; set; }
		public string[] Values { get; set; }
	}
}
