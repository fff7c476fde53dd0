using System.Reflection;

namespace Framework.Utils;

public static class ClassCollector
{
	/// <summary>
	/// The types in the assembly that derive from T and pass the filter.
	/// </summary>
	public static IEnumerable<Type> Get<T>(Assembly assy, Func<Type, bool> filter)
	{
		return assy.GetTypes().Where(x => x.IsSubclassOf(typeof(T)) && filter(x));
	}
}
