/*
 * Runs a desktop launcher window with four pages picked by a row of buttons: quests and events
 * from a content.json catalog beside the program, a seven-day view of an embedded weekly calendar,
 * and a community view that owns its own controls. Every page switch and language switch goes
 * through ShowPage, which refills the shared list and resets the details pane. Selecting a list
 * row then fills the details through Describe. All positions are given in design pixels and pass
 * through ContentPosition or the paint transform, so the same numbers fit any screen DPI. A
 * refused or unreadable catalog leaves catalog null and shows the reason instead.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// The main window. Controls and painting use design pixels of an 834 x 600 window, multiplied by
/// the screen's scale through ContentPosition and the paint transform.
/// </summary>
internal sealed class Launcher : Form
{
    /// <summary>
    /// The billing integration is not part of this project, so nothing in the program sets this
    /// and the shop stays closed.
    /// </summary>
    internal static bool CashAvailable;
    /// <summary>
    /// Two-letter code read by L and the calendar texts; any code other than en or es gets the
    /// Portuguese wording from L.
    /// </summary>
    internal string ContentLanguage = "pt";
    /// <summary>
    /// Screen DPI divided by 96 and fixed at construction; at 144 DPI it is 1.5, so the 834 x 600
    /// design becomes 1251 x 900 pixels.
    /// </summary>
    private readonly float scale;
    private readonly Bitmap header = LauncherDrawing.Asset("header.png");
    /// <summary>
    /// Indexed by page number: 0 quests, 1 events, 2 calendar, 3 community.
    /// </summary>
    private readonly LauncherActionButton[] pages = new LauncherActionButton[4];
    private readonly LauncherActionButton[] languages = new LauncherActionButton[3];
    private readonly LauncherCommunityView community;
    /// <summary>
    /// Null when content.json could not be read or parsed; catalogError then holds the message.
    /// </summary>
    private readonly LauncherContentCatalog catalog;
    private readonly string catalogError;
    private readonly LauncherWeeklyCalendar calendar = LauncherWeeklyCalendar.Embedded();
    // One list and one details pane serve the quests, events and calendar pages.
    private readonly ListBox list = new ListBox { Name = "ContentList", DrawMode = DrawMode.OwnerDrawFixed, IntegralHeight = false, BorderStyle = BorderStyle.None, BackColor = LauncherDrawing.Panel };
    private readonly TextBox details = new TextBox { Name = "ContentDetails", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, BorderStyle = BorderStyle.None, BackColor = LauncherDrawing.Panel, ForeColor = LauncherDrawing.Ink };
    /// <summary>
    /// Current page, kept so a language change can rebuild the same page; it starts at 0, the
    /// quests page.
    /// </summary>
    private int page;
    [STAThread]
    private static void Main(string[] args)
    {
        Application.EnableVisualStyles();
        Application.Run(new Launcher(args));
    }
    internal Launcher(string[] args)
    {
        // Mono has no Control.DeviceDpi, so the DPI is read from a Graphics.
        using (Graphics g = CreateGraphics()) scale = g.DpiX / 96f;
        Text = "Gems Launcher";
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = LauncherDrawing.Base;
        DoubleBuffered = true;
        ClientSize = new Size((int)(834 * scale), (int)(600 * scale));
        // The page buttons are in the order of the page numbers that ShowPage reads.
        string[] keys = { "quests", "events", "calendar", "community" };
        for (int i = 0; i < pages.Length; i++)
        {
            // Copied so each handler keeps its own number; every lambda shares the for loop
            // variable, so without the copy they would all see its final value of 4.
            int index = i;
            pages[i] = AddContentAction("Page_" + keys[i], (s, e) => ShowPage(index));
        }
        string[] codes = { "pt", "en", "es" };
        for (int i = 0; i < languages.Length; i++)
        {
            // Per-iteration copy, as with index, so each button sets its own code.
            string code = codes[i];
            languages[i] = AddContentAction("Language_" + code, (s, e) => { ContentLanguage = code; ApplyLanguage(); });
            languages[i].Quiet = true;
            languages[i].Text = code.ToUpperInvariant();
        }
        community = new LauncherCommunityView(this);
        // A demonstration catalog is only accepted when the program was started with --preview.
        try { catalog = LauncherContentCatalog.Parse(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "content.json")), args.Contains("--preview")); }
        catch (IOException ex) { catalogError = ex.Message; }
        catch (FormatException ex) { catalogError = ex.Message; }
        // Row height of 46 design pixels, which DrawListItem splits into a title band and a
        // subtitle band.
        list.ItemHeight = (int)(46 * scale);
        list.DrawItem += DrawListItem;
        // Also fires when ShowPage selects row 0, so the pane shows the first entry after every
        // page change; an empty list gives an empty pane.
        list.SelectedIndexChanged += (s, e) => details.Text = list.SelectedItem == null ? "" : Describe(((LauncherContentListItem)list.SelectedItem).Value);
        // Sized in pixels so that it follows scale directly, not the system's point-to-pixel
        // conversion.
        details.Font = new Font("Segoe UI", 13 * scale, GraphicsUnit.Pixel);
        Controls.Add(list);
        Controls.Add(details);
        // Sets the button labels and builds page 0, which also gives the list and details their
        // first positions.
        ApplyLanguage();
    }
    /// <summary>
    /// Picks one of three literal translations at call time, so texts must be built again after
    /// ContentLanguage changes, as ApplyLanguage does.
    /// </summary>
    private string L(string pt, string en, string es) => ContentLanguage == "en" ? en : ContentLanguage == "es" ? es : pt;
    private void ApplyLanguage()
    {
        string[] labels = { L("Missões", "Quests", "Misiones"), L("Eventos", "Events", "Eventos"),
            L("Calendário", "Calendar", "Calendario"), L("Comunidade", "Community", "Comunidad") };
        for (int i = 0; i < pages.Length; i++) pages[i].Text = labels[i];
        // Only the button whose name ends in the current code is shown selected.
        foreach (LauncherActionButton button in languages) button.Selected = button.Name == "Language_" + ContentLanguage;
        community.ApplyLanguage();
        // Rebuilding the page makes list titles, calendar subtitles and the details text follow
        // the new language.
        ShowPage(page);
    }
    private void ShowPage(int index)
    {
        page = index;
        for (int i = 0; i < pages.Length; i++) pages[i].Selected = i == index;
        community.SetVisible(index == 3);
        // Clearing first keeps rows of the previous page from mixing with the new ones.
        list.Items.Clear();
        if (catalog != null && index == 0) foreach (LauncherQuest quest in catalog.Quests) list.Items.Add(new LauncherContentListItem { Title = quest.Title, Subtitle = quest.Summary, Value = quest });
        if (catalog != null && index == 1) foreach (LauncherEvent item in catalog.Events) list.Items.Add(new LauncherContentListItem { Title = item.Title, Subtitle = item.Summary, Value = item });
        if (index == 2)
        {
            // Seven days from today in the calendar's zone, each with the events on that day.
            CultureInfo culture = CultureInfo.GetCultureInfo(L("pt-BR", "en-US", "es-ES"));
            // Today's date in the calendar's zone, not the machine's, so the week starts where the
            // calendar's own day starts.
            DateTime today = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, calendar.Zone).Date;
            // Rows come out day by day, and within a day in the calendar's event order; an event
            // on every day gets seven rows.
            for (DateTime day = today; day < today.AddDays(7); day = day.AddDays(1))
                foreach (LauncherWeeklyEvent weekly in calendar.Events.Where(w => w.On(day)))
                    list.Items.Add(new LauncherContentListItem { Title = weekly.Title(ContentLanguage), Value = weekly,
                        Subtitle = day.ToString("dddd, d MMMM", culture) + (weekly.TimeLocal == null ? "" : " · " + weekly.TimeLocal + (weekly.EndTimeLocal == null ? "" : "–" + weekly.EndTimeLocal)) });
        }
        // Without a catalog, its pages show the reason in place of the list.
        bool failed = catalog == null && index < 2;
        // Page 3 hides both controls because the community view fills that page.
        list.Visible = index != 3 && !failed;
        details.Visible = index != 3;
        // The message stays because the list is empty, so no selection overwrites it.
        details.Text = failed ? catalogError : "";
        ContentPosition(list, 44, 253, 336, 305);
        // On failure the pane spans both columns: 44 + 746 reaches the same right edge, 790, as
        // 392 + 398.
        ContentPosition(details, failed ? 44 : 392, 253, failed ? 746 : 398, 305);
        // Runs after details.Text is reset, so the selection handler writes the first row's
        // description last.
        if (list.Items.Count > 0) list.SelectedIndex = 0;
        Invalidate(true);
    }
    /// <summary>
    /// The words the launcher adds follow ContentLanguage; the catalog's own texts stay as written.
    /// </summary>
    private string Describe(object value)
    {
        // Calendar rows carry their own translated description and skip the catalog layout below.
        LauncherWeeklyEvent weekly = value as LauncherWeeklyEvent;
        if (weekly != null) return weekly.Description(ContentLanguage);
        LauncherQuest quest = value as LauncherQuest;
        LauncherEvent item = value as LauncherEvent;
        StringBuilder text = new StringBuilder();
        text.AppendLine(quest != null ? quest.Details : item.Details).AppendLine();
        if (quest != null)
        {
            text.AppendLine(L("Categoria", "Category", "Categoría") + ": " + quest.Category);
            text.AppendLine(L("Disponibilidade", "Availability", "Disponibilidad") + ": " + quest.Availability);
        }
        else text.AppendLine(L("Agenda", "Schedule", "Programación") + ": " + item.ScheduleState);
        text.AppendLine(L("Pré-requisitos", "Prerequisites", "Requisitos previos") + ": " + string.Join(", ", quest != null ? quest.Prerequisites : item.Prerequisites));
        text.AppendLine(L("Recompensas", "Rewards", "Recompensas") + ": " + string.Join(", ", quest != null ? quest.Rewards : item.Rewards));
        if (item != null)
        {
            // The zone id is printed once so the times listed below can be read against it.
            text.AppendLine(L("Ocorrências", "Occurrences", "Ocurrencias") + " (" + catalog.TimeZoneId + "):");
            // Occurrences are matched to the event by EventId and kept in catalog order.
            foreach (LauncherOccurrence occurrence in catalog.Occurrences.Where(o => o.EventId == item.Id))
                text.AppendLine("- " + Local(occurrence.StartsAtUtc) + (occurrence.EndsAtUtc.HasValue ? " – " + Local(occurrence.EndsAtUtc.Value) : "") + " · " + occurrence.State);
        }
        return text.ToString();
    }
    /// <summary>
    /// Converts UTC into the catalog's zone; with an offset of three hours behind UTC, 02:00
    /// becomes 23:00 on the previous day.
    /// </summary>
    private string Local(DateTime utc) => TimeZoneInfo.ConvertTimeFromUtc(utc, catalog.Zone).ToString("yyyy-MM-dd HH:mm");
    private void DrawListItem(object sender, DrawItemEventArgs e)
    {
        // The list raises this event with index −1 when it has no rows, and there is nothing to
        // draw.
        if (e.Index < 0) return;
        LauncherContentListItem item = (LauncherContentListItem)list.Items[e.Index];
        using (SolidBrush back = new SolidBrush((e.State & DrawItemState.Selected) != 0 ? Color.FromArgb(52, 33, 80) : LauncherDrawing.Panel)) e.Graphics.FillRectangle(back, e.Bounds);
        RectangleF r = e.Bounds;
        // Title band from 3 to 25 and subtitle band from 24 to 42 design pixels, each inset 10 on
        // both sides, inside the 46-pixel row.
        LauncherDrawing.Text(e.Graphics, item.Title, 14 * scale, FontStyle.Bold, LauncherDrawing.Ink, new RectangleF(r.X + 10 * scale, r.Y + 3 * scale, r.Width - 20 * scale, 22 * scale));
        LauncherDrawing.Text(e.Graphics, item.Subtitle, 12 * scale, FontStyle.Regular, LauncherDrawing.Muted, new RectangleF(r.X + 10 * scale, r.Y + 24 * scale, r.Width - 20 * scale, 18 * scale));
    }
    /// <summary>
    /// Adds the button to the form under its name; ApplyLanguage and the tests find buttons by that
    /// name.
    /// </summary>
    internal LauncherActionButton AddContentAction(string name, EventHandler click)
    {
        LauncherActionButton button = new LauncherActionButton { Name = name };
        button.Click += click;
        Controls.Add(button);
        return button;
    }
    internal void ContentPosition(Control control, int x, int y, int width, int height)
    {
        // Each value is scaled and truncated on its own, so at 1.5 a design x of 45 lands at 67.
        control.Bounds = new Rectangle((int)(x * scale), (int)(y * scale), (int)(width * scale), (int)(height * scale));
        LauncherActionButton button = control as LauncherActionButton;
        if (button != null) button.UiScale = scale;
    }
    internal void OpenPlatform(string key)
    {
        // The key names a setting in the application configuration file.
        string link = ConfigurationManager.AppSettings[key];
        // Where no browser can be started (Mono's shell execute opens no address), the user is
        // shown the link instead.
        try { Process.Start(new ProcessStartInfo(link) { UseShellExecute = true }); }
        catch (Win32Exception) { MessageBox.Show(this, link, Text); }
    }
    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);
        // Adding the first controls lays the form out before the view exists.
        if (community == null) return;
        // Page buttons step by 190 with a width of 176, which leaves 14 between them, and the
        // fourth ends at 790.
        for (int i = 0; i < pages.Length; i++) ContentPosition(pages[i], 44 + i * 190, 200, 176, 40);
        // Language buttons step by 50, and the third ends at 746 + 44 = 790, the same right edge
        // as the page row.
        for (int i = 0; i < languages.Length; i++) ContentPosition(languages[i], 646 + i * 50, 16, 44, 30);
        community.Layout(scale);
    }
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // From here on drawing uses design pixels; the header fills 834 by 180 of them whatever
        // the DPI.
        g.ScaleTransform(scale, scale);
        g.DrawImage(header, 0, 0, 834, 180);
        // The community view paints with the transform still set, so its coordinates are design
        // pixels as well.
        community.Draw(g);
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The list, details and buttons sit in Controls, which the base class disposes.
            community.Dispose();
            header.Dispose();
        }
        base.Dispose(disposing);
    }
}
