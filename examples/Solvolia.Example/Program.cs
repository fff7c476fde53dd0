using Framework.Core.Proj;
using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor.Services;
using Solvolia.Example;
using Solvolia.Example.Components;
using Solvolia.Utils;

var builder = WebApplication.CreateBuilder(args);
// Serves MudBlazor's and the library's static files from the build output in every environment.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddMudServices();
builder.Services.AddLayoutService();
builder.Services.AddFlags();
builder.Services.AddScoped<NavMgr>();
builder.Services.AddSingleton<IProjectServiceBase, ExampleProjectService>();
builder.Services.AddAuthorizationCore();
builder.Services.AddCascadingAuthenticationState();
builder.Services.AddScoped<AuthenticationStateProvider, SignInStandIn>();

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();

namespace Solvolia.Example
{
	/// <summary>
	/// The host's project service: one current project.
	/// </summary>
	public class ExampleProjectService : IProjectServiceBase
	{
		public ProjDTO? CurrentProj { get; } = new() { Description = "Example project: a dashboard of Solvolia widgets." };
	}
}
