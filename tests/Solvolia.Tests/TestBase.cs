using Framework.Core.Proj;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using MudBlazor.Services;
using Solvolia.Utils;
using Solvolia.Widget;

namespace Solvolia.Tests;

/// <summary>
/// Registers the services as a host app does; the browser's localStorage and the host's project
/// service are doubles.
/// </summary>
public abstract class TestBase : BunitContext, IAsyncLifetime
{
	protected readonly LocalStorageJs Js;

	protected TestBase()
	{
		JSInterop.Mode = JSRuntimeMode.Loose;
		Services.AddMudServices();
		Services.AddLayoutService();
		Services.AddScoped<NavMgr>();
		Services.AddSingleton<IDataProtectionProvider>(new EphemeralDataProtectionProvider());
		Services.AddScoped<ProtectedLocalStorage>();
		Js = new LocalStorageJs(JSInterop.JSRuntime);
		Services.AddSingleton<IJSRuntime>(Js);
		Services.AddSingleton<IProjectServiceBase>(new TestProjectService());
	}

	// MudBlazor's services only dispose asynchronously.
	Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;
	Task IAsyncLifetime.DisposeAsync() => DisposeAsync().AsTask();
}

public class TestProjectService : IProjectServiceBase
{
	public ProjDTO? CurrentProj { get; } = new() { Description = "The test project" };
}

/// <summary>
/// The browser's localStorage; every other call goes to bUnit's JS interop.
/// </summary>
public sealed class LocalStorageJs(IJSRuntime inner) : IJSRuntime
{
	public readonly Dictionary<string, string> Items = [];

	public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) => InvokeAsync<TValue>(identifier, CancellationToken.None, args);

	public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
	{
		string sKey = args?.FirstOrDefault() as string ?? "";
		switch (identifier)
		{
			case "localStorage.setItem": Items[sKey] = (string)args![1]!; return default;
			case "localStorage.removeItem": Items.Remove(sKey); return default;
			case "localStorage.getItem": return new((TValue)(object)Items.GetValueOrDefault(sKey)!);
			default: return inner.InvokeAsync<TValue>(identifier, cancellationToken, args);
		}
	}
}

/// <summary>
/// A widget as a host app writes one: data from its store, Edit and Export, and a reload the test
/// finishes by hand.
/// </summary>
public class NoteWidget : BaseWidget
{
	public const string WidgetName = "Note";
	public override string Title => "Note title";
	public override bool HasEdit => true;
	public override bool HasExport => true;
	public TaskCompletionSource Reloading = new();
	public int Exports;

	protected override Task OnReload() => Reloading.Task;
	protected override Task<bool> OnEdit() => Task.FromResult(true);
	protected override Task OnExport() { Exports++; return Task.CompletedTask; }
	public override void OnUpdtStore(WidgetStore store) => store.Data["text"] = "edited";

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.AddContent(0, "Text: " + GetData<string>("text"));
	}
}
