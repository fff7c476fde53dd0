/*
 * Checks the Solvolia utilities against the services TestBase registers: the form validator and
 * stock validators, navigation, local storage, the layout service's dark mode and colours, the
 * flag provider and the event service. Several tests resolve their service from the container, so
 * storage writes land in the Js double's Items and navigation goes through bUnit's fake navigation
 * manager. The flag test builds a real web host instead, because the flags are read from static
 * web assets.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Solvolia.Utils;

namespace Solvolia.Tests;

public class UtilsTests : TestBase
{
	/// <summary>
	/// Model for the validator and storage tests; Parent gives a nested path such as "Parent.Name"
	/// and a nested object to round-trip.
	/// </summary>
	public class Person
	{
		public string? Name { get; set; }
		public Person? Parent { get; set; }
	}

	[Fact]
	public async Task FormValidator_HandSetErrorsFirst_SyncBeforeAsync_LastPathSegment_NullPathValid()
	{
		FormValidator<Person> validator = new();
		int nAsync = 0;
		// Name gets a sync rule and an async rule; the counter shows whether the async one ran.
		validator.Set(nameof(Person.Name), x => x.Length < 3 ? "short" : null);
		validator.SetAsync(nameof(Person.Name), (m, x) => { nAsync++; return Task.FromResult("async"); });
		Person person = new() { Name = "Al", Parent = new() { Name = "Alice" } };

		// With "Al" the sync rule fails, so the async rule is skipped and nAsync stays 0.
		Assert.Equal(["short"], await validator.Validate(person, "Name"));
		Assert.Equal(0, nAsync);
		// Only the last path segment picks the rules: "Parent.Name" uses the Name rules, and
		// "Alice" passes the sync rule, so the async one runs.
		Assert.Equal(["async"], await validator.Validate(person, "Parent.Name"));
		Assert.False(validator.IsValid);
		// A null Parent gives a null value, which counts as valid and sets IsValid back to true.
		Assert.Empty(await validator.Validate(new Person(), "Parent.Name"));
		Assert.True(validator.IsValid);
		// Hand-set errors pile up in order and are reported instead of the rules until
		// ClearErrors.
		validator.SetError("Name", "taken");
		validator.SetError("Name", "again");
		Assert.Equal(["taken", "again"], await validator.Validate(person, "Name"));
		validator.ClearErrors();
		Assert.Equal(["short"], await validator.Validate(person, "Name"));
	}

	[Fact]
	public void Validators_CheckRequiredEmailAndPassword_WithTheirMessages()
	{
		Assert.Equal("err", Validators.Required("", "err"));
		// The third argument is a minimum length: 3 characters fail at 4, and 4 pass.
		Assert.Equal("err", Validators.Required("abc", "err", 4));
		Assert.Null(Validators.Required("abcd", "err", 4));
		Assert.Equal("err", Validators.Email("a@.b", "err"));
		Assert.Equal("err", Validators.Email("a@b.", "err"));
		Assert.Null(Validators.Email("a@b.c", "err"));
		// Password checks run in a fixed order and report the first that fails; a message argument
		// replaces the default text.
		Assert.Equal("Password must set", Validators.Password(""));
		Assert.Equal("Password must be at least of length 6", Validators.Password("Ab1"));
		Assert.Equal("Password must contain capital and lowercase letters", Validators.Password("abcdef1"));
		Assert.Equal("Password must contain at least one digit", Validators.Password("Abcdefg"));
		Assert.Equal("Password must contain at least one symbol", Validators.Password("Abcdef1!", reqSpecialChars: true));
		Assert.Null(Validators.Password("Abcdef1+", reqSpecialChars: true));
		Assert.Equal("err", Validators.Password("abc", "err"));
	}

	[Fact]
	public async Task NavMgr_NavigatesBackReloadsAndToSegmentsOrQuery()
	{
		NavMgr nav = Services.GetRequiredService<NavMgr>();
		nav.NavigateTo("/a", 1, "b");
		Assert.Equal("http://localhost/a/1/b", nav.Uri);
		nav.NavigateToQuery("/q", ("x", 1), ("y", "z"));
		Assert.Equal("http://localhost/q?x=1&y=z", nav.Uri);
		nav.Reload();
		// Reload forces a full page load, seen on the navigation bUnit recorded.
		Assert.True(Services.GetRequiredService<Bunit.TestDoubles.BunitNavigationManager>().History.First().Options.ForceLoad);
		await nav.NavigateBack();
		// Going back is the JS call history.go(-1), which loose JSInterop records.
		Assert.Equal(-1, JSInterop.VerifyInvoke("history.go").Arguments[0]);
	}

	[Fact]
	public void NavMgr_BuildUrl_KeepsUrlWithoutValues_AndRefusesMixedKeys()
	{
		NavMgr nav = Services.GetRequiredService<NavMgr>();
		Assert.Equal("/a", nav.BuildUrl("/a"));
		// Keyed and keyless values in one call are refused.
		Assert.Throws<ArgumentException>(() => nav.BuildUrl("/a", ("x", 1), (null, 2)));
	}

	[Fact]
	public async Task LocalStorageUtil_RoundTripsTypedValues()
	{
		LocalStorageUtil storage = Services.GetRequiredService<LocalStorageUtil>();
		await storage.SetAsync("k", new Person { Name = "Ann", Parent = new() { Name = "Eve" } });
		Assert.Equal("Eve", (await storage.GetAsync<Person>("k"))!.Parent!.Name);
	}

	[Fact]
	public async Task LocalStorageUtil_NullDeletes_AndUnreadableGivesDefault()
	{
		LocalStorageUtil storage = Services.GetRequiredService<LocalStorageUtil>();
		await storage.SetAsync("k", 5);
		await storage.SetAsync<object?>("k", null);
		// Setting null removes the key instead of storing a value.
		Assert.Empty(Js.Items);
		Js.Items["k"] = "not protected";
		// A raw value that cannot be read back yields default(int), here 0, not an exception.
		Assert.Equal(0, await storage.GetAsync<int>("k"));
	}

	[Fact]
	public async Task LayoutService_StoresDarkMode_RestoresItInNewCircuit_AndColoursForMode()
	{
		LayoutService layout = Services.GetRequiredService<LayoutService>();
		Assert.Equal((string)layout.Theme.PaletteLight.Primary, layout.GetColor(Color.Primary));
		layout.IsDarkMode = true;

		// A new scope stands for a new circuit: a fresh instance that must read the stored mode in
		// Setup.
		LayoutService restored = Services.CreateScope().ServiceProvider.GetRequiredService<LayoutService>();
		Assert.NotSame(layout, restored);
		await restored.Setup();
		Assert.True(restored.IsDarkMode);
		Assert.Equal((string)restored.Theme.PaletteDark.Primary, restored.GetColor(Color.Primary));
		// Graph2 maps to the second colour of MudBlazor's chart palette, index 1.
		Assert.Equal(new ChartOptions().ChartPalette[1], restored.GetColor(GraphColor.Graph2));
	}

	[Fact]
	public void FlagProvider_ListsShippedFlags_ReadsAnyCase_NullForUnknown()
	{
		// A real host with the test assembly's name and static web assets, so the shipped flag
		// files can be found.
		WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { ApplicationName = "Solvolia.Tests" });
		builder.WebHost.UseStaticWebAssets();
		builder.Services.AddFlags();
		IFlagProvider flags = builder.Build().Services.GetRequiredService<IFlagProvider>();

		// Sorted first, so the check does not depend on the order the provider lists cultures in.
		Assert.Equal(["da-dk", "en-us"], flags.Cultures.Order());
		Assert.StartsWith("<svg", flags["EN-US"]);
		Assert.Null(flags["xx-xx"]);
	}

	[Fact]
	public async Task EventService_RaisesInSubscriptionOrder_AndNotAfterUnsubscribe()
	{
		EventService srv = new();
		List<string> calls = [];
		Func<object[], Task> first = a => { calls.Add("1" + a[0]); return Task.CompletedTask; };
		srv.Subscribe("topic", first);
		srv.Subscribe("topic", a => { calls.Add("2" + a[0]); return Task.CompletedTask; });
		await srv.RaiseAsync("topic", "a");
		// Unsubscribing needs the same delegate instance, which is why it is kept in a variable.
		srv.Unsubscribe("topic", first);
		await srv.RaiseAsync("topic", "b");
		// A topic with no subscribers calls nothing and does not throw.
		await srv.RaiseAsync("other", "c");
		Assert.Equal(["1a", "2a", "2b"], calls);
	}
}
