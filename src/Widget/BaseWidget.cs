/*
 * Base class for MudBlazor widgets hosted in a cascaded WidgetItem. A dirty flag makes the first
 * render, and each render after Invalidate, run Reload, which marks the owner as loading around
 * the subclass's OnReload hook. Edit and Export only forward to overridable hooks.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Solvolia.Widget;

public abstract class BaseWidget : MudComponentBase
{
    private bool _bDirty = true;
    private bool _bInvalidateRecursionBlocker;

	[CascadingParameter]
	protected WidgetItem OwnerItem { get; set; } = null!;
	public abstract string Title { get; }
	public virtual bool HasEdit => false;
	public virtual bool HasExport => false;
	public int WidgetId { get; set; }
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (_bDirty)
		{
			// The flag is cleared before awaiting Reload, so a render that lands during the await
			// does not start a second reload.
			_bDirty = false;
			await Reload();
		}

		await base.OnAfterRenderAsync(firstRender);
	}
	protected T GetData<T>(string sKey)
	{
		return OwnerItem.GetData<T>(sKey);
	}

	protected async Task Reload()
	{
		// When CanReload is false, IsLoading is left alone and no rerender is requested.
		if (!CanReload()) return;

		OwnerItem.IsLoading = true;
		await OnReload();
		OwnerItem.IsLoading = false;
		StateHasChanged();
	}
	protected virtual bool CanReload() { return true; }
	protected virtual Task OnReload() { return Task.CompletedTask; }
	/// <summary>
	/// The blocker stops a re-entrant Invalidate, such as one reached back through
	/// OwnerItem.Invalidate, from looping.
	/// </summary>
	public void Invalidate(bool bUpdtStorage=true)
	{
		if (_bInvalidateRecursionBlocker) return;

		_bInvalidateRecursionBlocker = true;
		OwnerItem.Invalidate(bUpdtStorage);
		_bDirty = true;
		StateHasChanged();
		_bInvalidateRecursionBlocker = false;
	}
	public virtual void OnUpdtStore(WidgetStore store) { }
	public async Task<bool> Edit() { return await OnEdit(); }
	protected virtual Task<bool> OnEdit() { return Task.FromResult(false); }
	public async Task Export() {  await OnExport(); }
	protected virtual Task OnExport() { return Task.CompletedTask; }
}
