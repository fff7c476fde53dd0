using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using System.Linq;

namespace Solvolia.Proj;

public class ProjAuthorizeView : AuthorizeView {

	[Parameter]
	public bool Proj { get; set; } = true;

	/// <summary>
	/// Comma separated permissions required to show the content.
	/// </summary>
	[Parameter]
	public string? Permissions { get; set; }

	/// <summary>
	/// Lets the wrapped AuthorizeView render through the overridden BuildRenderTree.
	/// </summary>
	private RenderFragment RenderBase() => builder => base.BuildRenderTree(builder);
	
	protected override void OnParametersSet() {
		// "a, b" becomes ["a","b"]; blanks and spaces are dropped.
		string[] rls = Permissions != null ? Permissions.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) : [];
		// With Proj set, each permission becomes a "PW" prefixed role; no permissions means the
		// bare "PW" role. Without Proj, an empty list leaves Roles unset, so any signed-in user passes.
		if(Proj)
			Roles = rls.Length == 0 ? $"PW" : string.Join(",", rls.Select(x=> $"PW{x}"));
		else
			Roles = rls.Length == 0 ? null : string.Join(",", rls.Select(x=> $"{x}"));
		// Roles must be assigned before the base call, which reads them.
		base.OnParametersSet();
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		builder.AddContent(0, RenderBase());
	}
}
