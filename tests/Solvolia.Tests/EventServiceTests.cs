using Solvolia.Utils;

namespace Solvolia.Tests;

public class EventServiceTests
{
	[Fact]
	public async Task RaiseAsync_CallsHandlersInSubscriptionOrder_AndNotUnsubscribed()
	{
		EventService srv = new();
		List<string> calls = [];
		Func<object[], Task> first = a => { calls.Add("1" + a[0]); return Task.CompletedTask; };
		Func<object[], Task> second = a => { calls.Add("2" + a[0]); return Task.CompletedTask; };
		srv.Subscribe("topic", first);
		srv.Subscribe("topic", second);
		await srv.RaiseAsync("topic", "a");
		srv.Unsubscribe("topic", first);
		await srv.RaiseAsync("topic", "b");
		await srv.RaiseAsync("other", "c");
		Assert.Equal(["1a", "2a", "2b"], calls);
	}
}
