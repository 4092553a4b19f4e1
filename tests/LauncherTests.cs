using System.Linq;
using Xunit;

public class LauncherTests
{
    static LauncherActionButton Action(Launcher launcher, string name) => (LauncherActionButton)launcher.Controls[name];

    [Fact]
    public void CommunityPageShowsTheLinksAndFollowsTheLanguage()
    {
        using (Launcher launcher = new Launcher(new string[0]))
        {
            launcher.Show();
            Action(launcher, "Page_community").PerformClick();
            LauncherActionButton[] platforms = launcher.Controls.OfType<LauncherActionButton>().Where(b => b.Name.StartsWith("Platform_")).ToArray();
            Assert.Equal(7, platforms.Count(b => b.Visible));
            Assert.True(Action(launcher, "CommunityBuyCash").Visible);
            Assert.False(Action(launcher, "CommunityBuyCash").Enabled);
            Action(launcher, "Language_en").PerformClick();
            Assert.Equal("Official website  ↗", platforms[0].Text);
            Action(launcher, "Language_pt").PerformClick();
            Assert.Equal("Site oficial  ↗", platforms[0].Text);
        }
    }
}
