/*
 * Signs in as the manager user and drives the utility alert screen: its details and comments,
 * saving notes, closing with a variance reason, drafting an email to the contact, and opening the
 * bill document. Some tests launch the phone twice on one Stand. The second launch skips signing
 * in and depends on the settings file and server state surviving from the first. Other tests build
 * a Stand whose data file is edited to blank the contact emails or to replace a details URL.
 */
using static ActionCenter.Tests.Stand;

namespace ActionCenter.Tests;

public class UtilityAlertTests
{
    private const string Alert = "tap ActionListView 4";

    [Fact]
    public void TheAlertShowsItsDetailsAndTheSavedNotes()
    {
        using var s = new Stand();
        var output = s.Phone(SignIn("pmanager"), Alert);

        Assert.Equal("== UtilityAlert: Cedar Point Townhomes\ntoolbar: [Close] [Contact]\n[High Usage]\nStatus: Open\n" +
            "Problem Summary\nDaily usage above prior bill\nWho is Affected\n4471229001\nWork Plan\nReview high electric usage\n" +
            "More Info\n7/3/2018 12:00:00 AM\n6/1/2018 - 6/30/2018\nWatch this space for updates!\nmaria.lopez@talbevia.example\nTKT-240771\n" +
            "Personalize this Alert\nYour Notes* <Up to 255 characters: >\nComments by Fabrikam Gas Co.\n07/03/2018 system: Alert opened for review.\n",
            After(output, Alert));
    }

    [Fact]
    public void NotesAreSavedToTheCaseWhichStaysOpen()
    {
        using var s = new Stand();
        s.Phone(SignIn("pmanager"), Alert, "type Up to 255 characters call the utility");
        // The second launch has no sign-in steps. The saved note is expected to appear after the
        // opening comment, dated with whatever day the test runs.
        var again = s.Phone(Alert);

        Assert.Contains("alert saved 50231 task TSK-88231 by pmanager: notes=\"call the utility\"", s.Log);
        Assert.Matches(@"07/03/2018 system: Alert opened for review\.\n\d\d/\d\d/\d{4} pmanager: call the utility\n", After(again, Alert));
    }

    [Theory]
    [InlineData("Android")]
    [InlineData("iOS")]
    public void CloseAsksAVarianceReasonClosesTheCaseAndGoesBackWithoutItUnlessCancelled(string platform)
    {
        using var s = new Stand { Platform = platform };
        // The first Close is cancelled and the alert stays open. The second picks reason 2 and
        // returns to the list with a badge of 4. Reopening the same position shows another
        // property's alert, and closing with Other while offline alerts and leaves that alert on
        // screen.
        var output = s.Phone(SignIn("pmanager"), Alert, "fill Up to 255 characters fixed", "tap Close", "Cancel", "tap Close", "Seasonal usage",
            Alert, "offline", "ok", "tap Close", "Other");

        Assert.Contains("[choose] Please select a variance reason: 1) Still investigating 2) Seasonal usage 3) Utility rate increase " +
            "4) Occupancy change 5) Leak or equipment repaired 6) Billing error reported to utility 7) Other (Cancel)", After(output, "tap Close", 1));
        Assert.StartsWith("== UtilityAlert", After(output, "Cancel"));
        Assert.Contains("badge: 4\n== ActionItems\n", After(output, "Seasonal usage"));
        Assert.DoesNotContain("Electric - High Usage", After(output, "Seasonal usage"));
        // EndsWith requires that the failed offline close adds no log line after the successful
        // one. reasonId 2 is the position of "Seasonal usage" in the choice list.
        Assert.EndsWith("alert closed 50231 task TSK-88231 by pmanager: reasonId=2 notes=\"fixed\"", s.Log);
        Assert.StartsWith("== UtilityAlert: Riverside Lofts\n", After(output, "Other"));
        Assert.Contains("[alert] Unable to close. Please try again later.", After(output, "Other"));
    }

    [Fact]
    public void ContactDraftsToThePsrWithTheTicketOrFailsWithoutAnEmail()
    {
        using var s = new Stand();
        var output = s.Phone(SignIn("pmanager"), Alert, "tap Contact");
        // A second Stand with every property's PSR email blanked runs alongside the first.
        using var noEmail = new Stand(d =>
        {
            foreach (var p in d["Properties"])
                p["Contacts"]["PsrEmail"] = "";
        });
        var failed = noEmail.Phone(SignIn("pmanager"), Alert, "tap Contact");

        // The draft is addressed to the email shown in the alert details, and the ticket number
        // follows on the next line.
        Assert.StartsWith("draft: to=maria.lopez@talbevia.example subject=\n  | TKT-240771\n", After(output, "tap Contact"));
        Assert.StartsWith("[error] Error opening email.\n", After(failed, "tap Contact"));
    }

    [Theory]
    [InlineData("Android", "https://docs.google.com/gview?embedded=true&url=")]
    [InlineData("iOS", "")]
    public void TheAlertTypeOpensTheBillsPdfOrAlertsWhenThereIsNone(string platform, string viewer)
    {
        // Only this Stand's data has the URL in the details of the item at index 4 replaced with
        // text that is not a URL.
        using var s = new Stand(d => d["ActionItems"][4]["Details"]["URL"] = "not a url") { Platform = platform };
        var output = s.Phone(SignIn("pmanager"), Alert, "tap High Usage");
        // A second launch on the same Stand reuses the stored sign-in and opens another list
        // entry.
        var none = s.Phone("tap ActionListView 5", "tap High Usage");

        // On Android the bill link is placed after an embedded document viewer prefix, and on iOS
        // it is opened directly. In both cases the source URL is percent-encoded inside the query.
        Assert.StartsWith($"browser: {viewer}https://documents.talbevia.example/bills/pdf?source=https%3A%2F%2Futilitybills.example%2Finvoices%2F4471229001%2F2018-06\n",
            After(output, "tap High Usage"));
        Assert.Contains("[alert] Unable to open.", After(none, "tap High Usage"));
    }
}
