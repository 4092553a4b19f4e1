/*
 * Builds and draws the launcher's community panel: seven platform link buttons and one shop
 * button, created on the owning form and toggled together. The constructor registers every button
 * with the owner, then sets its texts through ApplyLanguage and hides it. Callers switch the panel
 * with SetVisible, place buttons with Layout and paint the backdrop and texts with Draw. The
 * visible flag is shared by SetVisible and Draw, so the painted panel and the buttons appear and
 * disappear together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

internal sealed class LauncherCommunityView : IDisposable
{
    /// <summary>
    /// Holds the platform buttons in the order of the keys array. ApplyLanguage and Layout index
    /// them by that position.
    /// </summary>
    private readonly List<LauncherActionButton> platforms = new List<LauncherActionButton>();
    private readonly LauncherActionButton shop;
    private readonly Launcher owner;
    private bool visible;
    internal LauncherCommunityView(Launcher form)
    {
        owner = form;
        // The order here must match the labels array in ApplyLanguage, because labels are assigned
        // by index.
        string[] keys = { "site", "register", "discord", "whatsapp", "youtube", "twitch", "tiktok" };
        foreach (string key in keys)
        {
            // Each lambda captures its own loop variable, so every button opens its own platform
            // key.
            LauncherActionButton button = owner.AddContentAction("Platform_" + key,
                (s, e) => owner.OpenPlatform(key));
            platforms.Add(button);
        }
        shop = owner.AddContentAction("CommunityBuyCash", (s, e) => owner.OpenPlatform("cash"));
        // When cash is unavailable, the shop button stays visible but is neither primary nor
        // clickable.
        shop.Primary = Launcher.CashAvailable; shop.Enabled = Launcher.CashAvailable;
        ApplyLanguage();
        SetVisible(false);
    }
    internal void ApplyLanguage()
    {
        // Seven labels, one per platform key and in the same order. Only the first two are
        // translated; brand names stay fixed.
        string[] labels = {
            L("Site oficial", "Official website", "Sitio oficial"),
            L("Criar conta", "Create account", "Crear cuenta"),
            "Discord", "WhatsApp", "YouTube", "Twitch", "TikTok"
        };
        for (int i = 0; i < platforms.Count; i++)
        {
            platforms[i].Text = labels[i] + "  ↗";
            platforms[i].AccessibleName = labels[i];
            platforms[i].AccessibleDescription = L("Abrir no navegador", "Open in browser", "Abrir en el navegador");
            platforms[i].Invalidate();
        }
        shop.Text = Launcher.CashAvailable ? L("Loja de cash", "Cash shop", "Tienda de cash")
            : L("Loja em preparação", "Shop in preparation", "Tienda en preparación");
        shop.AccessibleName = shop.Text;
        shop.AccessibleDescription = L("Loja exclusiva Gems no navegador", "Gems shop in browser", "Tienda exclusiva Gems en el navegador");
        shop.Invalidate();
    }
    /// <summary>
    /// Any ContentLanguage other than "en" or "es" falls back to the Portuguese text.
    /// </summary>
    private string L(string pt, string en, string es) => owner.ContentLanguage == "en" ? en : owner.ContentLanguage == "es" ? es : pt;
    internal void SetVisible(bool value)
    {
        visible = value;
        // Only the buttons change here. Draw reads the stored flag to decide whether to paint the
        // backdrop.
        foreach (LauncherActionButton button in platforms) button.Visible = value;
        shop.Visible = value;
    }
    internal void Layout(float scale)
    {
        for (int i = 0; i < platforms.Count; i++)
        {
            // Lays the seven buttons out in three columns with a 242-pixel step, which is a
            // 221-pixel width plus a 21-pixel gap. For example, i = 4 gives column 1, row 1, so
            // the button goes at (306, 406).
            int column = i % 3, row = i / 3;
            owner.ContentPosition(platforms[i], 64 + column * 242, 355 + row * 51, 221, 42);
        }
        // The shop button sits outside the grid, to the right of the subtitle text.
        owner.ContentPosition(shop, 536, 298, 233, 42);
    }
    internal void Draw(Graphics g)
    {
        // Painting is skipped while the buttons are hidden, so the backdrop never shows without
        // them.
        if (!visible) return;
        RectangleF panel = new RectangleF(44, 253, 746, 305);
        using (GraphicsPath path = LauncherDrawing.Round(panel, 12))
        {
            // Alpha 246 leaves the panel almost opaque over whatever is drawn beneath it.
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(246, LauncherDrawing.Panel))) g.FillPath(brush, path);
            using (Pen pen = new Pen(Color.FromArgb(130, 109, 76, 130), 1)) g.DrawPath(pen, path);
        }
        LauncherDrawing.Text(g,
            L("UMA COMUNIDADE. MUITAS AVENTURAS.", "ONE COMMUNITY. MANY ADVENTURES.", "UNA COMUNIDAD. MUCHAS AVENTURAS."),
            19, FontStyle.Bold, LauncherDrawing.Ink, new RectangleF(64, 265, 705, 30));
        LauncherDrawing.Text(g,
            L("Acompanhe as novidades e encontre outros guerreiros\nnos canais oficiais do Ultimate Metin2.", "Follow the news and meet other warriors\non the official Ultimate Metin2 channels.", "Sigue las novedades y conoce a otros guerreros\nen los canales oficiales de Ultimate Metin2."),
            13, FontStyle.Regular, LauncherDrawing.Muted, new RectangleF(64, 301, 449, 42));
        string cash = Launcher.CashAvailable
            ? L("Loja exclusiva Gems.\nConsulte os pacotes e a disponibilidade na loja.", "Exclusive Gems shop.\nCheck packages and availability in the shop.", "Tienda exclusiva Gems.\nConsulta los paquetes y la disponibilidad en la tienda.")
            : L("Loja Gems em preparação.\nA compra será liberada quando a integração estiver pronta.", "Gems shop in preparation.\nPurchases will open when the integration is ready.", "Tienda Gems en preparación.\nLas compras se habilitarán cuando la integración esté lista.");
        // The shop note follows CashAvailable, just as the shop button text does in ApplyLanguage.
        LauncherDrawing.Text(g, cash, 12, FontStyle.Regular, LauncherDrawing.Muted, new RectangleF(306, 453, 463, 51));
        LauncherDrawing.Text(g, L("Os links abrem no seu navegador.", "Links open in your browser.", "Los enlaces se abren en tu navegador."),
            10, FontStyle.Regular, LauncherDrawing.Gold, new RectangleF(64, 519, 705, 24));
    }
    public void Dispose() { }
}
