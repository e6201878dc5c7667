using System;
using System.Linq;
using WelmeVio.BA.WebServices.Incidents;
using WelmeVio.Tests.SettingsTests;
using Xunit;

namespace WelmeVio.Tests.BA
{
	[Collection("Settings directory")]
	public class IncidentLogTests
	{
		public IncidentLogTests(SettingsDirectory directory)
		{
		}

		[Fact]
		public void AnExceptionIsKeptAsAnUnsentIncidentUntilMarkedAsLogged()
		{
			Exception thrown;
			try
			{
				throw new InvalidOperationException("outer", new ArgumentException("inner"));
			}
			catch (Exception e)
			{
				thrown = e;
			}

			Incident incident = IncidentLog.CreateForException(thrown);

			IncidentItem unsent = IncidentLog.GetUnsent().Incidents.Single(i => i.TimeObject == incident.Item.TimeObject);
			ExceptionIncidentData data = Assert.IsType<ExceptionIncidentData>(unsent.Data);
			Assert.Equal(new[] { "outer", "inner" }, data.Chain.Select(c => c.Message).ToArray());

			IncidentLog.MarkIncidentsAsLogged(new[] { unsent });

			Assert.DoesNotContain(IncidentLog.GetUnsent().Incidents, i => i.TimeObject == incident.Item.TimeObject);
			Assert.True(new Incident(incident.Item.TimeObject.Ticks).IsLogged);
		}
	}
}
