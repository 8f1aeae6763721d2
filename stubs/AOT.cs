// Stand-in for Unity's AOT attribute that marks static methods native iOS code calls back.
namespace AOT
{
	public class MonoPInvokeCallbackAttribute : System.Attribute
	{
		public MonoPInvokeCallbackAttribute(System.Type type) { }
	}
}
