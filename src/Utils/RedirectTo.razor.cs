/*
 * Navigates to Url on initialization unless the current page already matches it.
 */
using Microsoft.AspNetCore.Components;

namespace Solvolia.Utils;

public class RedirectTo : ComponentBase {
	[EditorRequired]
	[Parameter]
	public string? Url { get; set; }

	[Inject]
	private NavigationManager NavMgr { get; set; }
	
	protected override void OnInitialized() {
		try {
			string sUrl = NavMgr.ToBaseRelativePath(NavMgr.Uri);
			// Adds the missing leading slash so "/login" matches; any exception leaves the page
			// unchanged.
			if(Url.StartsWith('/') && !sUrl.StartsWith('/'))
				sUrl = "/" + sUrl;
			if(sUrl != Url)
				NavMgr.NavigateTo(Url);
		}
		catch{}
	}
}
