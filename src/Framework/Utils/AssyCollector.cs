using System.Reflection;

namespace Framework.Utils;

public static class AssyCollector
{
	/// <summary>
	/// The assembly in the file; one the app already runs is handed back as it is, so its types
	/// are the ones the app uses.
	/// </summary>
	public static Assembly GetAssy(string dllPath)
	{
		string? sName = AssemblyName.GetAssemblyName(dllPath).Name;
		return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == sName)
			?? Assembly.LoadFrom(dllPath);
	}
}
