/*
 * Tests sign-in persistence and reloads: first launch, relaunch with a stored token, resume on
 * Android and iOS, and losing and regaining the network. Calling s.Phone a second time on the same
 * Stand acts as a relaunch with the settings the first run left behind.
 */
using static ActionCenter.Tests.Stand;

namespace ActionCenter.Tests;

public class SessionTests
{
    [Fact]
    public void FirstLaunchClearsTheStoredTokenAndALaunchWithATokenOpensTheItems()
    {
        using var s = new Stand();
        // A token stored before the very first launch is discarded, so sign-in is still asked for.
        s.Set(new { ExternalToken = s.Token("pmanager") });
        var first = s.Phone(SignIn("pmanager"));
        var signedIn = s.Log;
        var again = s.Phone();

        Assert.Contains("== LoginPageRedux", Opening(first));
        Assert.Contains("== ActionItems", again);
        Assert.Contains("1. 07/2018 Billing | Prebilling | Birchwood Commons | (off)", again);
        // signedIn marks where the log stood after the first run. The relaunch issues no token and
        // fetches the items twice.
        Assert.DoesNotContain("token issued", s.Log.Substring(signedIn.Length));
        Assert.Equal(2, s.Log.Substring(signedIn.Length).Split("action items sent to pmanager").Length - 1);
    }

    [Fact]
    public void ResumeOnAndroidReloadsTheItems()
    {
        using var s = new Stand();
        // The item approved while the phone sleeps must vanish on resume.
        var output = s.Phone(SignIn("pmanager"), "sleep", () => s.Approve("pb-1001-2018-07"), "resume");

        Assert.DoesNotContain("Birchwood", After(output, "resume"));
    }

    [Fact]
    public void ResumeOnIosReloadsOnlyAfterAPush()
    {
        using var s = new Stand { Platform = "iOS" };
        // On iOS, resuming alone keeps the old list; only after the push does the next resume drop
        // Birchwood.
        var output = s.Phone(SignIn("pmanager"), () => s.Approve("pb-1001-2018-07"), "sleep", "resume", "push", "sleep", "resume");

        Assert.Contains("Birchwood", After(output, "push"));
        Assert.DoesNotContain("Birchwood", After(output, "resume"));
    }

    [Fact]
    public void ResumingOfflineOnIosAfterAPushOpensTheItemsWithTheirViewModel()
    {
        using var s = new Stand { Platform = "iOS" };
        var output = s.Phone(SignIn("pmanager"), "tap Menu", "offline", "ok", "push", "sleep", "resume");

        Assert.Contains("== ActionItems\n[Menu]\nGroup by [Type] [Refresh]\n", After(output, "resume"));
    }

    [Fact]
    public void LosingTheNetworkAlertsAndRegainingItOpensSignInReloadsOrOpensTheItems()
    {
        using var s = new Stand();
        // Going offline before sign-in alerts, and coming back opens the sign-in page. Later,
        // regaining the network reloads the list without the approved item, and from the menu it
        // opens ActionItems.
        var output = s.Phone("offline", "ok", "online", SignIn("pmanager"), "offline", "ok", () => s.Approve("pb-1001-2018-07"),
            "online", "tap Menu", "offline", "ok", "online");

        Assert.Contains("[alert] No internet connection found. Please try again later.", After(output, "offline", 1));
        Assert.StartsWith("== LoginPage\nweb: ", After(output, "type Username pmanager"));
        Assert.Contains("== ActionItems", After(output, "tap Sign in"));
        Assert.DoesNotContain("Birchwood", After(output, "online", 2));
        Assert.Contains("== ActionItems", After(output, "online"));
    }
}
