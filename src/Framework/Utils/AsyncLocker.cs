namespace Framework.Utils;

/// <summary>
/// Async lock on a semaphore: "using (await AsyncLocker.Lock(sem))" releases it on dispose.
/// </summary>
public static class AsyncLocker
{
	public static async Task<IDisposable> Lock(SemaphoreSlim sem)
	{
		await sem.WaitAsync();
		return new Releaser(sem);
	}

	private sealed class Releaser(SemaphoreSlim sem) : IDisposable
	{
		public void Dispose() => sem.Release();
	}
}
