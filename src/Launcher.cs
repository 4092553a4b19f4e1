using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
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
    internal string ContentLanguage = "pt";
    private readonly float scale;
    private readonly Bitmap header = LauncherDrawing.Asset("header.png");
    private readonly LauncherActionButton[] pages = new LauncherActionButton[4];
    private readonly LauncherActionButton[] languages = new LauncherActionButton[3];
    private readonly LauncherCommunityView community;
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
            int index = i;
            pages[i] = AddContentAction("Page_" + keys[i], (s, e) => ShowPage(index));
        }
        string[] codes = { "pt", "en", "es" };
        for (int i = 0; i < languages.Length; i++)
        {
            string code = codes[i];
            languages[i] = AddContentAction("Language_" + code, (s, e) => { ContentLanguage = code; ApplyLanguage(); });
            languages[i].Quiet = true;
            languages[i].Text = code.ToUpperInvariant();
        }
        community = new LauncherCommunityView(this);
        ApplyLanguage();
    }
    private string L(string pt, string en, string es) => ContentLanguage == "en" ? en : ContentLanguage == "es" ? es : pt;
    private void ApplyLanguage()
    {
        string[] labels = { L("Missões", "Quests", "Misiones"), L("Eventos", "Events", "Eventos"),
            L("Calendário", "Calendar", "Calendario"), L("Comunidade", "Community", "Comunidad") };
        for (int i = 0; i < pages.Length; i++) pages[i].Text = labels[i];
        foreach (LauncherActionButton button in languages) button.Selected = button.Name == "Language_" + ContentLanguage;
        community.ApplyLanguage();
        ShowPage(page);
    }
    private void ShowPage(int index)
    {
        page = index;
        for (int i = 0; i < pages.Length; i++) pages[i].Selected = i == index;
        community.SetVisible(index == 3);
        Invalidate(true);
    }
    internal LauncherActionButton AddContentAction(string name, EventHandler click)
    {
        LauncherActionButton button = new LauncherActionButton { Name = name };
        button.Click += click;
        Controls.Add(button);
        return button;
    }
    internal void ContentPosition(Control control, int x, int y, int width, int height)
    {
        control.Bounds = new Rectangle((int)(x * scale), (int)(y * scale), (int)(width * scale), (int)(height * scale));
        LauncherActionButton button = control as LauncherActionButton;
        if (button != null) button.UiScale = scale;
    }
    internal void OpenPlatform(string key)
    {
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
        for (int i = 0; i < pages.Length; i++) ContentPosition(pages[i], 44 + i * 190, 200, 176, 40);
        for (int i = 0; i < languages.Length; i++) ContentPosition(languages[i], 646 + i * 50, 16, 44, 30);
        community.Layout(scale);
    }
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.ScaleTransform(scale, scale);
        g.DrawImage(header, 0, 0, 834, 180);
        community.Draw(g);
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            community.Dispose();
            header.Dispose();
        }
        base.Dispose(disposing);
    }
}
