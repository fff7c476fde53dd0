using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Solvolia.DnD
{
    public class DropHandler : Microsoft.AspNetCore.Components.ComponentBase
    {
        [Microsoft.AspNetCore.Components.CascadingParameter] private DragDropHandlerParent ParentHandler { get; set; }

        [Microsoft.AspNetCore.Components.EditorRequired] [Microsoft.AspNetCore.Components.Parameter] public object Target { get; set; }
        [Microsoft.AspNetCore.Components.Parameter] public Microsoft.AspNetCore.Components.RenderFragment ChildContent { get; set; }

        [Microsoft.AspNetCore.Components.Parameter] public Microsoft.AspNetCore.Components.EventCallback<DnDEventArgs> OnCanDrop { get; set; }
        [Microsoft.AspNetCore.Components.Parameter] public Microsoft.AspNetCore.Components.EventCallback<DnDEventArgs> OnDrop { get; set; }
        [Microsoft.AspNetCore.Components.Parameter] public Microsoft.AspNetCore.Components.EventCallback<object> OnDragOver { get; set; }

        [Microsoft.AspNetCore.Components.Parameter] public bool Disabled { get; set; } = false;

        [Microsoft.AspNetCore.Components.Parameter] public string Class { get; set; }

        /// <summary>
        /// Counts dragenter minus dragleave. Moving over child elements fires extra pairs, e.g.
        /// enter the area (1), enter a child (2), leave the area (1). The area stays highlighted
        /// until the count is back to 0.
        /// </summary>
        int _nIsOverCount = 0; // Undgår at den går i stå når trigger overlappende event for flere components med samme drop canvas.

        bool _bIsDragOver = false;
        [Microsoft.AspNetCore.Components.Parameter]
        public bool IsDragOver
        {
            get => _bIsDragOver;
            set
            {
                if( _bIsDragOver == value ) return;
                _bIsDragOver = value;
                IsDragOverChanged.InvokeAsync( value );
            }
        }
        [Microsoft.AspNetCore.Components.Parameter] public Microsoft.AspNetCore.Components.EventCallback<bool> IsDragOverChanged { get; set; }

        void CallDragEnded()
        {
            // After a drag ends the count goes back to 0, so a missed dragleave cannot leave it
            // stuck above 0.
            _nIsOverCount = 0;
            ParentHandler?.CallDragEnded();
            OnDragOver.InvokeAsync( null );
        }

        void CallDragEnter()
        {
            _nIsOverCount++;
            // Only the first enter does the checks. Later nested enters are only counted.
            if( _nIsOverCount == 1 )
            {
                if( ParentHandler != null )
                {
                    if( ParentHandler.Dragged == null ) return;
                    // Dropping an item onto itself is refused.
                    if( Equals( Target, ParentHandler.Dragged ) ) return;
                    DnDEventArgs tDnDEA = new DnDEventArgs { Src = ParentHandler.Dragged, Trg = Target };
                    // As with drag start, only an IsValid change made before the handler's first
                    // await takes effect.
                    OnCanDrop.InvokeAsync( tDnDEA );
                    if( !tDnDEA.IsValid ) return;
                }
                // "!= false" makes a missing parent count as accepted. Only an explicit false from
                // CallDragEnterAt refuses the hover.
                IsDragOver = ParentHandler?.CallDragEnterAt( Target ) != false;
                if( IsDragOver && ParentHandler != null ) OnDragOver.InvokeAsync( ParentHandler.Dragged );
            }
        }
        void CallDragLeave()
        {
            _nIsOverCount--;
            if( _nIsOverCount == 0 )
            {
                IsDragOver = false;
                OnDragOver.InvokeAsync( null );
            }
        }
        void CallDrop()
        {
            // Hover state is cleared before the drop is passed on, so a refused or parentless drop
            // still leaves the area unhighlighted.
            _nIsOverCount = 0;
            IsDragOver = false;
            OnDragOver.InvokeAsync( null );
            if( ParentHandler != null )
            {
                if( ParentHandler.Dragged == null ) return;
                DnDEventArgs tDnDEA = new DnDEventArgs { Src = ParentHandler.Dragged, Trg = Target };
                // Unlike drag enter, IsValid is not checked here. The parent gets CallDropAt
                // either way.
                OnDrop.InvokeAsync( tDnDEA );
                ParentHandler.CallDropAt( Target );
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // A null Target or Disabled renders the content with no drop zone around it.
            if( Target == null || Disabled ) __builder.AddContent( 0, ChildContent );
            else
            {
                __builder.OpenElement( 1, "ul" );
                __builder.AddAttribute( 2, "class", Class );
                // Without preventDefault on dragover, the browser never fires drop on this
                // element.
                __builder.AddAttribute( 3, "ondragover", "event.preventDefault();" );
                __builder.AddAttribute( 4, "ondragenter", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<DragEventArgs>( this, CallDragEnter ) );
                __builder.AddAttribute( 5, "ondragleave", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<DragEventArgs>( this, CallDragLeave ) );
                __builder.AddAttribute( 6, "ondrop", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<DragEventArgs>( this, CallDrop ) );
                __builder.AddAttribute( 7, "ondragend", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<DragEventArgs>( this, CallDragEnded ) );

                __builder.AddContent( 8, ChildContent );
                __builder.CloseElement();
            }
        }
    }
}
