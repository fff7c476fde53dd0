using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Solvolia.Utils;

/// <summary>
/// Collects sync and async validators per property name and returns their error messages. The last
/// segment of a dotted path is used as the key.
/// </summary>
public class FormValidator<T> where T : class {
	private Dictionary<string, List<Func<T, object, string?>>> _valid = new();
	private Dictionary<string, List<Func<T, object, Task<string>>>> _validAsync = new();
	private Dictionary<string, List<string>> _errors = new();

	/// <summary>
	/// Get IsValid flag
	/// </summary>
	public bool IsValid { get; protected set; } = true;

	/// <summary>
	/// Get HasError which is !IsValid
	/// </summary>
	public bool HasError => !IsValid;
	
	/// <summary>
	/// Fn to validate.
	/// </summary>
	public Func<object, string, Task<IEnumerable<string>>> Validate => (model, propName) => OnValidate((T)model, propName);

	/// <summary>
	/// Add validator with given propety name (separated by dot (.)
	/// </summary>
	/// <param name="propName"></param>
	/// <param name="validator"></param>
	public void Set(string propName, Func<string, string?> validator) {
		// Casts the property value to string, so this overload only suits string properties; any
		// other type throws InvalidCastException.
		Set(propName, (T model, object prop) => validator((string)prop));
	}

	/// <summary>
	/// Add validator with given propety name (separated by dot (.)
	/// </summary>
	/// <param name="propName"></param>
	/// <param name="validator"></param>
	public void Set(string propName, Func<T, object, string?> validator) {
		if(!_valid.TryGetValue(propName, out List<Func<T, object, string?>>? list)) {
			list = new List<Func<T, object, string?>>();
			_valid[propName] = list;
		}
		list.Add(validator);
	}

	/// <summary>
	/// Set validator async
	/// </summary>
	/// <param name="propName"></param>
	/// <param name="validator"></param>
	public void SetAsync(string propName, Func<T, object, Task<string>> validator) {
		if(!_validAsync.TryGetValue(propName, out List<Func<T, object, Task<string>>>? list)) {
			list = new List<Func<T, object, Task<string>>>();
			_validAsync[propName] = list;
		}
		list.Add(validator);
	}
	
	/// <summary>
	/// Set error
	/// </summary>
	/// <param name="propName"></param>
	/// <param name="err"></param>
	public void SetError(string propName, string err) {
		SetError(propName, [err]);
	}

	/// <summary>
	/// Set errors
	/// </summary>
	/// <param name="propName"></param>
	/// <param name="errors"></param>
	public void SetError(string propName, IEnumerable<string> errors) {
		if(!_errors.TryGetValue(propName, out List<string>? list)) {
			list = new List<string>();
			_errors[propName] = list;
		}
		// Errors accumulate: setting the same property twice keeps both messages until ClearError
		// or ClearErrors.
		list.AddRange(errors);
	}
	
	/// <summary>
	/// Clear error of given property.
	/// </summary>
	/// <param name="propName"></param>
	public void ClearError(string propName) {
		_errors.Remove(propName);
	}
	
	/// <summary>
	/// Clear all errors
	/// </summary>
	public void ClearErrors() {
		_errors.Clear();
	}
	
	/// <summary>
	/// Check if model is valid. For example. ensure user did not skip to valid some fields.
	/// </summary>
	/// <param name="model"></param>
	/// <returns></returns>
	public async Task<bool> IsValidModel(T model) {
		// Only top-level properties are checked, and the loop stops at the first property that has
		// errors.
		PropertyInfo[] props = model.GetType().GetProperties();
		foreach(PropertyInfo prop in props) {
			if((await OnValidate(model, prop.Name)).Any())
				return false;
		}
		return true;
	}

	/// <summary>
	/// Validate
	/// </summary>
	/// <param name="model"></param>
	/// <param name="propName"></param>
	/// <returns></returns>
	protected virtual async Task<IEnumerable<string>> OnValidate(T model, string propName) {
		// IsValid reflects only the most recent property validated, not the whole model.
		IsValid = true;

		// Errors set by hand take precedence and skip every validator for that property.
		if(_errors.TryGetValue(propName, out List<string>? preErrors)) {
			IsValid = false;
			return preErrors;
		}
		
		object? propVal = model;
		// "Address.City" walks model.Address.City and then looks up validators under "City", so
		// nested properties with the same name share validators.
		foreach(string prop in propName.Split(".".ToArray(), StringSplitOptions.RemoveEmptyEntries)) {
			propName = prop;
			propVal = propVal.GetType().GetProperty(propName)?.GetValue(propVal);
			// A null or missing value along the path counts as valid; no validator runs for it.
			if(propVal == null)
				return Array.Empty<string>();
		}
		
		// Sync validators run first; if any of them fails, the async validators and
		// OnValidateProperty are skipped.
		if(_valid.TryGetValue(propName, out List<Func<T, object, string?>>? fns)) {
			List<string> errors = new List<string>();
			foreach(Func<T, object, string?>? fn in fns) {
				string? str = fn(model, propVal);
				if(!string.IsNullOrEmpty(str))
					errors.Add(str);
			}
			if(errors.Any()) {
				IsValid = false;
				return errors;
			}
		}
		
		if(_validAsync.TryGetValue(propName, out List<Func<T, object, Task<string>>>? fnAsyncs)) {
			List<string> errors = new List<string>();
			foreach(Func<T, object, Task<string>>? fn in fnAsyncs) {
				string? str = await fn(model, propVal);
				if(!string.IsNullOrEmpty(str))
					errors.Add(str);
			}
			if(errors.Any()) {
				IsValid = false;
				return errors;
			}
		}
		
		// Hook for subclasses; it runs only when every registered validator has passed.
		IEnumerable<string> validErr = await OnValidateProperty(model, propName, propVal);
		if(validErr.Any())
			IsValid = false;
		return validErr;
	}

	/// <summary>
	/// Call on validate property.
	/// </summary>
	/// <param name="model"></param>
	/// <param name="propName"></param>
	/// <param name="propVal"></param>
	/// <returns></returns>
	protected virtual Task<IEnumerable<string>> OnValidateProperty(T model, string propName, object propVal) {
		return Task.FromResult(Enumerable.Empty<string>());
	}
}
