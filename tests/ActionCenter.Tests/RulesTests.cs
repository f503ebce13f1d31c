/*
 * Checks rules that show only with edited fixture data or in the server log: which representative
 * is shown, how allocations add up per service and per bill account, what Forward leaves out,
 * exact bar bounds, push registration, claims from token validation, and actions on items the
 * server no longer has. Each Stand gets a lambda that edits the JSON data before the phone runs,
 * and the assertions read both the screen text and s.Log or s.Settings.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using static ActionCenter.Tests.Stand;

namespace ActionCenter.Tests;

public class RulesTests
{
    [Fact]
    public void TheRepComesFromTheFirstPropertyWhenItsContactsAreComplete()
    {
        // Setting the first property's AcctMgrPhone completes its contacts, and the rep block then
        // comes from that property.
        using var s = new Stand(d => d["Properties"][0]["Contacts"]["AcctMgrPhone"] = "(503) 555-0100");
        var output = s.Phone(SignIn("pmanager"));

        Assert.EndsWith("Property Services Representative\nDana\n[(503) 555-0141]\n[dana.whitfield@talbevia.example]\n", output);
    }

    [Fact]
    public void NoRepShowsWhenNoPropertyHasCompleteContacts()
    {
        using var s = new Stand(d =>
        {
            // Blanking every AcctMgrEmail leaves no property complete, so only the heading remains
            // after the first item's (off) marker.
            foreach (var p in d["Properties"])
                p["Contacts"]["AcctMgrEmail"] = "";
        });
        var output = s.Phone(SignIn("pmanager"));

        Assert.EndsWith("(off)\nProperty Services Representative\n", output);
    }

    [Fact]
    public void AllocationsOfOneAccountAndServiceAddUpInBothGroupings()
    {
        // Adds a 100.00 Electric allocation on the existing account 4471229001, so both groupings
        // must count it once.
        using var s = new Stand(d => ((JArray)d["Allocations"]["pb-1001-2018-07"]).Add(JObject.Parse("{'UtlBillAcctNo': '4471229001', 'OfferingDesc': 'Electric', 'ProratedAmt': 100.0}")));
        var output = s.Phone(SignIn("pmanager"), "tap ActionListView 1", "tab 2", "tap Service");
        const string water = "Account: WTR-880101\nService: Water\nCharge: 964.06\nDNA/LWD: 36.20\nAllocation: 927.86\n";

        Assert.Contains("\nWater\nBills: 1\nTotal: 927.86\n" + water, After(output, "tab 2"));
        // Electric rises from 1,501.46 to 1,601.46, and the account's allocation rises from
        // 1,183.02 to 1,283.02 while its charge stays at 1,240.10. Without the extra row, the
        // allocation is the charge minus DNA/LWD: 1,240.10 - 57.08 = 1,183.02, just as water's is
        // 964.06 - 36.20 = 927.86.
        Assert.Contains("\nElectric\nBills: 2\nTotal: 1,601.46\nAccount: 4471229001\nService: Electric\nCharge: 1,240.10\nDNA/LWD: 57.08\nAllocation: 1,283.02\n", After(output, "tab 2"));
        // Grouped by bill, WTR-880101 totals both its Water and Sewer allocations, and each entry
        // gets its own View bill button.
        Assert.Contains("\nWTR-880101\nDefaulted: False\nTotal: 1,975.46\nAccount: WTR-880101\nService: Sewer\n", After(output, "tap Service"));
        Assert.Contains("[View bill WTR-880101 Sewer]\n" + water, After(output, "tap Service"));
        Assert.Contains("\n4471229002\nDefaulted: False\nTotal: 318.44\nAccount: 4471229002\n", After(output, "tap Service"));
    }

    [Fact]
    public void ForwardLeavesOutWhatAnItemLacks()
    {
        using var s = new Stand(d =>
        {
            // The bill loses its month and period start, and the alert loses its URL, its
            // ServiceTo and a numeric consumption change. The forwarded text must drop the
            // matching lines rather than print blanks.
            var bill = (JObject)d["ActionItems"][0]["Details"];
            bill.Remove("Bill Month");
            bill.Remove("PerBegDt");
            var alert = (JObject)d["ActionItems"][2]["Details"];
            alert.Remove("URL");
            alert["ServiceTo"] = "";
            alert["ConsumptionPercentVarPriorPeriod"] = "n/a";
        });
        var output = s.Phone(SignIn("pmanager"), "toggle ActionListView 1", "toggle ActionListView 4", "tap Forward");

        Assert.Contains("  |      Prebilling for Birchwood Commons\n  |     Created on 07/02/2018\n  | \n  | Utility Alert for Cedar Point Townhomes\n" +
            "  |     Created on 7/3/2018\n  |     Alert Summary - \n  |         Alert Type: Electric (kWh)\n  |         Last Bill: 1183.02\n" +
            "  |         This Bill: 1482.37\n  | \n", After(output, "tap Forward"));
    }

    [Fact]
    public void EachBarShowsExactlyTheResidentsInItsBounds()
    {
        using var s = new Stand(d =>
        {
            var residents = d["Residents"]["pb-1001-2018-07"];
            // Charges of 10.00 and 35.12 test the edges between bars.
            residents[1]["Charges"][0]["ChargeAmount"] = 10.0;
            residents[11]["Charges"][0]["ChargeAmount"] = 35.12;
        });
        // Opens each of the seven bars in turn, going back to the chart after each one.
        var bars = Enumerable.Range(1, 7).SelectMany(n => new[] { "bar " + n, "back" }).ToArray();
        var output = s.Phone(SignIn("pmanager"), "tap ActionListView 1", bars);
        // These are the lower bounds of the bars. Bar n spans lows[n-1] to lows[n-1] + 9.99, so
        // bar 2 holds 10.01 to 20.00; bar 7 is capped at 1000 only for this check.
        var lows = new[] { 0.01m, 10.01m, 20.01m, 30.01m, 40.01m, 50.01m, 60.01m };

        for (var n = 1; n <= 7; n++)
        {
            // Reads bar n's count from the chart and checks that its list holds that many totals,
            // each inside the bar's bounds.
            var count = int.Parse(Regex.Match(output, $@"  bar {n}\. [^:]+: (\d+)\n").Groups[1].Value);
            var totals = Regex.Matches(After(output, "bar " + n), @"\| Total: ([\d.]+)").Select(m => decimal.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToList();
            Assert.Equal(count, totals.Count);
            Assert.All(totals, t => Assert.InRange(t, lows[n - 1], n == 7 ? 1000 : lows[n - 1] + 9.99m));
        }
        Assert.Contains("  bar 1. < $10: 2\n", output);
        Assert.Contains("  bar 6. $50's: 1\n", output);
    }

    [Theory]
    [InlineData(false, "", "push-new", "posted push-new", "push-new")]
    [InlineData(false, "push-old", "push-new", "posted push-old|updated push-old push-new", "push-new")]
    [InlineData(false, "push-old", "Unregistered", "posted push-old", "push-old")]
    [InlineData(false, "push-old", "None", "posted push-old", "push-old")]
    [InlineData(true, "", "push-new", "posted push-new", "push-new")]
    [InlineData(true, "push-old", "push-new", "posted push-old|updated push-old push-new", "push-new")]
    [InlineData(true, "push-old", "Unregistered", "posted push-old", "push-old")]
    [InlineData(true, "push-old", "None", "posted push-old", "push-old")]
    public void PushRegistrationIsPostedOrUpdatedForANewChangedUnregisteredOrNoToken(bool relaunch, string old, string fresh, string sent, string kept)
    {
        using var s = new Stand();
        s.Set(new { PushToken = old, NewPushToken = fresh });
        if (relaunch)
            s.Set(new { NewRun = true, ExternalToken = s.Token("pmanager") });
        var output = s.Phone(relaunch ? Array.Empty<string>() : SignIn("pmanager"));

        Assert.Contains("== ActionItems", output);
        // Turns each log line into "posted id" or "updated old id", dropping the empty old group,
        // so every row compares as one string joined by |.
        var registrations = Regex.Matches(s.Log, @"registration (posted|updated) for pmanager: (?:old=(\S+) )?id=(\S+) platform=Android")
            .Select(m => string.Join(" ", new[] { m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value }.Where(v => v != "")));
        Assert.Equal(sent, string.Join("|", registrations));
        Assert.Equal(kept, (string)s.Settings["PushToken"]);
        // Whatever happened, NewPushToken is reset to None.
        Assert.Equal("None", (string)s.Settings["NewPushToken"]);
    }

    [Fact]
    public void ClaimsFromTheTokenValidationGiveTheUserNameAndTheStaffRole()
    {
        using var s = new Stand(d =>
        {
            // The name claim becomes LocalUser, and nwpusertype AD makes the user staff, so the
            // menu shows the mask selector.
            d["Users"][0]["Claims"]["name"] = "Pat Manning";
            d["Users"][0]["Claims"]["nwpusertype"] = "AD";
        });
        var output = s.Phone(SignIn("pmanager"), "tap Menu");

        Assert.Equal("Pat Manning", (string)s.Settings["LocalUser"]);
        Assert.Contains("Current mask: None", After(output, "tap Menu"));
    }

    [Fact]
    public void AcceptingOrRejectingAnItemTheServerNoLongerHasAlertsAndKeepsIt()
    {
        using var s = new Stand();
        // The item is approved on the server before Accept, so Accept alerts and leaves the item
        // in the list with no badge change. Reject then fails the same way, and nothing is logged
        // as rejected.
        var output = s.Phone(SignIn("pmanager"), "swipe ActionListView 1", () => s.Approve("pb-1001-2018-07"), "tap Accept", "ok",
            "swipe ActionListView 1", "tap Reject", "3", "too high");

        Assert.DoesNotContain("badge:", After(output, "tap Accept"));
        Assert.Contains("1. 07/2018 Billing | Prebilling | Birchwood Commons", After(output, "tap Accept"));
        Assert.Contains("[alert] Unable to approve. Please try again later.", After(output, "tap Accept"));
        Assert.Contains("1. 07/2018 Billing | Prebilling | Birchwood Commons", After(output, "too high"));
        Assert.Contains("[alert] Unable to reject. Please try again later.", After(output, "too high"));
        // Only the server-side approval is logged.
        Assert.Single(Regex.Matches(s.Log, "approved pb-1001"));
        Assert.DoesNotContain("rejected", s.Log);
    }
}
