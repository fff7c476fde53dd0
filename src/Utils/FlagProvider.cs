/*
 * Serves flag images as SVG text, looked up by lowercase culture name from a "flags" folder in the
 * web root under this assembly's static-content path. The culture list and each file's text are
 * read on first request. They are kept for the instance's lifetime, and AddFlags registers the
 * provider as a singleton.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Solvolia.Utils;

/// <summary>
/// Provide flag SVG as string. Reference to instance. to used Singleton.
/// </summary>
public class FlagProvider : IFlagProvider {
	private const string FlagsDir = "flags";
	private readonly IWebHostEnvironment _webHost;
	private string? _sPackageId;
	private List<string>? _cultures;
	private ConcurrentDictionary<string, string> _flags = new();

	/// <summary>
	/// Built once: "Company.Product" from the assembly attributes when both are non-empty,
	/// otherwise the assembly's simple name.
	/// </summary>
	private string PackageId {
		get {
			if(_sPackageId == null) {
				Assembly ass = Assembly.GetExecutingAssembly();
				string sCompany = ass.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty;
				string sProject = ass.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? string.Empty;
				if(!string.IsNullOrEmpty(sCompany) && !string.IsNullOrEmpty(sProject))
					_sPackageId = $"{sCompany}.{sProject}";
				else
					_sPackageId = ass.GetName().Name;
			}
			return _sPackageId;
		}
	}
	private string SubPath => $"/_content/{PackageId}/{FlagsDir}";

	/// <summary>
	/// Get enumerable cultures
	/// </summary>
	public IEnumerable<string> Cultures {
		get {
			// Computed once from the directory listing; a file named "DE.svg" yields "de".
			_cultures ??= _webHost.WebRootFileProvider
				.GetDirectoryContents(SubPath)
				.Where(x => x.Name.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
				.Select(x => Path.GetFileNameWithoutExtension(x.Name).ToLower())
				.ToList();
			return _cultures;
		}
	}

	/// <summary>
	/// Get Svg as string.
	/// </summary>
	/// <param name="sCulture"></param>
	/// <returns></returns>
	public string? this[string sCulture] {
		get {
			if(string.IsNullOrEmpty(sCulture))
				return null;
			// Lowercasing matches the list above, so "DE" and "de" share one cache entry and both
			// read ".../flags/de.svg".
			sCulture = sCulture.ToLower();
			if(_flags.TryGetValue(sCulture, out string? sFlag))
				return sFlag;
			// Unknown cultures return null without a file read, and nothing is cached for them.
			if(!Cultures.Contains(sCulture))
				return null;
			
			//Read and store to dictionary
			IFileInfo fInfo = _webHost.WebRootFileProvider.GetFileInfo($"{SubPath}/{sCulture}.svg");
			if(!fInfo.Exists)
				return null;		//Safeness check. 
			using StreamReader sr = new StreamReader(fInfo.CreateReadStream());
			sFlag = sr.ReadToEnd();
			_flags[sCulture] = sFlag;
			return sFlag;
		}
	}

	public FlagProvider(IWebHostEnvironment webHost) {
		_webHost = webHost;
	}
}

public static class FlagProviderEx {
	/// <summary>
	/// To add FlagProvider as IFlagProvider
	/// </summary>
	/// <param name="services"></param>
	public static void AddFlags(this IServiceCollection services) {
		services.AddSingleton<IFlagProvider, FlagProvider>();
	}
}
