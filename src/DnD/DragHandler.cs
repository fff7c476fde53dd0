/*
 * A Blazor component that makes its child content draggable. On the browser's dragstart it first
 * lets OnDragStart veto the drag. It then asks the cascaded parent handler to record Source as the
 * dragged object, and IsDragging follows the parent's answer. On dragend it clears IsDragging and
 * notifies the parent and then OnDragEnded. When Disabled is set, the content renders with no
 * wrapper, so no drag events are wired.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;

namespace Solvolia.DnD
{
    public class DragHandler : ComponentBase
    {
        [CascadingParameter] private DragDropHandlerParent ParentHandler { get; set; }
        [EditorRequired] [Parameter] public object Source { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        [Parameter] public EventCallback<DnDEventArgs> OnDragStart { get; set; }
        [Parameter] public EventCallback OnDragEnded { get; set; }

        [Parameter] public bool Disabled { get; set; } = false;

        private bool _bIsDragging = false;
        /// <summary>
        /// Generated once per component instance, so each rendered draggable element gets its own
        /// id.
        /// </summary>
        private string _dragID = Guid.NewGuid().ToString();

        [Parameter]
        public bool IsDragging
        {
            get => _bIsDragging;
            set
            {
                // Returning on an unchanged value stops a two-way binding that echoes the same
                // value from raising IsDraggingChanged and rerendering again.
                if( _bIsDragging == value ) return;
                _bIsDragging = value;
                IsDraggingChanged.InvokeAsync( value );

                StateHasChanged();
            }
        }
        [Parameter] public EventCallback<bool> IsDraggingChanged { get; set; }

        void CallDragStarted()
        {
            //Her kan man undersøke om det er tilladt
            DnDEventArgs tDnDEA = new DnDEventArgs { Src = Source };
            // The returned task is not awaited, so the IsValid check sees only changes the handler
            // makes before its first await.
            OnDragStart.InvokeAsync( tDnDEA );
            if( !tDnDEA.IsValid ) return;

            // Stays false when no parent handler is cascaded or when the parent's CallDragStart
            // refuses the source.
            IsDragging = ParentHandler?.CallDragStart( Source ) == true;
        }
        void CallDragEnded()
        {
            IsDragging = false;
            ParentHandler?.CallDragEnded();

            OnDragEnded.InvokeAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Without the wrapper, the content carries no draggable attribute or drag handlers.
            if( Disabled ) builder.AddContent( 0, ChildContent );
            else
            {
                builder.OpenElement( 1, "ul" );
                builder.AddAttribute( 2, "id", _dragID );
                builder.AddAttribute( 3, "draggable", "true" );
                builder.AddAttribute( 4, "ondragstart", EventCallback.Factory.Create<DragEventArgs>( this, CallDragStarted ) );
                builder.AddAttribute( 5, "ondragend", EventCallback.Factory.Create<DragEventArgs>( this, CallDragEnded ) );

                builder.AddAttribute( 6, "style", "transform: translate3d(0px, 0px, 0px);" );
                builder.AddContent( 7, ChildContent );
                builder.CloseElement();
            }
        }
    }
}
