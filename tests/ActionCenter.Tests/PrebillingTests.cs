/*
 * Drives the scripted phone through the prebilling tabs of an action item: the resident-bill chart
 * and its bars, the utility allocation groupings, bill viewing, Accept, Reject, Share and the
 * Open/Download preview. Each test builds a Stand, runs s.Phone with SignIn plus step strings or
 * callbacks, and checks the screen text that After cuts out following a step. As the assertions
 * use it, After with a number picks that occurrence of the step, and without a number it picks the
 * last one. Callbacks such as s.Approve change server data partway through the script, which is
 * how the failure paths are reached here.
 */
using static ActionCenter.Tests.Stand;

namespace ActionCenter.Tests;

public class PrebillingTests
{
    /// <summary>
    /// This step opens the first item, which is the Birchwood Commons prebilling in the shared
    /// data.
    /// </summary>
    private const string Item = "tap ActionListView 1";

    [Fact]
    public void TheTabsOpenForTheItemAndBothLoadIt()
    {
        using var s = new Stand();
        var output = s.Phone(SignIn("pmanager"), "tap ActionListView 3", "tab Utility Allocations");

        // Resident Bills is the selected tab on opening, marked with asterisks, and its chart
        // loads first. Both tabs show the item's title.
        Assert.StartsWith("== PrebillingTabbedPage\ntabs: *Resident Bills* | Utility Allocations\n== PrebillingChart: Resident Bills\n",
            After(output, "tap ActionListView 3"));
        Assert.Contains("\n07/2018 Billing for Riverside Lofts\n", After(output, "tap ActionListView 3"));
        // The Allocations tab also shows the period, here with 29 days for Riverside Lofts,
        // whereas Birchwood shows 30 days in the allocation test below.
        Assert.Contains("\n07/2018 Billing for Riverside Lofts\nPeriod: 06/01/2018 - 06/30/2018 (29 days)\n", After(output, "tab Utility Allocations"));
    }

    [Theory]
    [InlineData("Android")]
    [InlineData("iOS")]
    public void TheChartShowsResidentBillsPerRangeWithTheAxisSizedToTheTallest(string platform)
    {
        using var s = new Stand { Platform = platform };
        var output = s.Phone(SignIn("pmanager"), Item);

        // The axis max of 5 is checked against a tallest bar of 3. The seven bars add up to 13
        // while [All residents] counts 15, and the chart name carries the platform.
        Assert.Contains("07/2018 Billing for Birchwood Commons\nchart telChart" + platform + ": axis max 5\n  bar 1. < $10: 2\n  bar 2. $10's: 3\n" +
            "  bar 3. $20's: 2\n  bar 4. $30's: 1\n  bar 5. $40's: 2\n  bar 6. $50's: 1\n  bar 7.  > $60: 2\n[All residents] 15\n", After(output, Item));
    }

    [Fact]
    public void ABarOpensTheResidentsInItsRangeAndThePromptAllResidents()
    {
        using var s = new Stand();
        // Back from the bar's list returns to the chart, so All residents can then be tapped from
        // it.
        var output = s.Phone(SignIn("pmanager"), Item, "bar 2", "back", "tap All residents");

        Assert.Contains("list BillList:\n  1. Derek Price |", After(output, "bar 2"));
        Assert.Contains("  3. Felix Reed |", After(output, "bar 2"));
        // Bar 2 lists exactly three residents, which matches its chart count of 3.
        Assert.DoesNotContain("  4. ", After(output, "bar 2"));
        // Ava Nguyen's total of 0.00 appears only in the all-residents list, which is why that
        // list holds 15 while the bars add up to 13.
        Assert.Contains("  1. Ava Nguyen | Account: 1001-0101 | Building: A | Unit: 101 | Total: 0.00\n", After(output, "tap All residents"));
        Assert.Contains("  15. Olga Alvarez |", After(output, "tap All residents"));
    }

    [Fact]
    public void AllocationsGroupByServiceOrByBillAccountWithThePeriodOrShowTheFormulaMessage()
    {
        using var s = new Stand();
        // Opens Birchwood's allocations and then Cedar Point's. The first tab 2 shows grouping by
        // service, tap Service switches to grouping by bill, and the second item's tab 2 is
        // checked for the formula message.
        var output = s.Phone(SignIn("pmanager"), Item, "tab 2", "tap Service", "back", "tap ActionListView 2", "tab 2");
        var byService = After(output, "tab 2", 1);
        var byBill = After(output, "tap Service");

        // Electric sums its two bills to 1,501.46. Gas has one bill of 264.80, which reappears as
        // the only total of GAS-33120 when grouped by bill.
        Assert.Contains("Period: 06/01/2018 - 06/30/2018 (30 days)\nGroup by [Service]\nElectric\nBills: 2\nTotal: 1,501.46\n", byService);
        Assert.Contains("\nGas\nBills: 1\nTotal: 264.80\n", byService);
        Assert.Contains("Group by [Bill]\n4471229001\nDefaulted: False\nTotal: 1,183.02\n", byBill);
        Assert.Contains("\nGAS-33120\nDefaulted: True\nTotal: 264.80\n", byBill);
        // For Cedar Point the period has no day count, and the formula text replaces the groups.
        Assert.Contains("07/2018 Billing for Cedar Point Townhomes\nPeriod: 06/01/2018 - 06/30/2018\n", After(output, "tab 2"));
        Assert.Contains("uses a pre-determined formula.", After(output, "tab 2"));
    }

    [Theory]
    [InlineData("Android", "https://docs.google.com/gview?embedded=true&url=", "https://utilitybills.example/bill?acct=1%26month=2018%2006")]
    [InlineData("iOS", "", "https://utilitybills.example/bill?acct=1&month=2018%2006")]
    public void ViewingABillOpensItsUrlEscapedForTheViewerOrAlertsWhenThereIsNone(string platform, string viewer, string bill)
    {
        // Rewrites two allocations of pb-1001-2018-07: one BillUrl gains an ampersand and a space,
        // and one is blanked so that viewing it has nothing to open.
        using var s = new Stand(d =>
        {
            d["Allocations"]["pb-1001-2018-07"][1]["BillUrl"] = "https://utilitybills.example/bill?acct=1&month=2018 06";
            d["Allocations"]["pb-1001-2018-07"][5]["BillUrl"] = "";
        }) { Platform = platform };
        var output = s.Phone(SignIn("pmanager"), Item, "tab 2", "tap View bill 4471229001", "tap View bill 4471229002", "tap View bill GAS-33120");

        Assert.StartsWith($"browser: {viewer}https://utilitybills.example/bills/4471229001-201806.pdf\n", After(output, "tap View bill 4471229001"));
        // Android wraps each bill in the Google Docs viewer and turns the inner & into %26 so it
        // stays part of the url parameter. iOS opens the bill directly and keeps the &, and both
        // platforms encode the space as %20.
        Assert.StartsWith($"browser: {viewer}{bill}\n", After(output, "tap View bill 4471229002"));
        // The blanked BillUrl gives an alert instead of a browser line.
        Assert.Contains("[alert] Unable to open.", After(output, "tap View bill GAS-33120"));
    }

    [Theory]
    [InlineData("Android", "tab 1")]
    [InlineData("Android", "tab 2")]
    [InlineData("iOS", "tab 2")]
    public void AcceptFromTheTabsApprovesAndGoesBackWithTheItemKnockedOut(string platform, string tab)
    {
        using var s = new Stand { Platform = platform };
        // The first Accept approves Birchwood and returns to the list with the badge down to 4.
        // The callback then approves pb-1002-2018-07 on the server, so the second Accept, now on
        // Cedar Point as item 1, fails with an alert and stays on the tabs.
        var output = s.Phone(SignIn("pmanager"), Item, tab, "tap Accept", Item, tab, () => s.Approve("pb-1002-2018-07"), "tap Accept");

        Assert.Contains("approved pb-1001-2018-07 (property 1001) by pmanager", s.Log);
        Assert.Contains("badge: 4\n== ActionItems\n", After(output, "tap Accept", 1));
        Assert.Contains("1. 07/2018 Billing | Prebilling | Cedar Point Townhomes", After(output, "tap Accept", 1));
        Assert.DoesNotContain("== ActionItems", After(output, "tap Accept"));
        Assert.Contains("[alert] Unable to approve. Please try again later.", After(output, "tap Accept"));
    }

    [Theory]
    [InlineData("Android", "tab 1")]
    [InlineData("Android", "tab 2")]
    [InlineData("iOS", "tab 2")]
    public void RejectFromTheTabsAsksAReasonAndNotesRejectsAndGoesBackUnlessCancelled(string platform, string tab)
    {
        using var s = new Stand { Platform = platform };
        string log = null;
        // Cancel on the reason chooser leaves the tabs open, while Other asks for notes, and the
        // first reject is logged with its reason and notes. The log is copied before the server
        // approves pb-1002-2018-07, so the EndsWith check sees the first rejection as the last
        // entry while the second reject fails.
        var output = s.Phone(SignIn("pmanager"), Item, tab, "tap Reject", "Cancel", "tap Reject", "Other", "wrong period",
            Item, tab, () => { log = s.Log; s.Approve("pb-1002-2018-07"); }, "tap Reject", "Other", "late");

        Assert.Contains("== PrebillingTabbedPage", After(output, "Cancel"));
        Assert.Contains("[prompt] Would you like to add any notes? <Notes> (Yes/No)", After(output, "Other", 1));
        Assert.Contains("badge: 4\n== ActionItems\n", After(output, "wrong period"));
        Assert.DoesNotContain("Birchwood", After(output, "wrong period"));
        Assert.EndsWith("rejected pb-1001-2018-07 (property 1001) by pmanager: reason=\"Other\" notes=\"wrong period\"", log);
        Assert.DoesNotContain("== ActionItems", After(output, "late"));
        Assert.Contains("[alert] Unable to reject. Please try again later.", After(output, "late"));
    }

    [Theory]
    [InlineData("Android", "tab 1")]
    [InlineData("Android", "tab 2")]
    [InlineData("iOS", "tab 1")]
    public void ShareDraftsThePortalPageOfTheItemsProperty(string platform, string tab)
    {
        using var s = new Stand { Platform = platform };
        var output = s.Phone(SignIn("pmanager"), Item, tab, "tap Share");

        // The recipient is empty and the regex leaves the host open; the link carries the property
        // id 1001.
        Assert.Matches(@"^draft: to= subject=Birchwood Commons \(1001\)\n  \| https://[^ ]+/Portal/Pages/PreBillingApproval\.aspx\?PropertyId=1001\n",
            After(output, "tap Share"));
    }

    [Fact]
    public void OpenAndDownloadOpenTheBillingPreviewOrAlertWhenThereIsNone()
    {
        using var s = new Stand();
        // Open and Download are tried on both tabs, and then Open is tried again after going
        // offline.
        var output = s.Phone(SignIn("pmanager"), Item, "tap Open", "tap Download", "tab 2", "tap Open", "tap Download", "offline", "ok", "tap Open");
        const string preview = "https://reports.talbevia.example/BillingPreview.aspx?PropertyId=1001&PerEndDt=06302018\n";
        const string viewer = "browser: https://docs.google.com/gview?embedded=true&url=";

        // On Android, Open goes through the viewer while Download opens the preview url itself,
        // from either tab. When offline, Open alerts instead.
        Assert.StartsWith(viewer + preview, After(output, "tap Open", 1));
        Assert.StartsWith("browser: " + preview, After(output, "tap Download", 1));
        Assert.StartsWith(viewer + preview, After(output, "tap Open", 2));
        Assert.StartsWith("browser: " + preview, After(output, "tap Download"));
        Assert.Contains("[alert] Unable to Open.", After(output, "tap Open"));
    }

    [Fact]
    public void OpenOnIosOpensTheEscapedPreviewInTheViewer()
    {
        using var s = new Stand { Platform = "iOS" };
        var output = s.Phone(SignIn("pmanager"), Item, "tap Open");

        // On iOS, Open also uses the viewer, and the & before PerEndDt becomes %26, unlike iOS
        // bill viewing above.
        Assert.StartsWith("browser: https://docs.google.com/gview?embedded=true&url=https://reports.talbevia.example/BillingPreview.aspx?PropertyId=1001%26PerEndDt=06302018\n",
            After(output, "tap Open"));
    }
}
