/*
 * Drives whole Launcher windows through their named controls, as a user would. Buttons are found
 * by Name in the form's Controls and pressed with PerformClick. The content list and details pane
 * are then read back. The catalog tests read content.json beside the test binaries and, in one
 * case, rewrite it and restore it afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class LauncherTests
{
    /// <summary>
    /// Controls returns null for an unknown name, so a wrong name fails at the first use of the
    /// result.
    /// </summary>
    internal static LauncherActionButton Action(Launcher launcher, string name) => (LauncherActionButton)launcher.Controls[name];

    [Fact]
    public void CommunityPageShowsTheLinksAndFollowsTheLanguage()
    {
        using (Launcher launcher = new Launcher(new string[0]))
        {
            launcher.Show();
            Action(launcher, "Page_community").PerformClick();
            // Collected by name prefix and kept in form order, so platforms[0] is the same button
            // before and after the language changes.
            LauncherActionButton[] platforms = launcher.Controls.OfType<LauncherActionButton>().Where(b => b.Name.StartsWith("Platform_")).ToArray();
            Assert.Equal(7, platforms.Count(b => b.Visible));
            Assert.True(Action(launcher, "CommunityBuyCash").Visible);
            // CashAvailable is never set, so the button shows but cannot be pressed.
            Assert.False(Action(launcher, "CommunityBuyCash").Enabled);
            // The language click relabels the community view through ApplyLanguage.
            Action(launcher, "Language_en").PerformClick();
            Assert.Equal("Official website  ↗", platforms[0].Text);
            Action(launcher, "Language_pt").PerformClick();
            Assert.Equal("Site oficial  ↗", platforms[0].Text);
        }
    }
}

public class ContentPageTests
{
    /// <summary>
    /// The catalog file the launcher reads, in the test output folder.
    /// </summary>
    static readonly string Shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "content.json");

    /// <summary>
    /// Reads the rows of the shared ContentList, whatever page is showing.
    /// </summary>
    static LauncherContentListItem[] Items(Launcher launcher) => ((ListBox)launcher.Controls["ContentList"]).Items.Cast<LauncherContentListItem>().ToArray();

    [Fact]
    public void ShippedCatalogFillsTheQuestsAndEventsPages()
    {
        using (Launcher launcher = new Launcher(new string[0]))
        {
            launcher.Show();
            // The launcher opens on the quests page, so no click is needed.
            Assert.Equal(new[] { "First steps", "Stone breaker", "Spider dungeon" }, Items(launcher).Select(i => i.Title));
            LauncherTests.Action(launcher, "Page_events").PerformClick();
            // A page change selects row 0, so the details pane already holds this event's
            // description.
            Assert.Equal("Arena night", Items(launcher)[0].Title);
            // The occurrence starts at 23:00 UTC, 20:00 in America/Sao_Paulo.
            Assert.Contains("2027-01-09 20:00 – 2027-01-09 22:00 · confirmed", launcher.Controls["ContentDetails"].Text);
        }
    }

    [Fact]
    public void DemoCatalogIsRefusedWithoutPreviewAndListedWithIt()
    {
        string shipped = File.ReadAllText(Shipped);
        try
        {
            // Only the demo flag changes; finally puts the original text back so later tests still
            // read the shipped catalog.
            File.WriteAllText(Shipped, shipped.Replace("\"demo\": false", "\"demo\": true"));
            using (Launcher launcher = new Launcher(new string[0]))
            {
                // A refused catalog gives no rows, and its error message fills the details pane.
                Assert.Empty(Items(launcher));
                Assert.Contains("preview mode", launcher.Controls["ContentDetails"].Text);
            }
            // With --preview the same file is accepted and the three quests appear.
            using (Launcher launcher = new Launcher(new[] { "--preview" }))
                Assert.Equal(3, Items(launcher).Length);
        }
        finally { File.WriteAllText(Shipped, shipped); }
    }

    [Fact]
    public void ShippedCalendarFillsTheWeekInTheChosenLanguage()
    {
        LauncherWeeklyCalendar calendar = LauncherWeeklyCalendar.Embedded();
        Assert.Equal(new[] { "arena-duel", "daily-boss", "new-year-party" }, calendar.Events.Select(e => e.Id));
        using (Launcher launcher = new Launcher(new string[0]))
        {
            launcher.Show();
            // The language is chosen before the page, so the calendar rows are built in Spanish.
            LauncherTests.Action(launcher, "Language_es").PerformClick();
            LauncherTests.Action(launcher, "Page_calendar").PerformClick();
            LauncherContentListItem[] items = Items(launcher);
            // Any seven days hold the daily boss seven times and the Tuesday and Thursday duel twice.
            Assert.Equal(7, items.Count(i => i.Title == "Jefe diario"));
            Assert.Equal(2, items.Count(i => i.Title == "Duelo en la arena"));
            // The same day computation as ShowPage, so the first row belongs to today.
            DateTime today = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, calendar.Zone).Date;
            Assert.StartsWith(today.ToString("dddd", CultureInfo.GetCultureInfo("es-ES")), items[0].Subtitle);
            // The first row is selected on the page change, so the pane holds exactly its
            // description.
            Assert.Equal(calendar.Events.Single(e => e.Title("es") == items[0].Title).Description("es"), launcher.Controls["ContentDetails"].Text);
        }
    }
}
