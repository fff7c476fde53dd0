/*
 * Hosts one widget inside a DynamicComponent. After a render it picks up the created BaseWidget,
 * stamps it with Id and refreshes it. Data is read from and written to LocStore when one is given,
 * and otherwise goes through the cascaded WidgetContainer. Invalidate is the shared refresh path,
 * used after binding and after a confirmed edit.
 */
using Solvolia.DnD;
using Framework.Utils;

using Microsoft.AspNetCore.Components;

using MudBlazor;

using System.Net.Http.Json;

namespace Solvolia.Widget
{
    public partial class WidgetItem
    {
        bool _bLoading;
        bool _bIsDragOver;
        DynamicComponent _instance;
        BaseWidget _widget;
        

        [CascadingParameter] WidgetContainer ParentContainer { get; set; }

        [EditorRequired][Parameter] public Type Widget { get; set; }
        [EditorRequired][Parameter] public int Id { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public string Style { get; set; }
        [Parameter] public bool DragDisabled { get; set; }
        [Parameter] public WidgetStore LocStore { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }

        public int WidgetId { set { Id = value; } }
        public bool IsLoading { 
            
            get => _bLoading; 
            set {
                // Setting the value it already has does nothing, so a re-render happens only on a
                // real change.
                if(_bLoading == value) return;
                _bLoading = value;
                StateHasChanged();
            }
        }
        bool IsDragOver
        {
            get => _bIsDragOver;
            set
            {
                if (_bIsDragOver == value) return;
                _bIsDragOver = value;
                StateHasChanged();
            }
        }

        string DragOverStyle => IsDragOver ? "mud-theme-primary" : "mud-theme-transparent";

        public BaseWidget Instance { get => _widget; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            if (_instance != null)
            {
                var widget = (BaseWidget)_instance.Instance;
                // Rebinds when no widget is bound yet or the DynamicComponent now holds one with
                // another WidgetId. It passes false so binding refreshes without rewriting the
                // store.
                if (_widget == null || _widget.WidgetId != widget.WidgetId)
                {
                    _widget = widget;
                    _widget.WidgetId = Id;
                    Invalidate(false);
                }
            }
        }

        public T GetData<T>(string sKey)
        {
            object oRes = null;            
            if(LocStore != null) LocStore.Data.TryGetValue(sKey, out oRes);
            else if(ParentContainer != null) oRes = ParentContainer.GetData(this, sKey);

            // A missing key, a null value or a value of another type all give default(T); for
            // example, a stored int read with GetData<string> returns null.
            if(oRes == null || oRes is not T) return default;
            return (T)oRes;
        }

        public void UpdtStore(WidgetStore store)
        {
            // The store is cleared first, so only what the widget writes in OnUpdtStore remains,
            // and with no widget bound it ends up empty.
            store.Data.Clear();
            _widget?.OnUpdtStore(store);
        }

        bool _bInvalidateRecursionBlocker;
        public void Invalidate(bool bUpdtStorage = true)
        {
            // A nested call made while this one runs, for example from OnWidgetUpdate or the
            // widget's own Invalidate, returns at once instead of recursing.
            if (_bInvalidateRecursionBlocker) return;
            _bInvalidateRecursionBlocker = true;

            if (LocStore != null) //local
            {
                if (bUpdtStorage) UpdtStore(LocStore);                
            }
            else if (ParentContainer != null) //cascade
            {
                ParentContainer.OnWidgetUpdate(this, bUpdtStorage);
            }
            _widget?.Invalidate(true);
            StateHasChanged();
            _bInvalidateRecursionBlocker = false;
        }

        async Task EditWidget()
        {
            if (_widget == null) return;
            // Only a confirmed edit refreshes, and the default argument makes that refresh rewrite
            // the store.
            if (!await _widget.Edit()) return;
            Invalidate();
        }
        async Task ExportWidget()
        {
            if (_widget == null) return;

            await _widget.Export();
        }
    }
}
