using System.Reflection;

namespace Framework.Utils;

/// <summary>
/// While alive, an assembly that fails to load is looked for as "{name}.dll" in the folder of the
/// given assembly, else of the running one.
/// </summary>
public sealed class AssyResolver : IDisposable
{
	private readonly string _sDir;

	public AssyResolver() : this(Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly())
	{
	}

	public AssyResolver(Assembly assy)
	{
		_sDir = Path.GetDirectoryName(assy.Location) ?? AppContext.BaseDirectory;
		AppDomain.CurrentDomain.AssemblyResolve += OnResolve;
	}

	private Assembly? OnResolve(object? sender, ResolveEventArgs args)
	{
		string sPath = Path.Combine(_sDir, new AssemblyName(args.Name).Name + ".dll");
		return File.Exists(sPath) ? Assembly.LoadFrom(sPath) : null;
	}

	public void Dispose()
	{
		AppDomain.CurrentDomain.AssemblyResolve -= OnResolve;
	}
}
