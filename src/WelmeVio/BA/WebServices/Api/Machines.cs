/*
 * Declares a ServiceStack GET request for listing machines, plus the response that returns them.
 * The Machines type is both the request and the holder of machine lists and a link, so the
 * response nests two Machines objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using WelmeVio.Functional;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace WelmeVio.BA.WebServices.Api
{
    /// <summary>
    /// Both routes bind to this class, but only the second supplies SiteId from the path, so on the
    /// first route it stays null.
    /// </summary>
    [Route("/machines", Summary = "Get list of machine details", Notes = "Get a list of all machines being managed by MultiSite Manager on the local site", Verbs = "GET")]
    [Route("/sites/{SiteId}/machines", Summary = "Get list of machines on a site", Notes = "Get the list of machines being managed by a particular site",Verbs = "GET")]
    [RequiredSitePermission]
    [Authenticate]
    public class Machines : IReturn<MachinesResponse>, IHasSiteId
    {
        [ApiMember(Description = "Site ID", DataType = "string", ParameterType = "path", IsRequired = false)]
        public String SiteId { get; set; }

        [ApiMember(Description = "Ping each machine to ensure that all details are up-to-date", DataType = "boolean", ParameterType = "query", IsRequired = false)]
        public Boolean Ping { get; set; }

        [ApiMember(Description = "Should the results include machines on all subsites?", DataType = "boolean", ParameterType = "query", IsRequired = false)]
        public Boolean IncludeSubsites { get; set; }

        /// <summary>
        /// Unlike the members above, these carry no ApiMember attribute, so they are documented as
        /// result data rather than request parameters.
        /// </summary>
        [Description("List of machines")]
        public List<Machine> MachinesList { get; set; }
        [Description("List of provisional machines")]
        public List<Machine> ProvisionalMachinesList { get; set; }
        
        [Description("Link to add a new machine")]
        public Link NewMachineLink { get; set; }
    }
    
    public class MachinesResponse : IHasResponseStatus
    {
        [Description("Machines list")]
        public Machines Machines { get; set; }
        [Description("Provisional Machines list")]
        public Machines ProvisionalMachines { get; set; }
        /// <summary>
        /// Implementing IHasResponseStatus lets ServiceStack put error details in ResponseStatus
        /// when the request fails.
        /// </summary>
        [ResponseStatusDescription]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
