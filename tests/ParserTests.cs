/*
 * Checks the two parsers on small inline documents: LauncherContentCatalog.Parse for the quest and
 * event catalog, and LauncherWeeklyCalendar.Parse for the weekly calendar. Each failure case
 * starts from the valid text and swaps one substring, so the expected exception can only come from
 * that change. A last test checks which days a weekly event falls on, including one that runs past
 * midnight.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

// Windows Forms under Mono takes one test class at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ParserTests
{
    // Written with ' for " to stay readable; each fault below replaces one piece of a valid file.
    static readonly string Catalog = ("{'schema':1,'product':'Ultimate Gems Cloud','catalogId':'test','publishedAtUtc':'2026-12-01T00:00:00Z',"
        + "'reviewedAtUtc':'2026-11-30T00:00:00Z','expiresAtUtc':'2027-02-01T00:00:00Z','timeZone':'America/Sao_Paulo','status':'confirmed','demo':false,"
        + "'coverageUtc':{'fromUtc':'2026-12-01T00:00:00Z','toUtc':'2027-01-01T00:00:00Z'},"
        + "'quests':[{'id':'q1','title':'Stone hunt','category':'daily','summary':'Break stones','details':'','availability':'conditional','rewards':['500 gems']}],"
        + "'events':[{'id':'e1','title':'Arena night','summary':'','details':'','scheduleState':'confirmed'},{'id':'e2','title':'Siege','summary':'','details':'','scheduleState':'unconfirmed'}],"
        + "'occurrences':[{'id':'o1','eventId':'e1','startsAtUtc':'2026-12-20T23:00:00Z','state':'confirmed'}]}").Replace('\'', '"');
    /// <summary>
    /// Two events: an arena on Tuesday and Thursday, and a Friday party with a start and end date
    /// whose 02:00 end comes before its 22:00 start.
    /// </summary>
    static readonly string Calendar = ("{'schema_version':2,'time_zone':'America/Sao_Paulo','informational_only':true,'updated_at_utc':'2026-12-01T12:00:00Z','events':["
        + "{'id':'arena','weekdays':[2,4],'time_local':'20:00','end_time_local':'21:00','date':null,'status':'planned','category':'arena',"
        + "'title':{'pt':'Arena','en':'Arena','es':'Arena'},'description':{'pt':'','en':'','es':''}},"
        + "{'id':'party','weekdays':[5],'time_local':'22:00','end_time_local':'02:00','date':'2026-12-18','end_date':'2026-12-19','status':'coming_soon','category':'coming_soon',"
        + "'title':{'pt':'Festa','en':'Party','es':'Fiesta'},'description':{'pt':'','en':'','es':''}}]}").Replace('\'', '"');

    /// <summary>
    /// An empty from leaves the text as it is; from and to are also written with ' and converted
    /// the same way.
    /// </summary>
    static byte[] Bytes(string json, string from = "", string to = "") => Encoding.UTF8.GetBytes(from == "" ? json : json.Replace(from.Replace('\'', '"'), to.Replace('\'', '"')));

    [Fact]
    public void ValidCatalogAndCalendarParseWithTheirFields()
    {
        // The false argument means a demo catalog is not accepted in this call.
        LauncherContentCatalog catalog = LauncherContentCatalog.Parse(Bytes(Catalog), false);
        Assert.Equal("test", catalog.CatalogId);
        // The zone id resolves to a zone whose base offset is three hours behind UTC.
        Assert.Equal(TimeSpan.FromHours(-3), catalog.Zone.BaseUtcOffset);
        Assert.Equal(new[] { "500 gems" }, catalog.Quests.Single().Rewards);
        // The quest has no prerequisites key and still gets an empty list.
        Assert.Empty(catalog.Quests[0].Prerequisites);
        Assert.Equal(new[] { "e1", "e2" }, catalog.Events.Select(e => e.Id));
        Assert.Equal(new DateTime(2026, 12, 20, 23, 0, 0, DateTimeKind.Utc), catalog.Occurrences.Single().StartsAtUtc);
        // The occurrence has no endsAtUtc, which gives a null end.
        Assert.Null(catalog.Occurrences[0].EndsAtUtc);
        LauncherWeeklyCalendar calendar = LauncherWeeklyCalendar.Parse(Bytes(Calendar));
        Assert.Equal(new[] { "arena", "party" }, calendar.Events.Select(e => e.Id));
        Assert.Equal("Party", calendar.Events[1].Title("en"));
        Assert.Equal(new DateTime(2026, 12, 19), calendar.Events[1].EndDate);
    }

    /// <summary>
    /// Cases in order: a duplicated key, content after the root object, a demo catalog without
    /// preview, an occurrence start moved onto the coverage end, and an occurrence pointing at the
    /// unconfirmed event.
    /// </summary>
    [Theory]
    [InlineData("'demo':false", "'demo':false,'demo':false")]
    [InlineData("'confirmed'}]}", "'confirmed'}]}{}")]
    [InlineData("'demo':false", "'demo':true")]
    [InlineData("'startsAtUtc':'2026-12-20T23:00:00Z'", "'startsAtUtc':'2027-01-01T00:00:00Z'")]
    [InlineData("'eventId':'e1'", "'eventId':'e2'")]
    public void CatalogFaultsThrow(string from, string to)
    {
        Assert.Throws<FormatException>(() => LauncherContentCatalog.Parse(Bytes(Catalog, from, to), false));
    }

    /// <summary>
    /// Cases: a weekday list that no longer matches the party's Friday, numbered 5, and an end date
    /// equal to the start date although the end time comes before the start time.
    /// </summary>
    [Theory]
    [InlineData("'weekdays':[5]", "'weekdays':[6]")]
    [InlineData("'end_date':'2026-12-19'", "'end_date':'2026-12-18'")]
    public void CalendarFaultsThrow(string from, string to)
    {
        Assert.Throws<InvalidDataException>(() => LauncherWeeklyCalendar.Parse(Bytes(Calendar, from, to)));
    }

    [Fact]
    public void EventsAreOnTheirWeekdaysAndAcrossMidnight()
    {
        // The arena falls on Tuesday and Thursday but not on the Wednesday between them.
        LauncherWeeklyCalendar calendar = LauncherWeeklyCalendar.Parse(Bytes(Calendar));
        // 2026-12-15 is a Tuesday; the party runs from Friday the 18th at 22:00 to 02:00.
        Assert.Equal(new[] { true, false, true }, new[] { 15, 16, 17 }.Select(d => calendar.Events[0].On(new DateTime(2026, 12, d))));
        // The party falls on its Friday and on the Saturday its 02:00 end reaches, but not on the
        // days before or after.
        Assert.Equal(new[] { false, true, true, false }, new[] { 17, 18, 19, 20 }.Select(d => calendar.Events[1].On(new DateTime(2026, 12, d))));
    }
}
