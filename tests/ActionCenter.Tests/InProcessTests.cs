/*
 * Runs app code inside the test process instead of through the scripted phone: the extension
 * helpers, claim rules and utility alert model are called directly, and one test boots the App on
 * a fake UI thread to drive real navigation. A module initializer gives the whole assembly a fresh
 * settings file before any test runs, and InProcess.Item builds ActionItem objects from the shared
 * data.json fixture. Both test classes sit in the "in-process" collection so that xUnit runs them
 * one after another, because they share static state such as Settings, Device.PlatformServices and
 * environment variables.
 */
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using ActionCenter.Services;
using ActionCenter.ViewModels;
using ActionCenter.Views;
using Acr.UserDialogs;
using Microsoft.Practices.Unity;
using ModernHttpClient;
using Newtonsoft.Json.Linq;
using Phone;
using Plugin.Connectivity;
using Prism.Navigation;
using TALBEVIA.ActionCenter.Entities;
using TALBEVIA.ActionCenter.Entities.Enums;
using UtilityAlert = TALBEVIA.ActionCenter.Entities.UtilityAlert;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Settings = ActionCenter.Helpers.Settings;

namespace ActionCenter.Tests;

internal static class InProcess
{
    /// <summary>
    /// Runs once when the test assembly loads, before any test. Deleting the file first means no
    /// settings carry over from an earlier run, and File.Delete does not throw when the file is
    /// absent.
    /// </summary>
    [ModuleInitializer]
    internal static void KeepSettingsBesideTheTests()
    {
        var file = Path.Combine(AppContext.BaseDirectory, "inprocess-settings.json");
        File.Delete(file);
        Environment.SetEnvironmentVariable("ACTIONCENTER_SETTINGS_FILE", file);
    }

    /// <summary>
    /// Reads data.json again on each call, so every test gets its own ActionItem that it may change
    /// freely. The index selects an entry of the ActionItems array. Property is always set to
    /// Birchwood Commons, whatever the JSON holds, and each detail value is read as a string and
    /// stored as an object.
    /// </summary>
    internal static ActionItem Item(int index)
    {
        var json = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))["ActionItems"][index];
        var item = new ActionItem { InstanceId = (string)json["InstanceId"], ActionType = (ActionItemType)(int)json["ActionType"], Property = "Birchwood Commons" };
        item.Details = json["Details"].ToObject<Dictionary<string, string>>().ToDictionary(p => p.Key, p => (object)p.Value);
        return item;
    }
}

[Collection("in-process")]
public class HelperAndClaimRulesTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts under the invariant culture,
    /// and the expected dates and decimals below depend on that.
    /// </summary>
    public HelperAndClaimRulesTests() => CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

    [Fact]
    public void DatesArePrintedWithoutTimeAndMMddyyyyGetsSlashesOrNothing()
    {
        // An eight-digit MMddyyyy string gets slashes, while the three-character input gives an
        // empty string rather than an exception. The 13:05 time part is dropped.
        Assert.Equal("06/30/2018", "06302018".HelpFormatDate());
        Assert.Equal("", "063".HelpFormatDate());
        Assert.Equal("06/01/2018", new DateTime(2018, 6, 1, 13, 5, 0).GetDateWithoutTime());
    }

    [Fact]
    public void ThePeriodAndBillMonthOfAnItemComeFromItsDetailsOrAreEmpty()
    {
        var item = InProcess.Item(0);
        Assert.Equal("06/01/2018 - 06/30/2018", ActionItemsViewModel.PeriodHelper(item));
        Assert.Equal("07/2018", item.GetBillDate());
        Assert.Equal(1001, item.GetPropertyId());

        // With the end date and bill month gone and a non-numeric PropertyId, each helper falls
        // back: the period and bill month become empty strings and the id becomes 0.
        item.Details.Remove("PerEndDt");
        item.Details.Remove("Bill Month");
        item.Details["PropertyId"] = "none";
        Assert.Equal("", ActionItemsViewModel.PeriodHelper(item));
        Assert.Equal("", item.GetBillDate());
        Assert.Equal(0, item.GetPropertyId());
    }

    [Fact]
    public void TheFirstUserTypeClaimDecidesStaffOrPropertyManagerCaseSensitively()
    {
        CustomClaim Claim(string type, string value) => new CustomClaim { ClaimType = type, ClaimValue = value };

        // Only the first nwpusertype claim counts, so AD here makes the user staff even though PR
        // follows it. The name claim feeds GetUsername.
        App.SaveUserClaims(new List<CustomClaim> { Claim("name", "sam"), Claim("nwpusertype", "AD"), Claim("nwpusertype", "PR") });
        Assert.True(TokenHelper.IsAdmin());
        Assert.False(TokenHelper.IsPropertyManager());
        Assert.Equal("sam", TokenHelper.GetUsername());
        Assert.True(Settings.IsTalbeviaUser);

        App.SaveUserClaims(new List<CustomClaim> { Claim("nwpusertype", "PR") });
        Assert.True(TokenHelper.IsPropertyManager());
        Assert.False(TokenHelper.IsAdmin());
        // A new claim list replaces the previous one, so the name saved above is gone.
        Assert.Equal("", TokenHelper.GetUsername());

        // The match is case sensitive, so a lowercase ad grants neither role.
        App.SaveUserClaims(new List<CustomClaim> { Claim("nwpusertype", "ad") });
        Assert.False(TokenHelper.IsAdmin());

        // Null claims clear both roles and leave LocalUser empty.
        App.SaveUserClaims(null);
        Assert.False(TokenHelper.IsAdmin() || TokenHelper.IsPropertyManager());
        Assert.Equal("", Settings.LocalUser);
    }

    [Fact]
    public void AUtilityAlertIsBuiltFromEveryDetailWithTrimmedTextAndDecimalNumbers()
    {
        var item = InProcess.Item(2);
        item.Details["Property"] = "Cedar Point Townhomes";
        item.Details["PortfolioId"] = "300";
        item.Details["Portfolio"] = "Northwind Residential";
        // The constructor reads the asserted fields from Details, including the Property,
        // PortfolioId and Portfolio entries added just above.
        var alert = new UtilityAlert(item);

        Assert.Equal(("50231", "kWh", "Electric", "TKT-240771", "6/30/2018 12:00:00 AM", "TSK-88231"), (alert.UtilityAlertDailyId, alert.UOM, alert.ServiceType, alert.TicketNumber, alert.ServiceTo, alert.TaskId));
        // Numeric details become decimals, so 0.253 keeps all three places.
        Assert.Equal((1482.37m, 1183.02m, 299.35m, 0.253m), (alert.CurrentCharges, alert.LastBillCurrentCharges, alert.CurrentChargesVarPriorPer, alert.ConsumptionPercentVarPriorPeriod));
        Assert.Equal(("300", "Northwind Residential", "Open"), (alert.PortfolioId, alert.Portfolio, alert.Status));

        item.Details.Remove("TicketNumber");
        // A single missing key makes the whole construction fail with KeyNotFoundException, and a
        // null item throws ArgumentNullException.
        Assert.Throws<KeyNotFoundException>(() => new UtilityAlert(item));
        Assert.Throws<ArgumentNullException>(() => new UtilityAlert(null));
    }
}

[Collection("in-process")]
public class WebViewTests
{
    [Fact]
    public void TheWebViewShowsTheUrlAndBackOpensThePageForTheItemsTypeOrTheItems()
    {
        using var s = new Stand();
        // The Stand's Base address goes into ACTIONCENTER_SERVER and a pmanager token goes into
        // Settings before the App is built, so startup already sees both.
        Environment.SetEnvironmentVariable("ACTIONCENTER_SERVER", s.Base);
        Settings.FirstRun = true;
        Settings.AccessToken = s.Token("pmanager");
        var context = SynchronizationContext.Current;
        var ui = new UiThread();
        // UiThread becomes the synchronization context, so posted UI work waits in a queue until
        // Pump runs it. The previous context is restored in finally so later tests are unaffected.
        SynchronizationContext.SetSynchronizationContext(ui);
        try
        {
            var services = new PlatformServices(ui, Device.Android);
            Device.PlatformServices = services;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(services);
            CrossConnectivity.Current = new PhoneConnectivity();
            UserDialogs.Instance = new PhoneDialogs();
            // Building App wires up its container, and Pump then drains the startup work before
            // any navigation happens.
            var navigation = new App().Container.Resolve<INavigationService>();
            Pump(ui);

            var item = InProcess.Item(0);
            // This navigation carries an ActionItem, so Back must open the prebilling tabs bound
            // to that same object, which Assert.Same checks.
            navigation.Navigate("WebViewPage", new NavigationParameters { { "Url", "https://reports.example/preview.pdf" }, { "ActionItem", item } });
            Pump(ui);
            var page = (WebViewPage)Screen.Leaf;
            Assert.Equal("https://reports.example/preview.pdf", ((UrlWebViewSource)((WebView)page.Content).Source).Url);
            page.SendBackButtonPressed();
            Pump(ui);
            var tabs = Screen.VisibleChain().OfType<PrebillingTabbedPage>().Single();
            Assert.Same(item, ((PrebillingTabbedPageViewModel)tabs.BindingContext).ActionItem);

            // Without an ActionItem parameter, Back falls back to the ActionItems list.
            navigation.Navigate("WebViewPage", new NavigationParameters { { "Url", "https://reports.example/other.pdf" } });
            Pump(ui);
            Screen.Leaf.SendBackButtonPressed();
            Pump(ui);
            Assert.IsType<ActionItems>(Screen.Leaf);
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }

    /// <summary>
    /// Runs queued UI work until 300 ms pass with nothing run and no HTTP request in flight, or
    /// until 20 seconds have passed in all. Each RunOne(5) that runs work, and each check that
    /// finds a request still open, restarts the quiet timer. For example, a reply that lands after
    /// 250 ms of quiet resets the timer, so Pump waits a further 300 ms.
    /// </summary>
    private static void Pump(UiThread ui)
    {
        var quiet = Stopwatch.StartNew();
        var clock = Stopwatch.StartNew();
        while (quiet.ElapsedMilliseconds < 300 && clock.ElapsedMilliseconds < 20000)
        {
            if (ui.RunOne(5) || NativeMessageHandler.RequestsInFlight > 0)
                quiet.Restart();
        }
    }
}
