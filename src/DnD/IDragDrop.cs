/*
 * Coordinates drag and drop between nested components. Each handler cascades itself to its
 * children, so a nested handler sees its enclosing one as ParentHandler. CallDragStart records the
 * dragged item, CallDragEnterAt asks whether a target accepts it, and CallDropAt performs the
 * drop. In each case the parent is asked before the handler itself.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;

namespace Solvolia.DnD;

public class DnDEventArgs : EventArgs {
	public object Src { get; set; }
	public object Trg { get; set; }

	public T? GetSrc<T>() where T : class => Src as T;
	public T? GetTrg<T>() where T : class => Trg as T;
	
	public bool IsValid { get; set; } = true;
};

public class DragDropHandlerParent : ComponentBase {
	[CascadingParameter]
	private DragDropHandlerParent? ParentHandler { get; set; }

	private object? _dragged;

	[Parameter]
	public RenderFragment? ChildContent { get; set; }
	
	[Parameter]
	public EventCallback<DnDEventArgs> OnDragStart { get; set; }
	
	[Parameter]
	public EventCallback<DnDEventArgs> OnCanDrop { get; set; }

	[Parameter]
	public EventCallback<DnDEventArgs> OnDrop { get; set; }

	/// <summary>
	/// Reads fall back up the handler chain and writes propagate up it, so every ancestor sees the
	/// same dragged item.
	/// </summary>
	public object? Dragged {
		get {
			return _dragged ?? ParentHandler?.Dragged;
		}
		private set {
			_dragged = value;
			if(ParentHandler != null)
				ParentHandler.Dragged = value;
		}
	}

	public bool CallDragStart(object item) {
		DnDEventArgs arg = new DnDEventArgs {
			Src = item
		};
		// The callback is not awaited, so a veto counts only if the handler sets IsValid before
		// its first await.
		_ = OnDragStart.InvokeAsync(arg);
		if(!arg.IsValid)
			return false;
		Dragged = item;
		return true;
	}

	public void CallDragEnded() {
		Dragged = null;
	}

	
	public bool CallDragEnterAt(object atItem) {
		if(Dragged == null)
			return false;
		if(Equals(atItem, Dragged))
			return false;
		
		DnDEventArgs arg = new DnDEventArgs {
			Src = Dragged,
			Trg = atItem
		};
		if(ParentHandler != null) {
			// A parent with no OnCanDrop bound leaves IsValid true, so it accepts.
			_ = ParentHandler.OnCanDrop.InvokeAsync(arg);
			if(arg.IsValid)
				return true;
		}
		// Reset here because the parent's handler may have set it to false.
		arg.IsValid = true;
		_ = OnCanDrop.InvokeAsync(arg);
		if(!arg.IsValid)
			return false;
		return true;
	}

	public void CallDropAt(object atItem) {
		if(Dragged == null)
			return;
		if(Equals(atItem, Dragged))
			return;
		DnDEventArgs arg = new DnDEventArgs {
			Src = Dragged,
			Trg = atItem
		};
		bool bProcessed = false;
		if(ParentHandler != null) {
			_ = ParentHandler.OnCanDrop.InvokeAsync(arg);
			if(arg.IsValid) {
				bProcessed = true;
				// The parent drops with its own OnDrop, and its Dragged is the same item because
				// the setter propagated it.
				ParentHandler.CallDropAt(atItem);
			}
		}
		if(!bProcessed) {
			arg.IsValid = true;
			_ = OnCanDrop.InvokeAsync(arg);
			if(arg.IsValid) {
				bProcessed = true;
				_ = OnDrop.InvokeAsync(arg);
			}
		}
		// Clears this handler and all ancestors, even when nothing accepted the drop.
		Dragged = null;
	}

	/// <summary>
	/// Cascading this instance is what fills ParentHandler in nested handlers.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		builder.OpenComponent<CascadingValue<DragDropHandlerParent>>(0);
		builder.AddComponentParameter(1, "Value", this);
		builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content => content.AddContent(3, ChildContent)));
		builder.CloseComponent();
	}
}
