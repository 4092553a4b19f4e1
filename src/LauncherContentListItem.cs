/// <summary>
/// Holds a title, subtitle and any value; ToString returns only Title.
/// </summary>
internal sealed class LauncherContentListItem
{
    internal string Title;
    internal string Subtitle;
    internal object Value;

    public override string ToString()
    {
        return Title;
    }
}
