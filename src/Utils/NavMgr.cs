/*
 * Wraps NavigationManager for in-app navigation and builds URLs from path segments or query pairs.
 * Back navigation goes through browser history via JS.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Solvolia.Utils;

public class NavMgr {
	private readonly NavigationManager _navMgr;
	private readonly IJSRuntime _js;

	public string Uri => _navMgr.Uri;
	public string BaseUri => _navMgr.BaseUri;	
	

	public NavMgr(NavigationManager navMgr, IJSRuntime js) {
		_navMgr = navMgr;
		_js = js;
	}
	public ValueTask NavigateBack() {
		return _js.InvokeVoidAsync("history.go", -1);
	}
	public void Reload(bool bForce = true) {
		_navMgr.NavigateTo(_navMgr.Uri, bForce);
	}
	public void NavigateTo(string sUrl, params object[] values) {
		_navMgr.NavigateTo(
			uri: BuildUrl(
				sUrl: sUrl,
				values: values.Select<object, (string? Key, object Value)>(x=> (null, Value: x)).ToArray()
			),
			forceLoad: false
		);
	}


	public void NavigateToQuery(string sUrl, params (string? Key, object Value)[] values) {
		_navMgr.NavigateTo(
			uri: BuildUrl(sUrl, values),
			forceLoad: false
		);
	}

	/// <summary>
	/// All-unkeyed values become path segments: "/items" with 5 and "a" gives "/items/5/a".
	/// All-keyed values become a query: ("q","x"),("p",2) gives "/find?q=x&amp;p=2". A mix throws,
	/// and values are inserted as their string form.
	/// </summary>
	public string BuildUrl(string sUrl, params (string? Key, object Value)[] values) {
		if(values.Length == 0)
			return sUrl;
		string sNew;
		if(values.All(x=> string.IsNullOrEmpty(x.Key))) {
			sNew = sUrl;
			foreach((string? _, object Value) in values)
				sNew += $"/{Value}";
			return sNew;
		}
		if(values.Any(x=> string.IsNullOrEmpty(x.Key)))
			throw new ArgumentException("No Key specified for value!");
		sNew = $"{sUrl}?{values[0].Key}={values[0].Value}";
		for(int ndx = 1; ndx < values.Length; ndx++)
			sNew += $"&{values[ndx].Key}={values[ndx].Value}";
		return sNew;
	}
}
