/*
 * Each test starts its own server through a Stand, scripts one phone launch as input lines, and
 * then checks the screens printed after chosen inputs together with the server log. The cases
 * cover a stored token, a provider prefix on the user name, a user name without a prefix,
 * cancelling, and error alerts. The static import lets After and SignIn be called without
 * qualification.
 */
using static ActionCenter.Tests.Stand;

namespace ActionCenter.Tests;

public class SignInTests
{
    [Fact]
    public void SignInFetchesAManagerTokenOrChecksTheStoredTokenAndOpensTheItems()
    {
        using var s = new Stand();
        // The action runs only once the phone has echoed the typed line. The token is therefore in
        // the settings file while the web sign-in is open, and "back" is expected to reach the
        // items with it.
        var output = s.Phone("type Username pmanager", () => s.Set(new { ExternalToken = s.Token("pmanager") }), "back");

        // The test expects the token fetched by s.Token to be the second line the server logged.
        Assert.StartsWith("manager token issued", s.Log.Split('\n')[1]);
        Assert.Contains("1. 07/2018 Billing | Prebilling | Birchwood Commons", After(output, "back"));
        Assert.Contains("registration posted for pmanager", s.Log);
    }

    [Fact]
    public void SignInLooksUpTheProviderAndOpensTheItemsWithTheToken()
    {
        using var s = new Stand();
        var output = s.Phone("fill Username okta\\rlee", "tap Login", "tap Sign in");

        // The backslash is escaped as %5C in the hint, and the prefix before it becomes the acr
        // value idp:..., escaped as %3A.
        Assert.Contains("&login_hint=okta%5Crlee&acr_values=idp%3Aokta\n", After(output, "tap Login"));
        Assert.Contains("1. 07/2018 Billing | Prebilling | Harbor View Flats", After(output, "tap Sign in"));
        Assert.Contains("token issued for okta\\rlee (authorize, provider okta)", s.Log);
        Assert.Contains("registration posted for okta\\rlee: id=push-", s.Log);
    }

    [Fact]
    public void RealmsOfTalbeviaSignInWithoutAProviderAndTheNameIsTrimmedAndLowered()
    {
        using var s = new Stand();
        var output = s.Phone("type Username  PManager ", "back", "type Username Staff");

        // The typed value keeps its leading space because two spaces follow Username, so the hint
        // shows that trimming and lower-casing happen.
        Assert.Contains("&login_hint=pmanager\n", After(output, "type Username  PManager "));
        Assert.Contains("&login_hint=staff\n", After(output, "type Username Staff"));
    }

    [Fact]
    public void CancellingTheWebSignInGoesBackToSignIn()
    {
        using var s = new Stand();
        var output = s.Phone("type Username pmanager", "back");

        Assert.StartsWith("== LoginPageRedux\n<Username: >", After(output, "back"));
    }

    [Fact]
    public void SignInErrorsAlertAndStayOnSignIn()
    {
        using var s = new Stand();
        var output = s.Phone("tap Login", "ok", "type Username nobody", "ok", "offline", "ok", "fill Username pmanager", "tap Login");

        // With nth 1, After picks the first "tap Login", the empty-name attempt; the final one,
        // sent after going offline, is found by the default last-occurrence search.
        Assert.Contains("[alert] You must provide a username.", After(output, "tap Login", 1));
        Assert.Contains("[alert] The user 'nobody' was not found.", After(output, "type Username nobody"));
        Assert.Contains("[alert] No internet access.", After(output, "tap Login"));
        Assert.DoesNotContain("token issued for", s.Log);
    }
}
