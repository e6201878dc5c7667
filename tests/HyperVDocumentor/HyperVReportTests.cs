using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using WelmeVio.HyperVDocumentor.Business;
using WelmeVio.HyperVDocumentor.Facade;
using Xunit;

namespace WelmeVio.Tests.HyperVDocumentorTests
{
	public class HyperVReportTests : IDisposable
	{
		private readonly string _host = Path.Combine(Path.GetTempPath(), "hyperv-host-" + Guid.NewGuid().ToString("N"));

		// A machine's configuration file as the Hyper-V host keeps it in its "Virtual Machines" folder.
		private const string MachineConfig = @"<?xml version='1.0'?>
<configuration>
  <properties>
    <name type='string'>Mail &amp; Files</name>
    <notes type='string'>front office</notes>
    <global_id type='string'>4A1B2C3D-0000-1111-2222-333344445555</global_id>
  </properties>
  <settings>
    <bios><num_lock type='bool'>True</num_lock><boot><device1 type='string'>CD</device1><device0 type='string'>IDE</device0></boot></bios>
    <memory><bank><size type='integer'>2048</size></bank></memory>
    <processors><count type='integer'>2</count><limit_cpuid type='bool'>False</limit_cpuid><weight type='integer'>100</weight><limit type='integer'>75000</limit><reservation type='integer'>10000</reservation></processors>
  </settings>
  <_83F8638B-8DCA-4152-9EDA-2CA8B33039B4_>
    <ElementName type='string'>IDE Controller</ElementName>
    <controller0><drive0><type type='string'>NONE</type><pathname type='string'></pathname></drive0></controller0>
  </_83F8638B-8DCA-4152-9EDA-2CA8B33039B4_>
  <com><port1><connection type='string'></connection></port1></com>
  <manifest>
    <vdev001><name type='string'>Microsoft Heartbeat Component</name><instance type='string'>H1</instance></vdev001>
    <vdev002><name type='string'>Microsoft Time Synchronization Component</name><instance type='string'>T1</instance></vdev002>
  </manifest>
  <_T1_><EnabledState type='integer'>3</EnabledState></_T1_>
  <global_settings>
    <power><host_startup><action type='integer'>1</action><delay type='integer'>0</delay></host_startup><host_shutdown type='integer'>1</host_shutdown></power>
    <snapshots><list><size type='integer'>0</size></list></snapshots>
  </global_settings>
</configuration>";

		private const string ReportXslt = @"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>
  <xsl:output method='html' omit-xml-declaration='yes'/>
  <xsl:template match='/GuestVmConfig'>
    <div><xsl:value-of select='Name'/>: <xsl:value-of select='Memory'/> MB, <xsl:value-of select='count(IntegrationService)'/> services</div>
  </xsl:template>
</xsl:stylesheet>";

		public HyperVReportTests()
		{
			Directory.CreateDirectory(_host);
			File.WriteAllText(Path.Combine(_host, "4A1B2C3D-0000-1111-2222-333344445555.xml"), MachineConfig);
		}

		public void Dispose()
		{
			Directory.Delete(_host, true);
		}

		[Fact]
		public void ReportDocumentsEachMachineOfTheHost()
		{
			List<GuestVmConfig> machines = GuestVirtualMachineService.GetGuestVmConfig(_host);

			GuestVmConfig machine = Assert.Single(machines);
			Assert.Equal("Mail & Files", machine.Name);
			Assert.Equal(2048, machine.MemorySetting.Memory);
			Assert.Equal(75, machine.ProcessorSetting.VirtualMachineLimitPercent);
			Assert.Equal(new[] { "IDE", "CD" }, machine.BiosSetting.BootOrder.ConvertAll(d => d.BootDeviceName));
			Assert.Equal(2, machine.IntegrationServices.Count);
			Assert.False(machine.IntegrationServices.Find(s => s.ServiceDescription == "Time synchronization").ServiceOffered);

			XslCompiledTransform xslt = new XslCompiledTransform();
			xslt.Load(XmlReader.Create(new StringReader(ReportXslt)));
			string report = GuestVirtualMachineService.GenerateHtmlReport(machines, null, xslt, null,
				"<h1>[ServerName]</h1><table>[VM_INFO]</table><table>[SNAPSHOT]</table>[CONTENT][HOSTSECURITY]", "HOST1");

			Assert.StartsWith("<h1>HOST1</h1>", report);
			Assert.Contains("<a href=\"#4A1B2C3D-0000-1111-2222-333344445555\">Mail & Files</a>", report);
			Assert.Contains("<div>Mail &amp; Files: 2048 MB, 2 services</div>", report);
			Assert.Contains("Latest running configuration", report);
		}
	}
}
