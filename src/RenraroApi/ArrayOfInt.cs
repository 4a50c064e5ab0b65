using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Renraro.ShopifyConnector.RenraroApi
{
	[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
	[DebuggerStepThrough]
	[CollectionDataContract(Name = "ArrayOfInt", Namespace = "http://renraro.com/", ItemName = "int")]
	public class ArrayOfInt : List<int> { }
}
