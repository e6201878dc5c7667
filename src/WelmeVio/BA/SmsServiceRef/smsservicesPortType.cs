namespace WelmeVio.BA.SmsServiceRef {
	using System.ServiceModel;
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[System.ServiceModel.ServiceContractAttribute(Namespace="urn:smswsdl", ConfigurationName="SmsServiceRef.smsservicesPortType")]
	public interface smsservicesPortType {
		
		[System.ServiceModel.OperationContractAttribute(Action="urn:smswsdl#register", ReplyAction="*")]
		[System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
		[return: System.ServiceModel.MessageParameterAttribute(Name="response")]
		string register(string data);
		
		[System.ServiceModel.OperationContractAttribute(Action="urn:smswsdl#register", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name = "response")]
        System.Threading.Tasks.Task<string> registerAsync(string data);
		
		[System.ServiceModel.OperationContractAttribute(Action="urn:smswsdl#verify", ReplyAction="*")]
		[System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
		[return: System.ServiceModel.MessageParameterAttribute(Name="response")]
		string verify(string data);
		
		[System.ServiceModel.OperationContractAttribute(Action="urn:smswsdl#verify", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name = "response")]
        System.Threading.Tasks.Task<string> verifyAsync(string data);
		
		[System.ServiceModel.OperationContractAttribute(Action="urn:smswsdl#status", ReplyAction="*")]
		[System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
		[return: System.ServiceModel.MessageParameterAttribute(Name="response")]
		string status(string data);
		
		[System.ServiceModel.OperationContractAttribute(Action="urn:smswsdl#status", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name = "response")]
        System.Threading.Tasks.Task<string> statusAsync(string data);
		
		[System.ServiceModel.OperationContractAttribute(Action="urn:smswsdl#sync", ReplyAction="*")]
		[System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
		[return: System.ServiceModel.MessageParameterAttribute(Name="response")]
		string sync(string data);
		
		[System.ServiceModel.OperationContractAttribute(Action="urn:smswsdl#sync", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name = "response")]
        System.Threading.Tasks.Task<string> syncAsync(string data);
		
		[System.ServiceModel.OperationContractAttribute(Action="urn:smswsdl#invalidate", ReplyAction="*")]
		[System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
		[return: System.ServiceModel.MessageParameterAttribute(Name="response")]
		string invalidate(string data);
		
		[System.ServiceModel.OperationContractAttribute(Action="urn:smswsdl#invalidate", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name = "response")]
        System.Threading.Tasks.Task<string> invalidateAsync(string data);
		
		[System.ServiceModel.OperationContractAttribute(Action="urn:smswsdl#view", ReplyAction="*")]
		[System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
		[return: System.ServiceModel.MessageParameterAttribute(Name="response")]
		string view(string data);
		
		[System.ServiceModel.OperationContractAttribute(Action="urn:smswsdl#view", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name = "response")]
        System.Threading.Tasks.Task<string> viewAsync(string data);
		
		[System.ServiceModel.OperationContractAttribute(Action="urn:smswsdl#send", ReplyAction="*")]
		[System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
		[return: System.ServiceModel.MessageParameterAttribute(Name="response")]
		string send(string data);
		
		[System.ServiceModel.OperationContractAttribute(Action="urn:smswsdl#send", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name = "response")]
        System.Threading.Tasks.Task<string> sendAsync(string data);
	}
}
