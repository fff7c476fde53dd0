/*
 * Stores values in protected browser local storage as JSON that carries type names. Reads use the
 * same setting to restore the stored type.
 */
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Solvolia.Utils;

public class LocalStorageUtil {
	private readonly ProtectedLocalStorage _storage;

	public LocalStorageUtil(ProtectedLocalStorage storage) {
		_storage = storage;
	}

	public async Task SetAsync<T>(string sKey, T data) {
		// A null value removes the key instead of being stored.
		if(data is null) {
			await DeleteAsync(sKey);
			return;
		}
		JsonSerializerSettings jSettings = new JsonSerializerSettings {
			TypeNameHandling = TypeNameHandling.All
		};
		string sData = JsonConvert.SerializeObject(data, jSettings);
		await _storage.SetAsync(sKey, sData);
	}

	public async Task DeleteAsync(string sKey) {
		await _storage.DeleteAsync(sKey);
	}

	public async Task<T?> GetAsync<T>(string sKey) {
		// A missing key, a read failure or JSON that won't deserialize all return default instead
		// of throwing.
		try {
			ProtectedBrowserStorageResult<string> result = await _storage.GetAsync<string>(sKey);
			if(!result.Success)
				return default;
			JsonSerializerSettings jSettings = new JsonSerializerSettings {
				TypeNameHandling = TypeNameHandling.All
			};
			return JsonConvert.DeserializeObject<T>(result.Value, jSettings);
		}
		catch { }
		return default;
	}
}
