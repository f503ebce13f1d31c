/*
 * Covers the resident bills screen reached from a chart bar or from All residents: its list text,
 * sorting, name search and Back. Names parses the screen text returned by After into resident
 * names in list order, so the tests compare orderings and counts rather than whole screens.
 */
using static ActionCenter.Tests.Stand;

namespace ActionCenter.Tests;

public class ResidentsTests
{
    /// <summary>
    /// These steps open Birchwood Commons and then the list of all its residents.
    /// </summary>
    private static readonly string[] AllResidents = { "tap ActionListView 1", "tap All residents" };

    /// <summary>
    /// Keeps only list lines, which start with two spaces and contain " | Account: ", and takes the
    /// text between the "N. " number and the first bar. For example, "  3. Felix Reed | Account:
    /// ..." yields "Felix Reed".
    /// </summary>
    private static string[] Names(string screen) =>
        screen.Split('\n').Where(l => l.StartsWith("  ") && l.Contains(" | Account: ")).Select(l => l.Split('|')[0].Split(". ")[1].Trim()).ToArray();

    [Fact]
    public void ResidentsOfARangeShowTheirBillsWithoutZeroChargesThePeriodAndTheTitle()
    {
        using var s = new Stand();
        var output = s.Phone(SignIn("pmanager"), "tap ActionListView 1", "bar 2");

        // A row's total is the sum of its charges, as with 7.81 + 6.39 = 14.20 for Derek Price.
        // Felix Reed shows Water alone, which is the case of a zero charge being left out.
        Assert.Equal("== PrebillingResidents: Birchwood Commons (1001)\n07/2018 Billing for Birchwood Commons\nPeriod: 06/01/2018 - 06/30/2018\n[Options]\nlist BillList:\n" +
            "  1. Derek Price | Account: 1001-0122 | Building: D | Unit: 104 | Total: 14.20 | Water 7.81 | Sewer 6.39\n" +
            "  2. Elena Hughes | Account: 1001-0129 | Building: A | Unit: 205 | Total: 18.75 | Water 10.31 | Sewer 8.44\n" +
            "  3. Felix Reed | Account: 1001-0136 | Building: B | Unit: 306 | Total: 19.99 | Water 19.99\n", After(output, "bar 2"));
    }

    [Fact]
    public void SortingOrdersByTheChosenOptionAndNoneRestoresTheOrder()
    {
        using var s = new Stand();
        // Each sort goes Options, then Sort, then a choice. The last choice, None, must restore
        // the order first shown after All residents.
        var output = s.Phone(SignIn("pmanager"), AllResidents, "tap Options", "tap Sort", "Bill Amount (Desc)",
            "tap Options", "tap Sort", "Last Name (Asc)", "tap Options", "tap Sort", "Building", "tap Options", "tap Sort", "None");

        Assert.Contains("[choose] Select a sort order: 1) None 2) Last Name (Asc) 3) Last Name (Desc) 4) First Name (Asc) 5) First Name (Desc) " +
            "6) Building 7) Unit 8) Bill Amount (Asc) 9) Bill Amount (Desc) (Cancel)", After(output, "tap Sort"));
        Assert.Equal(new[] { "Olga Alvarez", "Nate Young", "Liam Diaz" }, Names(After(output, "Bill Amount (Desc)")).Take(3));
        Assert.Equal(new[] { "Olga Alvarez", "Carla Bennett", "Hector Brooks" }, Names(After(output, "Last Name (Asc)")).Take(3));
        Assert.Equal(new[] { "Ava Nguyen", "Elena Hughes", "Ivy Foster", "Mona Fischer", "Ben Kim" }, Names(After(output, "Building")).Take(5));
        Assert.Equal(Names(After(output, "tap All residents")), Names(After(output, "None")));
    }

    [Fact]
    public void SearchFiltersByNameFromThePromptOrTwoLettersInTheFieldAndClearShowsAll()
    {
        using var s = new Stand();
        // Searching through the prompt filters at once. In the field, one letter still leaves all
        // 15 residents and two letters filter. The last two Options taps open and then close the
        // options row.
        var output = s.Phone(SignIn("pmanager"), AllResidents, "tap Options", "tap Search", "reed", "tap Options", "tap Clear",
            "tap Options", "fill Search by name k", "fill Search by name ke", "tap Clear", "tap Options", "tap Options");

        Assert.Contains("[Sort] [Search] [Clear]\n<Search by name: >\n", After(output, "tap Options", 1));
        Assert.Equal(new[] { "Felix Reed" }, Names(After(output, "reed")));
        Assert.Contains("[Options]\n", After(output, "reed"));
        Assert.Equal(15, Names(After(output, "tap Clear", 1)).Length);
        Assert.Equal(15, Names(After(output, "fill Search by name k")).Length);
        Assert.Equal(new[] { "Keiko Tanaka" }, Names(After(output, "fill Search by name ke")));
        Assert.Equal(15, Names(After(output, "tap Clear")).Length);
        // Closing Options hides Sort, Search and Clear, so the list directly follows [Options].
        Assert.Contains("[Options]\nlist BillList:\n", After(output, "tap Options"));
    }

    [Fact]
    public void BackReturnsToThePrebillingTabsOfTheItemAndThenToTheItems()
    {
        using var s = new Stand();
        // Opens item 2, Cedar Point, so the first Back must land on that item's tabs and not
        // Birchwood's.
        var output = s.Phone(SignIn("pmanager"), "tap ActionListView 2", "tap All residents", "back", "back");

        Assert.StartsWith("== PrebillingTabbedPage\ntabs: *Resident Bills* | Utility Allocations\n", After(output, "back", 1));
        Assert.Contains("07/2018 Billing for Cedar Point Townhomes\nchart telChartAndroid", After(output, "back", 1));
        Assert.StartsWith("== ActionItems\n", After(output, "back"));
    }
}
