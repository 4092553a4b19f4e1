/*
 * Reads a weekly event calendar from JSON bytes and rejects the whole document on the first rule
 * it breaks. Parse first checks the size and strict UTF-8 decoding, then runs StrictJson over the
 * raw text to check syntax, nesting and duplicate keys. It then lets JavaScriptSerializer build
 * dictionaries and checks every object against a fixed set of allowed fields. All text passes
 * through Plain, which refuses control and format characters, angle brackets, backslashes and
 * anything that looks like a link. Embedded loads the calendar bundled in the assembly and returns
 * an empty one when parsing fails. LauncherWeeklyEvent.On decides whether an event appears on a
 * given day.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

internal sealed class LauncherWeeklyCalendar
{
    /// <summary>
    /// This 512 KiB cap serves as both the byte limit and the serializer's MaxJsonLength.
    /// </summary>
    internal const int MaximumBytes = 524288;
    internal DateTime UpdatedAtUtc;
    internal List<LauncherWeeklyEvent> Events = new List<LauncherWeeklyEvent>();
    /// <summary>
    /// Parse never sets this field, so every instance keeps the zone found by this lookup at
    /// construction.
    /// </summary>
    internal TimeZoneInfo Zone = TimeZoneInfo.FindSystemTimeZoneById("E. South America Standard Time");
    /// <summary>
    /// Ids may use lowercase letters, digits, '_' and '-', with 1 to 80 characters. The \A and \z
    /// anchors also reject a trailing newline.
    /// </summary>
    private static readonly Regex IdPattern = new Regex("\\A[a-z0-9_-]{1,80}\\z");
    private static readonly Regex UrlPattern = new Regex(@"\b[a-z][a-z0-9+.-]{1,31}://|\b(?:https?|ftp|file|mailto|data|javascript):|\bwww\.|(?:^|\s)//[a-z0-9]|\b[a-z0-9][a-z0-9-]*(?:\.[a-z0-9][a-z0-9-]*)*\.[a-z]{2,24}\b", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
    private static InvalidDataException Invalid(string reason) { return new InvalidDataException("Weekly calendar: " + reason); }
    /// <summary>
    /// An absent key throws, but a key set to null returns null. Callers rely on this to tell a
    /// missing field apart from an explicit null.
    /// </summary>
    private static object Required(Dictionary<string, object> value, string key) { object found; if (!value.TryGetValue(key, out found)) throw Invalid("Missing " + key); return found; }
    /// <summary>
    /// Rejects non-objects and any key not listed. It does not require the listed keys; Required
    /// does that.
    /// </summary>
    private static Dictionary<string, object> Obj(object value, params string[] keys)
    {
        Dictionary<string, object> result = value as Dictionary<string, object>;
        if (result == null || result.Keys.Any(k => !keys.Contains(k, StringComparer.Ordinal))) throw Invalid("Object fields");
        return result;
    }
    /// <summary>
    /// The maximum counts UTF-16 code units. When empty is true, empty or whitespace-only text is
    /// allowed. Newline is the only control character accepted.
    /// </summary>
    private static string Plain(object value, int maximum, bool empty)
    {
        string text = value as string;
        if (text == null || text.Length > maximum || (!empty && String.IsNullOrWhiteSpace(text))) throw Invalid("Text length");
        for (int i = 0; i < text.Length; i++)
        {
            char ch = text[i];
            if (Char.IsControl(ch) && ch != '\n' || Char.GetUnicodeCategory(text, i) == UnicodeCategory.Format || ch == '<' || ch == '>') throw Invalid("Plain text");
            // Skips past the low half of a surrogate pair. A high surrogate without a following
            // low one, or a lone low surrogate, is rejected.
            if (Char.IsHighSurrogate(ch)) { if (++i >= text.Length || !Char.IsLowSurrogate(text[i])) throw Invalid("Unicode"); }
            else if (Char.IsLowSurrogate(ch)) throw Invalid("Unicode");
        }
        if (UrlPattern.IsMatch(text) || text.IndexOf('\\') >= 0) throw Invalid("No links or paths"); return text;
    }
    private static string Choice(object value, params string[] choices) { string text = Plain(value, 80, false); if (!choices.Contains(text, StringComparer.Ordinal)) throw Invalid("Choice"); return text; }
    private static Dictionary<string, string> Localized(object value, int maximum, bool empty)
    {
        // The object must hold exactly the three keys pt, en and es, and each value is checked
        // with the same limits.
        Dictionary<string, object> data = Obj(value, "pt", "en", "es"); if (data.Count != 3) throw Invalid("PT EN ES required");
        return new[] { "pt", "en", "es" }.ToDictionary(k => k, k => Plain(Required(data, k), maximum, empty));
    }
    private static string Time(object value)
    {
        // Null means no time was given. Any other value must be a zero-padded 24-hour "HH:mm"
        // string, such as "09:05".
        if (value == null) return null; string text = value as string; DateTime ignored;
        if (text == null || !Regex.IsMatch(text, "\\A(?:[01][0-9]|2[0-3]):[0-5][0-9]\\z") || !DateTime.TryParseExact(text, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out ignored)) throw Invalid("HH:mm");
        return text;
    }
    internal static LauncherWeeklyCalendar Parse(byte[] bytes)
    {
        if (bytes == null || bytes.Length == 0 || bytes.Length > MaximumBytes) throw Invalid("Bytes");
        // The decoder is built to throw on invalid bytes. A leading byte-order mark is decoded as
        // U+FEFF, which StrictJson then rejects as an unexpected value.
        string json = new UTF8Encoding(false, true).GetString(bytes); new StrictJson(json).Validate();
        JavaScriptSerializer parser = new JavaScriptSerializer { MaxJsonLength = MaximumBytes, RecursionLimit = 12 };
        Dictionary<string, object> root = Obj(parser.DeserializeObject(json), "schema_version", "time_zone", "informational_only", "updated_at_utc", "meta", "events");
        // schema_version must deserialize as an int equal to 2, and informational_only must be the
        // boolean true.
        if (!(Required(root, "schema_version") is int) || (int)root["schema_version"] != 2 || !(Required(root, "informational_only") is bool) || !(bool)root["informational_only"] || Required(root, "time_zone") as string != "America/Sao_Paulo") throw Invalid("Schema/time zone/informational flag");
        string stamp = Required(root, "updated_at_utc") as string; DateTime updated;
        // The timestamp must be UTC with a 'Z' suffix and at most seven fraction digits. The
        // styles keep it as a UTC DateTime, and its year must fall between 2000 and 2100.
        if (stamp == null || !Regex.IsMatch(stamp, "\\A[0-9]{4}-[0-9]{2}-[0-9]{2}T[0-9]{2}:[0-9]{2}:[0-9]{2}(?:\\.[0-9]{1,7})?Z\\z") || !DateTime.TryParseExact(stamp, new[] { "yyyy-MM-dd'T'HH:mm:ss'Z'", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'" }, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out updated) || updated.Year < 2000 || updated.Year > 2100) throw Invalid("Updated UTC");
        object rawMeta;
        // meta is optional and holds at most 12 entries with id-shaped keys. Its values are
        // checked but not kept.
        if (root.TryGetValue("meta", out rawMeta))
        {
            Dictionary<string, object> meta = rawMeta as Dictionary<string, object>;
            if (meta == null || meta.Count > 12) throw Invalid("Meta");
            foreach (KeyValuePair<string, object> entry in meta) { if (!IdPattern.IsMatch(entry.Key)) throw Invalid("Meta key"); Plain(entry.Value, 240, true); }
        }
        // The events array must be present and may be empty, but it cannot hold more than 500
        // entries.
        object[] raw = Required(root, "events") as object[]; if (raw == null || raw.Length > 500) throw Invalid("Events bound");
        LauncherWeeklyCalendar result = new LauncherWeeklyCalendar { UpdatedAtUtc = updated };
        // Event ids are compared ordinally, so ids differing only in letter case would both pass;
        // IdPattern, however, allows only lowercase.
        HashSet<string> ids = new HashSet<string>(StringComparer.Ordinal);
        foreach (object rawEvent in raw)
        {
            Dictionary<string, object> item = Obj(rawEvent, "id", "weekdays", "time_local", "end_time_local", "date", "end_date", "status", "category", "title", "description");
            string id = Plain(Required(item, "id"), 80, false); if (!IdPattern.IsMatch(id) || !ids.Add(id)) throw Invalid("Unique event ID");
            // Weekdays follow ISO numbering, where 1 is Monday and 7 is Sunday. The array must
            // hold 1 to 7 distinct values.
            object[] rawDays = Required(item, "weekdays") as object[]; if (rawDays == null || rawDays.Length == 0 || rawDays.Length > 7 || rawDays.Any(d => !(d is int) || (int)d < 1 || (int)d > 7) || rawDays.Cast<int>().Distinct().Count() != rawDays.Length) throw Invalid("Unique ISO weekdays");
            // All six keys must be present, but either time may be null. Titles must not be blank
            // and are capped at 120 characters; descriptions may be empty and are capped at 2000.
            LauncherWeeklyEvent parsed = new LauncherWeeklyEvent { Id = id, Weekdays = rawDays.Cast<int>().ToList(), TimeLocal = Time(Required(item, "time_local")), EndTimeLocal = Time(Required(item, "end_time_local")), Status = Choice(Required(item, "status"), "planned", "coming_soon"), Category = Choice(Required(item, "category"), "weekly", "daily", "arena", "coming_soon"), Titles = Localized(Required(item, "title"), 120, false), Descriptions = Localized(Required(item, "description"), 2000, true) };
            // The date key must be present. A null date makes the event recur on its weekdays.
            object rawDate = Required(item, "date"); if (rawDate != null)
            {
                string dateText = rawDate as string; DateTime date;
                // DayOfWeek gives Sunday as 0, which is mapped to 7 here. A dated event must fall
                // on one of its own weekdays, so a Sunday date needs 7 in the list.
                if (dateText == null || !Regex.IsMatch(dateText, "\\A[0-9]{4}-[0-9]{2}-[0-9]{2}\\z") || !DateTime.TryParseExact(dateText, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) || date.Year < 2000 || date.Year > 2100 || !parsed.Weekdays.Contains((int)date.DayOfWeek == 0 ? 7 : (int)date.DayOfWeek)) throw Invalid("Dated ISO day");
                parsed.Date = date.Date;
            }
            // Unlike date, end_date may be left out. When given, it requires a date, a start time
            // and an end time.
            object rawEndDate; if (item.TryGetValue("end_date", out rawEndDate) && rawEndDate != null)
            {
                string endText = rawEndDate as string; DateTime endDate;
                if (parsed.Date == null || parsed.TimeLocal == null || parsed.EndTimeLocal == null || endText == null || !Regex.IsMatch(endText, "\\A[0-9]{4}-[0-9]{2}-[0-9]{2}\\z") || !DateTime.TryParseExact(endText, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out endDate) || endDate.Year < 2000 || endDate.Year > 2100) throw Invalid("End date with explicit start and end time");
                parsed.EndDate = endDate.Date;
                // The end must come strictly after the start. Day D at 22:00 to day D+1 at 02:00
                // passes, while an end equal to the start is rejected.
                if (parsed.EndDate.Value + TimeSpan.Parse(parsed.EndTimeLocal, CultureInfo.InvariantCulture) <= parsed.Date.Value + TimeSpan.Parse(parsed.TimeLocal, CultureInfo.InvariantCulture)) throw Invalid("Positive dated interval");
            }
            else if (parsed.EndTimeLocal != null && (parsed.TimeLocal == null || String.CompareOrdinal(parsed.EndTimeLocal, parsed.TimeLocal) <= 0)) throw Invalid("Same-day end after start required");
            result.Events.Add(parsed);
        }
        return result;
    }
    internal static LauncherWeeklyCalendar Embedded()
    { try { using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GemsLauncher.calendar.json")) { if (stream == null) return new LauncherWeeklyCalendar(); using (MemoryStream copy = new MemoryStream()) { stream.CopyTo(copy); return Parse(copy.ToArray()); } } } catch { return new LauncherWeeklyCalendar(); } }
    /// <summary>
    /// A recursive-descent checker over the decoded text. It shares one cursor, position, and
    /// builds nothing except object keys, which it needs for duplicate detection.
    /// </summary>
    private sealed class StrictJson
    {
        private readonly string text; private int position;
        internal StrictJson(string input) { text = input; }
        /// <summary>
        /// Depth starts at 1, and the limit of 12 matches the serializer's RecursionLimit.
        /// </summary>
        internal void Validate() { Value(1); White(); if (position != text.Length) throw Invalid("Trailing JSON content"); }
        /// <summary>
        /// Only the four whitespace characters that JSON allows are skipped.
        /// </summary>
        private void White() { while (position < text.Length && (text[position] == ' ' || text[position] == '\t' || text[position] == '\r' || text[position] == '\n')) position++; }
        private bool Take(char c) { White(); if (position < text.Length && text[position] == c) { position++; return true; } return false; }
        private void Need(char c) { if (!Take(c)) throw Invalid("JSON syntax"); }
        private void Value(int depth)
        {
            if (depth > 12) throw Invalid("JSON depth"); White(); if (position >= text.Length) throw Invalid("JSON value");
            char c = text[position];
            if (c == '{') { position++; HashSet<string> keys = new HashSet<string>(StringComparer.Ordinal); if (Take('}')) return; do { White(); string key = String(); if (!keys.Add(key)) throw Invalid("Duplicate JSON field"); Need(':'); Value(depth + 1); } while (Take(',')); Need('}'); }
            else if (c == '[') { position++; if (Take(']')) return; do Value(depth + 1); while (Take(',')); Need(']'); }
            else if (c == '"') String(); else if (c == 't') Literal("true"); else if (c == 'f') Literal("false"); else if (c == 'n') Literal("null"); else Number();
        }
        private string String()
        {
            if (position >= text.Length || text[position++] != '"') throw Invalid("JSON string");
            StringBuilder output = new StringBuilder();
            while (position < text.Length)
            {
                char c = text[position++]; if (c == '"') { for (int i = 0; i < output.Length; i++) { if (Char.IsHighSurrogate(output[i])) { if (++i >= output.Length || !Char.IsLowSurrogate(output[i])) throw Invalid("JSON Unicode surrogate"); } else if (Char.IsLowSurrogate(output[i])) throw Invalid("JSON Unicode surrogate"); } return output.ToString(); }
                // Raw characters below U+0020 must be written as escapes.
                if (c < 0x20) throw Invalid("JSON string control");
                if (c == '\\')
                {
                    if (position >= text.Length) throw Invalid("JSON escape");
                    char escaped = text[position++];
                    switch (escaped)
                    {
                        case '"': c = '"'; break; case '\\': c = '\\'; break; case '/': c = '/'; break; case 'b': c = '\b'; break; case 'f': c = '\f'; break; case 'n': c = '\n'; break; case 'r': c = '\r'; break; case 't': c = '\t'; break;
                        // Needs exactly four hex digits, in either case.
                        case 'u': if (position + 4 > text.Length) throw Invalid("JSON Unicode escape"); int code = 0; for (int i = 0; i < 4; i++) { char h = text[position++]; int digit = h >= '0' && h <= '9' ? h - '0' : h >= 'a' && h <= 'f' ? h - 'a' + 10 : h >= 'A' && h <= 'F' ? h - 'A' + 10 : -1; if (digit < 0) throw Invalid("JSON Unicode escape"); code = code * 16 + digit; } c = (char)code; break;
                        default: throw Invalid("JSON escape");
                    }
                }
                output.Append(c);
            }
            throw Invalid("Unclosed JSON string");
        }
        /// <summary>
        /// Only the literal itself is consumed. Characters glued on, as in "truex", are left for
        /// the caller, which then fails on syntax or trailing content.
        /// </summary>
        private void Literal(string value) { if (position + value.Length > text.Length || string.CompareOrdinal(text, position, value, 0, value.Length) != 0) throw Invalid("JSON literal"); position += value.Length; }
        private bool Digit() { return position < text.Length && text[position] >= '0' && text[position] <= '9'; }
        private void Number()
        {
            // Leading zeros are rejected indirectly: for "01", only the '0' is consumed, and the
            // '1' left behind fails in the caller.
            if (position < text.Length && text[position] == '-') position++; if (!Digit()) throw Invalid("JSON number");
            if (text[position] == '0') position++; else while (Digit()) position++;
            if (position < text.Length && text[position] == '.') { position++; if (!Digit()) throw Invalid("JSON number"); while (Digit()) position++; }
            if (position < text.Length && (text[position] == 'e' || text[position] == 'E')) { position++; if (position < text.Length && (text[position] == '+' || text[position] == '-')) position++; if (!Digit()) throw Invalid("JSON number"); while (Digit()) position++; }
        }
    }
}
/// <summary>
/// A plain record filled by Parse. Its times are "HH:mm" strings or null, and Date and EndDate hold
/// dates with no time part.
/// </summary>
internal sealed class LauncherWeeklyEvent
{
    internal string Id, TimeLocal, EndTimeLocal, Status, Category;
    internal DateTime? Date, EndDate;
    internal List<int> Weekdays;
    internal Dictionary<string, string> Titles, Descriptions;
    /// <summary>
    /// Only the keys pt, en and es exist, so any other language throws KeyNotFoundException.
    /// </summary>
    internal string Title(string language) { return Titles[language]; }
    internal string Description(string language) { return Descriptions[language]; }
    internal bool On(DateTime day)
    {
        // An undated event matches its ISO weekday. Sunday is again mapped from 0 to 7.
        if (Date == null) return Weekdays.Contains((int)day.DayOfWeek == 0 ? 7 : (int)day.DayOfWeek);
        // Tests whether the range overlaps the day [day, day + 1). D at 22:00 to D+1 at 02:00
        // shows on both days, but an end at exactly D+1 00:00 does not show on D+1.
        if (EndDate != null) { DateTime start = Date.Value.Date + TimeSpan.Parse(TimeLocal, CultureInfo.InvariantCulture); DateTime end = EndDate.Value.Date + TimeSpan.Parse(EndTimeLocal, CultureInfo.InvariantCulture); return start < day.Date.AddDays(1) && end > day.Date; }
        // A dated event without an end date shows only on its own date, whatever its time.
        return Date.Value.Date == day.Date;
    }
}
