/*
 * Drives the staff settings page: portfolio and property suggestions, masking as a portfolio,
 * property or user, switching to the Testing environment, and logging out. Masks change which
 * action items and contacts the list shows, and the log counts the push registration updates
 * caused by each successful mask save.
 */
using static ActionCenter.Tests.Stand;

namespace ActionCenter.Tests;

public class SettingsTests
{
    [Fact]
    public void StaffSeeAllPortfoliosAndPropertiesByNameAndNumberAndTheCurrentMask()
    {
        using var s = new Stand();
        // Suggestions match part of the name, so n finds portfolios and ar finds properties, each
        // shown with its number in brackets.
        var output = s.Phone(SignIn("staff"), "tap Menu", "fill Portfolio n", "fill Portfolio", "fill Property ar");

        // Before any typing, all three fields and Save are shown and no mask is set.
        Assert.StartsWith("== TalbeviaSelector: Settings\n(off) Testing environment (SAT)\nCurrent mask: None\nSelect one\n<Portfolio: >\n<Property: >\n<User name: >\n[Save]\n",
            After(output, "tap Menu"));
        Assert.Contains("[Northwind Residential (300)]\n[Summit Communities (310)]\n", After(output, "fill Portfolio n"));
        Assert.Contains("[Cedar Point Townhomes (1002)]\n[Harbor View Flats (1004)]\n", After(output, "fill Property ar"));
    }

    [Fact]
    public void MaskingAsAPortfolioAPropertyOrAUserReloadsTheItemsAsThatMask()
    {
        using var s = new Stand();
        // Saves a portfolio mask, then a property mask, then user masks. The user nobody is
        // unknown, okta\rlee works, and a save made while offline fails.
        var output = s.Phone(SignIn("staff"), "tap Menu", "fill Portfolio Summit", "tap Summit Communities (310)", "tap Save",
            "tap Menu", "fill Property Cedar", "tap Cedar Point Townhomes (1002)", "tap Save",
            "tap Menu", "type User name nobody", "tap Save", "ok", "type User name okta\\rlee", "tap Save", "tap Menu",
            "offline", "ok", "type User name pmanager", "tap Save");

        // Under Summit Communities the list holds the items of its properties, and the rep and
        // account manager change with them.
        Assert.Contains("  1. 07/2018 Billing | Prebilling | Riverside Lofts | (off)\n  2. 07/2018 Billing | Prebilling | Harbor View Flats | (off)\n" +
            "  -- Utility Alert --\n  3. Water - High Usage | Utility Alert | Riverside Lofts | (off)\nProperty Services Representative\nKevin\n" +
            "[(206) 555-0164]\n[kevin.osei@talbevia.example]\nAccount Manager\nLaura\n", After(output, "tap Save", 1));
        Assert.Contains("Current mask: Summit Communities (310)\n", After(output, "tap Menu", 2));
        Assert.Contains("  1. 07/2018 Billing | Prebilling | Cedar Point Townhomes | (off)\n  -- Utility Alert --\n" +
            "  2. Electric - High Usage | Utility Alert | Cedar Point Townhomes | (off)\n", After(output, "tap Save", 2));
        Assert.Contains("[alert] The user 'nobody' was not found.", After(output, "tap Save", 3));
        // The okta\rlee mask lists only Harbor View Flats.
        Assert.Contains("list ActionListView:\n  -- Prebilling --\n  1. 07/2018 Billing | Prebilling | Harbor View Flats | (off)\nProperty", After(output, "tap Save", 4));
        Assert.Contains("Current mask: okta\\rlee\n", After(output, "tap Menu"));
        // The offline save gives the generic error alert.
        Assert.Contains("[alert] An unexpected error has occured. Please try again later.", After(output, "tap Save"));
        // There is one registration update per successful save: the portfolio, the property and
        // okta\rlee.
        Assert.Equal(3, s.Log.Split('\n').Count(l => l.StartsWith("registration updated for staff")));
    }

    [Fact]
    public void SwitchingToTestingAsksThenLogsOutAndSignsInThereWithTheSatProviderRules()
    {
        using var s = new Stand();
        // No keeps the current environment, while Yes clears the badge and returns to sign-in
        // against the SAT identity server.
        var output = s.Phone(SignIn("staff"), "tap Menu", "toggle Testing environment (SAT)", "No", "toggle Testing environment (SAT)", "Yes",
            "type Username azuread\\bob", "tap Sign in", "type Username okta\\zed");

        Assert.Contains("[confirm] Are you sure you want to switch to the Testing environment? This will require you to login again. (Yes/No)",
            After(output, "toggle Testing environment (SAT)"));
        Assert.StartsWith("== TalbeviaSelector: Settings\n(off) Testing environment (SAT)\n", After(output, "No"));
        Assert.StartsWith("badge: cleared\n== LoginPageRedux\n", After(output, "Yes"));
        Assert.Contains("web: https://idsat.auth.example/identity/connect/authorize?", After(output, "type Username azuread\\bob"));
        // The part before the backslash chooses the identity provider in acr_values, with azuread
        // giving AzureAD and okta giving okta. The backslash is encoded as %5C in login_hint.
        Assert.Contains("&login_hint=azuread%5Cbob&acr_values=idp%3AAzureAD\n", After(output, "type Username azuread\\bob"));
        // Sign in leaves this page in place here, and the SAT choice is saved in settings.
        Assert.StartsWith("== LoginPageRedux\n", After(output, "tap Sign in"));
        Assert.Contains("&login_hint=okta%5Czed&acr_values=idp%3Aokta\n", After(output, "type Username okta\\zed"));
        Assert.Equal("SAT", (string)s.Settings["Environment"]);
    }

    [Fact]
    public void LogOutClearsTheTokensAndTheBadgeAndOpensSignIn()
    {
        using var s = new Stand();
        var output = s.Phone(SignIn("pmanager"), "tap Menu", "tap Log out");
        var again = s.Phone();

        // Log out clears the badge and the stored token, so the next launch asks for sign-in
        // again.
        Assert.StartsWith("badge: cleared\n== LoginPageRedux\n", After(output, "tap Log out"));
        Assert.Equal("", (string)s.Settings["ExternalToken"]);
        Assert.Contains("== LoginPageRedux", again);
    }

    [Fact]
    public void OpenSuggestionsOfOneFieldHideTheOtherFields()
    {
        using var s = new Stand();
        var output = s.Phone(SignIn("staff"), "tap Menu", "fill Portfolio Summit", "fill Portfolio zzz", "fill Property Cedar");

        // While a field has suggestions, the environment switch and the other fields vanish,
        // leaving that field, its matches, Save and Log out.
        Assert.Equal("== TalbeviaSelector: Settings\nCurrent mask: None\nSelect one\n<Portfolio: Summit>\n[Summit Communities (310)]\n[Save]\n[Log out]\n",
            After(output, "fill Portfolio Summit"));
        // With no match, all the fields return.
        Assert.Contains("(off) Testing environment (SAT)\nCurrent mask: None\nSelect one\n<Portfolio: zzz>\n<Property: >\n<User name: >\n",
            After(output, "fill Portfolio zzz"));
        Assert.Equal("== TalbeviaSelector: Settings\nCurrent mask: None\nSelect one\n<Property: Cedar>\n[Cedar Point Townhomes (1002)]\n[Save]\n[Log out]\n",
            After(output, "fill Property Cedar"));
    }
}
