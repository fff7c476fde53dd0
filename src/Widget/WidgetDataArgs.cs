/*
 * Holds one string key and one string value, both declared non-null but starting null.
 */
using Microsoft.AspNetCore.Components;

namespace Solvolia.Widget;

public class WidgetDataArgs
{
    public string Key { get; set; }=null!;
    public string Value { get; set; }=null!;
}
