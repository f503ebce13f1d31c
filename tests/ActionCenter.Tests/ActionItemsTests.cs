/*
 * Drives the action-items screen end to end through a Stand that each test creates and disposes.
 * Each test feeds it scripted steps (taps, swipes, toggles, dialog answers, going offline or
 * online, and lambdas that change server data between steps) and asserts on the text it returns.
 * SignIn supplies the opening steps for a user name. After reads the text that follows a step, and
 * where a step occurs twice the checks show that no index means its later run and 1 means its
 * first. Settings carry over between Phone calls on one Stand, which is how the grouping and
 * launch tests see what a later launch starts with.
 */
using static ActionCenter.Tests.Stand;

namespace ActionCenter.Tests;

public class ActionItemsTests
{
    /// <summary>
    /// The contact block expected right after the last list row; its phone and email lines are
    /// bracketed, and those are the texts the call and email tests tap.
    /// </summary>
    private const string Rep = "Property Services Representative\nMaria\n[(503) 555-0187]\n[maria.lopez@talbevia.example]\n";

    [Fact]
    public void ItemsShowGroupedByTypeWithTheRepAndTheBadgeButNoManagerForAPropertyManager()
    {
        using var s = new Stand();
        var screen = After(s.Phone(SignIn("pmanager")), "tap Sign in");

        // A badge of 5 matches the rows below: three prebillings plus two utility alerts.
        Assert.StartsWith("badge: 5\n", screen);
        Assert.Contains("list ActionListView:\n  -- Prebilling --\n  1. 07/2018 Billing | Prebilling | Birchwood Commons | (off)\n" +
            "  2. 07/2018 Billing | Prebilling | Cedar Point Townhomes | (off)\n  3. 07/2018 Billing | Prebilling | Riverside Lofts | (off)\n" +
            "  -- Utility Alert --\n  4. Electric - High Usage | Utility Alert | Cedar Point Townhomes | (off)\n" +
            "  5. Water - High Usage | Utility Alert | Riverside Lofts | (off)\n" + Rep, screen);
        // A property manager gets only the rep block and no account manager block.
        Assert.DoesNotContain("Account Manager", screen);
    }

    [Fact]
    public void GroupingTogglesBetweenTypeAndPropertyAndIsKeptForTheNextLaunch()
    {
        using var s = new Stand();
        var output = s.Phone(SignIn("pmanager"), "tap Type");
        // The first call ends grouped by Property, so this launch opens on PropertyListView. The
        // last switch before "online" is "tap Property", back to Type, so the online screen must
        // show only ActionListView.
        var again = s.Phone("tap Property", "offline", "ok", "tap Refresh", "ok", "tap Type", "tap Property", "online");

        Assert.Contains("Group by [Property]", After(output, "tap Type"));
        // Numbering runs across groups, so the Cedar Point prebilling and its electric alert are
        // rows 2 and 3 under one header.
        Assert.Contains("list PropertyListView:\n  -- Birchwood Commons --\n  1. 07/2018 Billing | Prebilling | Birchwood Commons | (off)\n" +
            "  -- Cedar Point Townhomes --\n  2. 07/2018 Billing | Prebilling | Cedar Point Townhomes | (off)\n" +
            "  3. Electric - High Usage | Utility Alert | Cedar Point Townhomes | (off)\n  -- Riverside Lofts --\n", After(output, "tap Type"));
        Assert.Contains("list PropertyListView:", Opening(again));
        Assert.Contains("Group by [Type]", After(again, "tap Property"));
        Assert.Contains("list ActionListView:", After(again, "tap Property", 1));
        Assert.Contains("list ActionListView:", After(again, "online"));
        Assert.DoesNotContain("list PropertyListView:", After(again, "online"));
    }

    [Fact]
    public void PullToRefreshAndTheRefreshButtonReload()
    {
        using var s = new Stand();
        // Approving pb-1001 before the pull removes Birchwood, and approving pb-1002 before "tap
        // Refresh" removes Cedar Point. The offline pull then fails with the alert.
        var output = s.Phone(SignIn("pmanager"), () => s.Approve("pb-1001-2018-07"), "refresh ActionListView",
            () => s.Approve("pb-1002-2018-07"), "tap Refresh", "offline", "ok", "refresh ActionListView");

        Assert.DoesNotContain("Birchwood", After(output, "refresh ActionListView", 1));
        Assert.Contains("1. 07/2018 Billing | Prebilling | Cedar Point Townhomes", After(output, "refresh ActionListView", 1));
        Assert.Contains("[alert] Unable to load your action items. Please try again later.", After(output, "refresh ActionListView"));
        Assert.Contains("1. 07/2018 Billing | Prebilling | Riverside Lofts", After(output, "tap Refresh"));
    }

    [Theory]
    [InlineData("Android")]
    [InlineData("iOS")]
    public void OpeningAnItemOpensThePrebillingTabsOrTheAlertWithTheRepsEmail(string platform)
    {
        using var s = new Stand { Platform = platform };
        // In the type grouping, row 1 is the Birchwood prebilling and row 4 is the Cedar Point
        // electric alert.
        var output = s.Phone(SignIn("pmanager"), "tap ActionListView 1", "back", "tap ActionListView 4");

        Assert.Contains("== PrebillingTabbedPage\n", After(output, "tap ActionListView 1"));
        Assert.Contains("07/2018 Billing for Birchwood Commons", After(output, "tap ActionListView 1"));
        Assert.Contains("== UtilityAlert: Cedar Point Townhomes\n", After(output, "tap ActionListView 4"));
        // The alert page shows the rep's email line directly followed by the ticket number.
        Assert.Contains("\nmaria.lopez@talbevia.example\nTKT-240771\n", After(output, "tap ActionListView 4"));
    }

    [Fact]
    public void SwipeAcceptApprovesAndSwipeRejectRejectsWithAReasonAndNotesUnlessCancelled()
    {
        using var s = new Stand();
        // Accept approves row 1 (pb-1001), so the badge goes from 5 to 4. Cancel at the reason
        // choice leaves Cedar Point as row 1. Choosing reason 3 with the notes "too high" then
        // rejects pb-1002, which drops the badge to 3 and makes Riverside row 1.
        var output = s.Phone(SignIn("pmanager"), "swipe ActionListView 1", "tap Accept", "swipe ActionListView 1", "tap Reject", "Cancel",
            "swipe ActionListView 1", "tap Reject", "3", "too high");

        Assert.StartsWith("badge: 4\n", After(output, "tap Accept"));
        Assert.Contains("1. 07/2018 Billing | Prebilling | Cedar Point Townhomes", After(output, "Cancel"));
        Assert.Contains("[choose] Please select a reason: 1) Billing methodology incorrect 2) Billing period incorrect 3) Bills too high " +
            "4) Incorrect utility bills used 5) Resident data incorrect 6) Other (Cancel)", After(output, "tap Reject"));
        Assert.Contains("[prompt] Would you like to add any notes?", After(output, "3"));
        Assert.StartsWith("badge: 3\n", After(output, "too high"));
        Assert.Contains("1. 07/2018 Billing | Prebilling | Riverside Lofts", After(output, "too high"));
        Assert.Contains("approved pb-1001-2018-07 (property 1001) by pmanager\n" +
            "rejected pb-1002-2018-07 (property 1002) by pmanager: reason=\"Bills too high\" notes=\"too high\"", s.Log);
    }

    [Fact]
    public void ForwardDraftsAnEmailListingTheSelectedItemsOfBothKinds()
    {
        using var s = new Stand();
        var output = s.Phone(SignIn("pmanager"), "toggle ActionListView 1", "toggle ActionListView 4", "tap Forward");

        // The Forward button is absent until an item is selected.
        Assert.DoesNotContain("[Forward]", After(output, "tap Sign in"));
        // The draft has an empty recipient and subject, and its body is matched exactly, spacing
        // included. Change is (1482.37 - 1183.02) / 1183.02 = 299.35 / 1183.02, about 25.3 %.
        Assert.Contains("draft: to= subject=\n  | \n  |  \n  |  \n" +
            "  |      07/2018 Prebilling for Birchwood Commons\n  |     Period: 06/01/2018 - 06/30/2018\n  |     Created on 07/02/2018\n  | \n" +
            "  | Utility Alert for Cedar Point Townhomes\n  |     4471229001 https://utilitybills.example/invoices/4471229001/2018-06\n" +
            "  |     Period: 06/01/2018 - 06/30/2018\n  |     Created on 7/3/2018\n  |     Alert Summary - \n" +
            "  |         Alert Type: Electric (kWh)\n  |         Last Bill: 1183.02\n  |         This Bill: 1482.37\n" +
            "  |         Change: 25.3 %\n  | \n  | \n  | \n", After(output, "tap Forward"));
    }

    [Fact]
    public void CallingTheRepDialsOnAndroidAndAsksFirstOnIos()
    {
        using var s = new Stand();
        var android = s.Phone(SignIn("pmanager"), "tap (503) 555-0187");
        // The same Stand stays signed in, so the iOS call needs no SignIn steps.
        s.Platform = "iOS";
        var ios = s.Phone("tap (503) 555-0187", "No", "tap (503) 555-0187", "Yes");

        Assert.StartsWith("call: (503) 555-0187\n", After(android, "tap (503) 555-0187"));
        Assert.Contains("[confirm] Call (503) 555-0187? (Yes/No)", After(ios, "tap (503) 555-0187"));
        // Answering No places no call, and only the later Yes does.
        Assert.DoesNotContain("call:", After(ios, "No"));
        Assert.StartsWith("call: (503) 555-0187\n", After(ios, "Yes"));
    }

    [Fact]
    public void EmailingTheRepDraftsToTheAddressUnlessMailCannotBeSent()
    {
        using var s = new Stand();
        var output = s.Phone(SignIn("pmanager"), "tap maria.lopez@talbevia.example");
        // With mail turned off, the next tap on the email gives an error instead of a draft.
        s.Env["ACTIONCENTER_MAIL"] = "none";
        var noMail = s.Phone("tap maria.lopez@talbevia.example");

        Assert.StartsWith("draft: to=maria.lopez@talbevia.example subject=\n==", After(output, "tap maria.lopez@talbevia.example"));
        Assert.StartsWith("[error] Cannot open the email service\n", After(noMail, "tap maria.lopez@talbevia.example"));
    }

    [Fact]
    public void TheMenuOpensSettings()
    {
        using var s = new Stand();
        var output = s.Phone(SignIn("pmanager"), "tap Menu");

        // Equal pins the whole remaining text, so Settings shows the Log out button and nothing
        // else.
        Assert.Equal("== TalbeviaSelector: Settings\n[Log out]\n", After(output, "tap Menu"));
    }

    [Fact]
    public void ALaunchWithATokenNoLongerValidFetchesAManagerTokenAndOpensSignIn()
    {
        using var s = new Stand();
        // These values are stored before the launch: a fresh run holding an expired external
        // token. The launch must fetch a manager token, open sign-in and leave ExternalToken as an
        // empty string.
        s.Set(new { NewRun = true, ExternalToken = "expired" });
        var output = s.Phone();

        Assert.Contains("== LoginPageRedux", output);
        Assert.Contains("manager token issued", s.Log);
        Assert.Equal("", (string)s.Settings["ExternalToken"]);
    }
}
