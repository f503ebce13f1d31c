using static ActionCenter.Tests.Stand;

namespace ActionCenter.Tests;

public class SessionTests
{
    [Fact]
    public void FirstLaunchClearsTheStoredTokenAndALaunchWithATokenOpensTheItems()
    {
        using var s = new Stand();
        s.Set(new { ExternalToken = s.Token("pmanager") });
        var first = s.Phone(SignIn("pmanager"));
        var signedIn = s.Log;
        var again = s.Phone();

        Assert.Contains("== LoginPageRedux", Opening(first));
        Assert.Contains("== ActionItems", again);
        Assert.Contains("1. 07/2018 Billing | Prebilling | Birchwood Commons | (off)", again);
        Assert.DoesNotContain("token issued", s.Log.Substring(signedIn.Length));
    }

    [Fact]
    public void ResumeOnAndroidReloadsTheItems()
    {
        using var s = new Stand();
        var output = s.Phone(SignIn("pmanager"), "sleep", () => s.Approve("pb-1001-2018-07"), "resume");

        Assert.DoesNotContain("Birchwood", After(output, "resume"));
    }

    [Fact]
    public void ResumeOnIosReloadsOnlyAfterAPush()
    {
        using var s = new Stand { Platform = "iOS" };
        var output = s.Phone(SignIn("pmanager"), () => s.Approve("pb-1001-2018-07"), "sleep", "resume", "push", "sleep", "resume");

        Assert.Contains("Birchwood", After(output, "push"));
        Assert.DoesNotContain("Birchwood", After(output, "resume"));
    }

    [Fact]
    public void LosingTheNetworkAlertsAndRegainingItReloadsOrOpensTheItems()
    {
        using var s = new Stand();
        var output = s.Phone(SignIn("pmanager"), "offline", "ok", () => s.Approve("pb-1001-2018-07"), "online",
            "tap Menu", "offline", "ok", "online");

        Assert.Contains("[alert] No internet connection found. Please try again later.", After(output, "offline", 1));
        Assert.DoesNotContain("Birchwood", After(output, "online", 1));
        Assert.Contains("== ActionItems", After(output, "online"));
    }
}
