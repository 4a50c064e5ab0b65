using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace Renraro.ShopifyConnector.RenraroApi
{
	[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
	[ServiceContract(Namespace = "http://renraro.com/", ConfigurationName = "Renraro.ShopifyConnector.RenraroApi.GetDataSoap")]
	public interface GetDataSoap
	{
		[OperationContract(Action = "http://renraro.com/ExecuteQuery", ReplyAction = "*")]
		Task<ExecuteQueryResponse> ExecuteQueryAsync(ExecuteQueryRequest request);

		[OperationContract(Action = "http://renraro.com/GetVersion", ReplyAction = "*")]
		Task<GetVersionResponse> GetVersionAsync(GetVersionRequest request);
	}

	[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
	[DebuggerStepThrough]
	[MessageContract(IsWrapped = false)]
	public class ExecuteQueryRequest
	{
		[MessageBodyMember(Name = "ExecuteQuery", Namespace = "http://renraro.com/", Order = 0)]
		public ExecuteQueryRequestBody Body;
	}

	[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
	[DebuggerStepThrough]
	[DataContract(Namespace = "http://renraro.com/")]
	public class ExecuteQueryRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public string query;
	}

	[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
	[DebuggerStepThrough]
	[MessageContract(IsWrapped = false)]
	public class ExecuteQueryResponse
	{
		[MessageBodyMember(Name = "ExecuteQueryResponse", Namespace = "http://renraro.com/", Order = 0)]
		public ExecuteQueryResponseBody Body;
	}

	[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
	[DebuggerStepThrough]
	[DataContract(Namespace = "http://renraro.com/")]
	public class ExecuteQueryResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public string ExecuteQueryResult;
	}

	[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
	[DebuggerStepThrough]
	[MessageContract(IsWrapped = false)]
	public class GetVersionRequest
	{
		[MessageBodyMember(Name = "GetVersion", Namespace = "http://renraro.com/", Order = 0)]
		public GetVersionRequestBody Body;
	}

	[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
	[DebuggerStepThrough]
	[DataContract]
	public class GetVersionRequestBody
	{
	}

	[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
	[DebuggerStepThrough]
	[MessageContract(IsWrapped = false)]
	public class GetVersionResponse
	{
		[MessageBodyMember(Name = "GetVersionResponse", Namespace = "http://renraro.com/", Order = 0)]
		public GetVersionResponseBody Body;
	}

	[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
	[DebuggerStepThrough]
	[DataContract(Namespace = "http://renraro.com/")]
	public class GetVersionResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public string GetVersionResult;
	}

	[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
	[DebuggerStepThrough]
	public class GetDataSoapClient : ClientBase<GetDataSoap>, GetDataSoap
	{
		public enum EndpointConfiguration
		{
			GetDataSoap
		}

		public GetDataSoapClient(EndpointConfiguration endpointConfiguration, string remoteAddress)
			: base(GetBindingForEndpoint(endpointConfiguration, remoteAddress), new EndpointAddress(remoteAddress))
		{
		}

		Task<ExecuteQueryResponse> GetDataSoap.ExecuteQueryAsync(ExecuteQueryRequest request)
		{
			return Channel.ExecuteQueryAsync(request);
		}

		public Task<ExecuteQueryResponse> ExecuteQueryAsync(string query)
		{
			return ((GetDataSoap)this).ExecuteQueryAsync(new ExecuteQueryRequest { Body = new ExecuteQueryRequestBody { query = query } });
		}

		Task<GetVersionResponse> GetDataSoap.GetVersionAsync(GetVersionRequest request)
		{
			return Channel.GetVersionAsync(request);
		}

		public Task<GetVersionResponse> GetVersionAsync()
		{
			return ((GetDataSoap)this).GetVersionAsync(new GetVersionRequest { Body = new GetVersionRequestBody() });
		}

		private static Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration, string remoteAddress)
		{
			if (endpointConfiguration == EndpointConfiguration.GetDataSoap)
			{
				var result = new BasicHttpBinding
				{
					MaxBufferSize = int.MaxValue,
					ReaderQuotas = XmlDictionaryReaderQuotas.Max,
					MaxReceivedMessageSize = int.MaxValue,
					AllowCookies = true
				};
				if (remoteAddress.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
					result.Security.Mode = BasicHttpSecurityMode.Transport;
				return result;
			}
			throw new InvalidOperationException($"Could not find endpoint with name '{endpointConfiguration}'.");
		}
	}
}
