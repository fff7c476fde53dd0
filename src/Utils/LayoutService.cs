/*
 * Holds the per-circuit dark-mode choice and the theme, and persists that choice in browser
 * storage. It maps chart and palette colour names to colour strings for the current mode. Setup
 * must be awaited before IsDarkMode reflects the stored value.
 */
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Charts;
using MudBlazor.Utilities;
using System.Threading.Tasks;

namespace Solvolia.Utils;

public class LayoutService {
	private readonly LocalStorageUtil _storage;
	private const string DarkModeKey = "DarkMode";

	private bool _bIsDarkMode;
	
	public bool IsDarkMode {
		get => _bIsDarkMode;
		// Storage is written only on an actual change, and the write is not awaited.
		set {
			if(_bIsDarkMode == value)
				return;
			_bIsDarkMode = value;
			_storage.SetAsync(DarkModeKey, _bIsDarkMode);
		}
	}
	public MudTheme Theme { get; set; } = new MudTheme();
	public Palette Palette => IsDarkMode ? Theme.PaletteDark : Theme.PaletteLight;

	public LayoutService(LocalStorageUtil storage) {
		_storage = storage;
	}
	
	public async Task Setup() {
		// A missing or unreadable entry yields false; a stored true passes through the setter and
		// is written back once.
		IsDarkMode = await _storage.GetAsync<bool>(DarkModeKey);
	}
	
	/// <summary>
	/// Axis and grid colours follow the mode, while Graph1 to Graph8 take default chart palette
	/// entries 0 to 7 in either mode.
	/// </summary>
	public string GetColor(GraphColor col) {
		return col switch {
			GraphColor.AxisLine => (string)(IsDarkMode ? (MudColor)Theme.PaletteDark.GrayLight : Theme.PaletteLight.Dark),
			GraphColor.AxisText => (string)(IsDarkMode ? (MudColor)Theme.PaletteDark.GrayLight : Theme.PaletteLight.Dark),
			GraphColor.Grid => IsDarkMode ? Theme.PaletteDark.GrayDefault : Theme.PaletteLight.DarkLighten,
			GraphColor.Graph1 => GetChartColor(0),
			GraphColor.Graph2 => GetChartColor(1),
			GraphColor.Graph3 => GetChartColor(2),
			GraphColor.Graph4 => GetChartColor(3),
			GraphColor.Graph5 => GetChartColor(4),
			GraphColor.Graph6 => GetChartColor(5),
			GraphColor.Graph7 => GetChartColor(6),
			GraphColor.Graph8 => GetChartColor(7),
			_ => "transparent"
		};
	}

	public string GetChartColor(int ndx) {
		// A fresh ChartOptions supplies the default palette; an index past its end throws.
		return new ChartOptions().ChartPalette[ndx];
	}

	public string GetColor(Color col) {
		return col switch {
			Color.Primary => (string)Palette.Primary,
			Color.Secondary => (string)Palette.Secondary,
			Color.Tertiary => (string)Palette.Tertiary,
			Color.Info => (string)Palette.Info,
			Color.Success => (string)Palette.Success,
			Color.Warning => (string)Palette.Warning,
			Color.Error => (string)Palette.Error,
			Color.Dark => (string)Palette.Dark,
			_ => "transparent"
		};
	}
}

public static class LayoutServiceEx {
	

	/// <summary>
	/// Add Layout Service under the scoped lifetime instance.
	/// </summary>
	/// <param name="services"></param>
	public static void AddLayoutService(this IServiceCollection services) {
		// Both are scoped, so each circuit has its own mode and storage access.
		services.AddScoped<LayoutService>();
		services.AddScoped<LocalStorageUtil>();
	}
}
