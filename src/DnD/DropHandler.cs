/*
 * A Blazor component that marks its child content as a drop target. A counter of dragenter and
 * dragleave events tracks hovering, which keeps the state steady while the pointer crosses nested
 * children. On the first enter it reads the parent's Dragged object. It skips a missing source or
 * one equal to Target, lets OnCanDrop veto, and then lets the parent's CallDragEnterAt decide
 * IsDragOver. On drop it resets the hover state and passes source and target to OnDrop and then to
 * the parent's CallDropAt. OnDragOver receives the dragged object while hovering and null when
 * hovering ends.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Solvolia.DnD
{
    public class DropHandler : ComponentBase
    {
        [CascadingParameter] private DragDropHandlerParent ParentHandler { get; set; }

        [EditorRequired] [Parameter] public object Target { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        [Parameter] public EventCallback<DnDEventArgs> OnCanDrop { get; set; }
        [Parameter] public EventCallback<DnDEventArgs> OnDrop { get; set; }
        [Parameter] public EventCallback<object> OnDragOver { get; set; }

        [Parameter] public bool Disabled { get; set; } = false;

        [Parameter] public string Class { get; set; }

        int _nIsOverCount = 0; // Undgår at den går i stå når trigger overlappende event for flere components med samme drop canvas.

        bool _bIsDragOver = false;
        [Parameter]
        public bool IsDragOver
        {
            get => _bIsDragOver;
            set
            {
                // The guard keeps a two-way binding from re-raising IsDragOverChanged for a value
                // it already holds.
                if( _bIsDragOver == value ) return;
                _bIsDragOver = value;
                IsDragOverChanged.InvokeAsync( value );
            }
        }
        [Parameter] public EventCallback<bool> IsDragOverChanged { get; set; }

        void CallDragEnded()
        {
            _nIsOverCount = 0;
            ParentHandler?.CallDragEnded();
            // Null tells the consumer that hovering has ended.
            OnDragOver.InvokeAsync( null );
        }

        void CallDragEnter()
        {
            // dragenter bubbles from children. Entering the list gives 1, moving onto a child
            // gives 2, and the list's own dragleave then gives 1, so the hover survives.
            _nIsOverCount++;
            if( _nIsOverCount == 1 )
            {
                if( ParentHandler != null )
                {
                    // These early returns still leave the count incremented, so the matching
                    // dragleave keeps it balanced.
                    if( ParentHandler.Dragged == null ) return;
                    if( Equals( Target, ParentHandler.Dragged ) ) return;
                    DnDEventArgs tDnDEA = new DnDEventArgs { Src = ParentHandler.Dragged, Trg = Target };
                    OnCanDrop.InvokeAsync( tDnDEA );
                    if( !tDnDEA.IsValid ) return;
                }
                // With no parent, null != false is true, so any enter counts as drag-over. With a
                // parent, CallDragEnterAt decides.
                IsDragOver = ParentHandler?.CallDragEnterAt( Target ) != false;
                if( IsDragOver && ParentHandler != null ) OnDragOver.InvokeAsync( ParentHandler.Dragged );
            }
        }
        void CallDragLeave()
        {
            _nIsOverCount--;
            // Zero means the pointer has left the element and all of its children.
            if( _nIsOverCount == 0 )
            {
                IsDragOver = false;
                OnDragOver.InvokeAsync( null );
            }
        }
        void CallDrop()
        {
            // A drop ends the sequence without dragleave events, so the counter is reset here by
            // hand.
            _nIsOverCount = 0;
            IsDragOver = false;
            OnDragOver.InvokeAsync( null );
            if( ParentHandler != null )
            {
                if( ParentHandler.Dragged == null ) return;
                DnDEventArgs tDnDEA = new DnDEventArgs { Src = ParentHandler.Dragged, Trg = Target };
                // Not awaited, so OnDrop starts before the parent's CallDropAt runs.
                OnDrop.InvokeAsync( tDnDEA );
                ParentHandler.CallDropAt( Target );
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null Target also renders bare content, so no drop handling is attached.
            if( Target == null || Disabled ) builder.AddContent( 0, ChildContent );
            else
            {
                builder.OpenElement( 1, "ul" );
                builder.AddAttribute( 2, "class", Class );
                // Cancelling dragover in the browser is what makes the element accept drops.
                // Without it, ondrop would never fire.
                builder.AddAttribute( 3, "ondragover", "event.preventDefault();" );
                builder.AddAttribute( 4, "ondragenter", EventCallback.Factory.Create<DragEventArgs>( this, CallDragEnter ) );
                builder.AddAttribute( 5, "ondragleave", EventCallback.Factory.Create<DragEventArgs>( this, CallDragLeave ) );
                builder.AddAttribute( 6, "ondrop", EventCallback.Factory.Create<DragEventArgs>( this, CallDrop ) );
                // dragend fires on the drag source and bubbles, so this runs only when the drag
                // began inside this target's content.
                builder.AddAttribute( 7, "ondragend", EventCallback.Factory.Create<DragEventArgs>( this, CallDragEnded ) );

                builder.AddContent( 8, ChildContent );
                builder.CloseElement();
            }
        }
    }
}
