/*
 * Lays out widgets in columns and keeps one WidgetStore record per widget, holding its column, row
 * and data. At initialization the records are loaded from a callback or local storage and rebuilt
 * column by column. Adding, inserting, closing, updating and drag-and-drop then change the
 * records. After a render with the dirty flag set, the whole list is written back through the save
 * callback or storage. Loading and saving both hold the same semaphore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Framework.Utils;
using Microsoft.AspNetCore.Components;
using Solvolia.DnD;
using Solvolia.Utils;
using MudBlazor;

namespace Solvolia.Widget;

public partial class WidgetContainer : ComponentBase
{
	[Parameter]
	public int Columns { get; set; } = ColCount;
	private const int ColCount = 3;
	[Parameter]
	public string? StorageKey { get; set; }
	[Parameter]
	public Func<Task<(int, WidgetStore[])>>? OnLoadDataAsync { get; set; }
	[Parameter]
	public Func<WidgetStore[], Task>? OnSaveDataAsync { get; set; }

	[Inject]
	private IDialogService DialogSrv { get; set; } = null!;
	[Inject]
	private LocalStorageUtil Storage { get; set; } = null!;

	private readonly List<WidgetItem> _cols = [];
	private readonly List<WidgetStore> _items = [];
    /// <summary>
    /// Serializes reload and save, so a save never runs in the middle of a reload.
    /// </summary>
    private readonly SemaphoreSlim _mutex = new(1, 1);
    /// <summary>
    /// Starts true, so the first render after loading writes the rebuilt list back.
    /// </summary>
    private bool _bIsDirty = true;
    public bool HasWidgets
    {
        get { return _items.Any(); }
    }
    /// <summary>
    /// One hover flag per column, indexed like _cols.
    /// </summary>
    private List<bool> _dragOvers = [];
    protected override async Task OnInitializedAsync()
	{
		await ReloadContentAsync();

		await base.OnInitializedAsync();
	}
    public async Task ReloadContentAsync()
    {
        using (await AsyncLocker.Lock(_mutex))
        {
            await OnReloadContentAsync();
        }
    }
    /// <summary>
    /// A callback result is used only if its column count is positive and its array is non-null.
    /// Otherwise the Columns parameter applies and nothing is loaded. Local storage is read only
    /// when there is no callback.
    /// </summary>
    public async Task OnReloadContentAsync()
	{
		var nColumns = Columns;
        WidgetStore[]? storage = null;

        if (OnLoadDataAsync is not null)
        {
            var result = await OnLoadDataAsync();
            if (result.Item1 > 0 && result.Item2 is not null)
            {
                nColumns = result.Item1;
                storage = result.Item2;
            }
        }
        else if (StorageKey is not null)
            storage = await Storage.GetAsync<WidgetStore[]>(StorageKey);

        _cols.Clear();
        _dragOvers.Clear();
        _items.Clear();

        // Renders the cleared container before the columns are rebuilt.
        StateHasChanged();
        await Task.Delay(0);

        for (int x = 0; x < nColumns; x++)
        {
            // Column placeholders are numbered 1..nColumns through WidgetId.
            _cols.Add(new() { WidgetId = x + 1 });
            _dragOvers.Add(false);
        }

        if (storage is not null)
        {
            // Each record is appended to the end of its column in stored row order, so rows are
            // renumbered consecutively and get fresh ids. For example, stored rows 0, 3, 5 become
            // 0, 1, 2. Out-of-range columns are clamped by InsertItemAt.
            foreach (var rec in storage.OrderBy(x => x.PosRow))
            {
                if (rec.WidgetType is null) continue;
                InsertItemAt(
                    item: rec.WidgetType,
                    nCol: rec.PosCol,
                    nPos: -1,
                    data: rec.Data.Select(x => (x.Key, x.Value)).ToArray());
            }
        }

        StateHasChanged();
    }
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
        await base.OnAfterRenderAsync(firstRender);
        if (_bIsDirty)
        {
            _bIsDirty = false;

            using (await AsyncLocker.Lock(_mutex))
            {
                // The save callback takes priority over local storage. With neither, the flag is
                // only cleared.
                if (OnSaveDataAsync is not null)
                    await OnSaveDataAsync(_items.ToArray());
                else if (StorageKey is not null)
                    await Storage.SetAsync(StorageKey, _items.ToArray());
            }
        }
    }
    /// <summary>
    /// Returns null both when the widget has no record and when the key is missing.
    /// </summary>
    public object? GetData(WidgetItem item, string sKey)
    {
        var rec = _items.FirstOrDefault(x => x.Id == item.Id);
        if (rec is null) return null;
        return !rec.Data.TryGetValue(sKey, out var value) ? null : value;
    }
    public async Task AddItem()
    {
        var item = await WidgetSelectorDialogEx.SelectWidgetAsync(DialogSrv);
        if (item is null) return;

        // Picks the column with the fewest widgets, the leftmost on ties, or column 0 when empty.
        // For example, counts 2, 1, 1 give column 1.
        var nCol = 0;
        if (_items.Any())
        {
            int? nCount = null;

            for (var ndx = 0; ndx < _cols.Count; ndx++)
            {
                var nNewCount = _items.Count(x => x.PosCol == ndx);
                if (nCount is null)
                {
                    nCount = nNewCount;
                    nCol = ndx;
                }
                else if (nNewCount < nCount.Value)
                {
                    nCount = nNewCount;
                    nCol = ndx;
                }
            }
        }

        // Goes below the column's last row. Unlike close and update, adding does not set the dirty
        // flag.
        var newItem = new WidgetStore
        {
            Id = GetNextId(),
            TypeName = item.FullName!,
            PosCol = nCol,
            PosRow = _items.Where(x => x.PosCol == nCol).Count(),
        };

        _items.Add(newItem);
        StateHasChanged();
    }
    /// <summary>
    /// nCol is clamped into the column range; with no columns it ends up -1. A negative nPos
    /// appends.
    /// </summary>
    public void InsertItemAt(Type item, int nCol, int nPos = -1, params (string, object)[] data)
    {
        if (nCol < 0)
            nCol = 0;
        if (nCol >= _cols.Count)
            nCol = _cols.Count - 1;

        // Example: with rows 0, 1, 2 and nPos 1, rows 1 and 2 become 2 and 3, and the new item
        // takes row 1. With nPos 7, nothing shifts and the item is stored as row 3.
        var nRowItemCount = _items.Where(x => x.PosCol == nCol).Count();
        if (nPos < 0)
            nPos = nRowItemCount;
        // Rows from the insert position on move down one to make room.
        _items.Where(x => x.PosCol == nCol && x.PosRow >= nPos).ToList().ForEach(x => x.PosRow++);

        // ToDictionary throws if data repeats a key.
        var newItem = new WidgetStore
        {
            Id = GetNextId(),
            TypeName = item.FullName!,
            PosCol = nCol,
            PosRow = Math.Min(nPos, nRowItemCount),
            Data = data.ToDictionary(x => x.Item1, x => x.Item2)
        };

        _items.Add(newItem);
        StateHasChanged();
    }
    public void Invalidate()
    {
        StateHasChanged();
    }
    /// <summary>
    /// An unknown widget still triggers a rerender but does not mark the list for saving.
    /// </summary>
    public void CloseItem(WidgetItem widget)
    {
        var item = _items.FirstOrDefault(x => x.Id == widget.Id);
        if (item is not null)
        {
            _bIsDirty = true;

            _items.Remove(item);
        }

        StateHasChanged();
    }
    /// <summary>
    /// Throws when the widget has no record. Linking the record to its live item lets drops
    /// invalidate it. The widget's state is copied into the record only when bUpdtStorage is true,
    /// but the list is marked for saving either way.
    /// </summary>
    public void OnWidgetUpdate(WidgetItem item, bool bUpdtStorage=true)
    {
        var found = _items.FirstOrDefault(x => x.Id == item.Id);
        ArgumentNullException.ThrowIfNull(found, "found");

        found.Item = item;
        if (bUpdtStorage)
            item.UpdtStore(found);

        _bIsDirty = true;
        StateHasChanged();
    }

    /// <summary>
    /// Returns one above the highest widget id. With no widgets, or a maximum of 0, it builds on
    /// the highest column Id instead.
    /// </summary>
    private int GetNextId()
    {
        var id = _items.Any() ? _items.Max(x => x.Id) : 0;
        if (id == 0)
            id = _cols.Any()? _cols.Max(x => x.Id): 0;

        id += 1;

        return id;
    }
	private IEnumerable<WidgetStore> GetColItems(int nCol)
	{
		return _items.Where(x => x.PosCol == nCol).OrderBy(x => x.PosRow);
	}
    /// <summary>
    /// Clears every column's flag, then sets only nCol's.
    /// </summary>
    private void DragOverCol(bool bOver, int nCol)
    {
        for (int x = 0; x < _dragOvers.Count; x++)
            _dragOvers[x] = false;

        _dragOvers[nCol] = bOver;
    }
    /// <summary>
    /// Columns beyond the flag list count as not hovered.
    /// </summary>
    private string GetDragOverStyle(int nCol)
    {
        return nCol >= _dragOvers.Count || !_dragOvers[nCol] ? "mud-theme-transparent" : "mud-theme-primary";
    }
    /// <summary>
    /// Dropping on a widget places the source before it. Dropping on a column placeholder, found by
    /// Id, appends the source to that column.
    /// </summary>
    private void OnDrop(DnDEventArgs args)
    {
        var srcItem = args.GetSrc<WidgetItem>();
        ArgumentNullException.ThrowIfNull(srcItem, "srcItem");
        var trgItem = args.GetTrg<WidgetItem>();
        ArgumentNullException.ThrowIfNull(trgItem, "trgItem");

        var src = _items.FirstOrDefault(x=>x.Id==srcItem.Id);
        if (src is null) return;
        var nSrcCol = src.PosCol;
        var colSrcList = GetColItems(nSrcCol).ToList();

        // retrieve target col
        var trg = _items.FirstOrDefault(x => x.Id == trgItem.Id);
        // A widget dropped on itself stays where it is.
        if (trg == src) return;
        var nTrgCol = 0;
        var colTrgList = new List<WidgetStore>();
        if (trg is null)
        {
            var ndx = _cols.FindIndex(x => x.Id == trgItem.Id);
            if (ndx != -1)
            {
                nTrgCol = ndx;
                colTrgList = GetColItems(ndx).ToList();
            }
        }
        else
        {
            nTrgCol = trg.PosCol;
            colTrgList = GetColItems(trg.PosCol).ToList();
        }

        // The source is removed first, and the target's index is looked up after removal. For
        // example, A,B,C,D with D dropped on B gives A,D,B,C. Rows are then renumbered from 0.
        if (nSrcCol == nTrgCol)
        {
            var nNdx = colTrgList.IndexOf(src);
            colTrgList.RemoveAt(nNdx);

            if (trg is null)
                colTrgList.Add(src);
            else
            {
                nNdx = colTrgList.IndexOf(trg);
                colTrgList.Insert(nNdx, src);
            }

            for (int x=0; x<colTrgList.Count; x++)
                colTrgList[x].PosRow = x;
            // Only records already linked to a live item are invalidated.
            colTrgList.ForEach(x => x.Item?.Invalidate());
        }
        else
        {
            // Both the source and target columns are renumbered from 0, so each keeps consecutive
            // rows.
            var nNdx = colSrcList.IndexOf(src);
            colSrcList.RemoveAt(nNdx);

            if (trg is null)
                colTrgList.Add(src);
            else
            {
                nNdx = colTrgList.IndexOf(trg);
                colTrgList.Insert(nNdx, src);
            }
            src.PosCol = nTrgCol;

            for (int x = 0; x < colSrcList.Count; x++)
                colSrcList[x].PosRow = x;
            for (int x = 0; x < colTrgList.Count; x++)
                colTrgList[x].PosRow = x;
            colSrcList.ForEach(x => x.Item?.Invalidate());
            colTrgList.ForEach(x => x.Item?.Invalidate());
        }        
    }
}
