/*
 * Turns a byte array holding a JSON catalog of quests, events and scheduled occurrences into typed
 * objects, or throws a FormatException from Invalid at the first rule it breaks. The bytes pass
 * through four stages in order: length and strict UTF-8 checks, a syntax pass by StrictJson,
 * deserialization into dictionaries and arrays by JavaScriptSerializer, and field-by-field checks
 * through the small helpers below. The cross-field rules tie timestamps, status and coverage
 * together. Occurrences are checked against the events already parsed, so events must be read
 * before occurrences.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

/// <summary>
/// One quest entry filled by Parse; Prerequisites and Rewards are empty lists, not null, when the
/// JSON omits them.
/// </summary>
internal sealed class LauncherQuest {
    internal string Id;
    internal string Title;
    internal string Category;
    internal string Summary;
    internal string Details;
    internal string Availability;
    internal List<string> Prerequisites;
    internal List<string> Rewards;
}

/// <summary>
/// One event entry; only events whose ScheduleState is "confirmed" may be referenced by
/// occurrences.
/// </summary>
internal sealed class LauncherEvent {
    internal string Id;
    internal string Title;
    internal string Summary;
    internal string Details;
    internal string ScheduleState;
    internal List<string> Prerequisites;
    internal List<string> Rewards;
}

/// <summary>
/// A scheduled run of an event; EndsAtUtc is null when the JSON omits endsAtUtc or gives null.
/// </summary>
internal sealed class LauncherOccurrence {
    internal string Id;
    internal string EventId;
    internal string State;
    internal DateTime StartsAtUtc;
    internal DateTime? EndsAtUtc;
}

internal sealed class LauncherContentCatalog {
    /// <summary>
    /// The byte cap is reused as the serializer's MaxJsonLength, which counts characters; strict
    /// UTF-8 yields at most one UTF-16 char per byte, so the decoded text never exceeds it.
    /// </summary>
    internal const int MaximumBytes = 524288;

    /// <summary>
    /// Whole-string match of 1 to 80 lowercase ASCII letters, digits, '_' or '-'; \A and \z are
    /// used because $ would also accept a trailing newline.
    /// </summary>
    static readonly Regex Identifier = new Regex(
        @"\A[a-z0-9_-]{1,80}\z",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// Accepts only the Z suffix with an optional fraction of 1 to 7 digits, so "T08:30:00.5Z"
    /// matches while an offset such as "+00:00" does not.
    /// </summary>
    static readonly Regex UtcStamp = new Regex(
        @"\A[0-9]{4}-[0-9]{2}-[0-9]{2}T[0-9]{2}:[0-9]{2}:[0-9]{2}(?:\.[0-9]{1,7})?Z\z",
        RegexOptions.CultureInvariant);

    static readonly Regex UrlLike = new Regex(
        @"\b[a-z][a-z0-9+.-]{1,31}://|\b(?:https?|ftp|file|mailto|data|javascript):|\bwww\.|(?:^|\s)//[a-z0-9]|\b[a-z0-9][a-z0-9-]*(?:\.[a-z0-9][a-z0-9-]*)*\.[a-z]{2,24}\b",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    internal int Schema;
    internal string Product;
    internal string CatalogId;
    internal string TimeZoneId;
    internal string Status;
    internal DateTime PublishedAtUtc;
    internal DateTime? ReviewedAtUtc;
    internal DateTime? ExpiresAtUtc;
    /// <summary>
    /// Both coverage bounds are set or both are null, and when set From is strictly before To.
    /// </summary>
    internal DateTime? CoverageFromUtc;
    internal DateTime? CoverageToUtc;
    internal TimeZoneInfo Zone;
    internal bool Demo;
    internal List<LauncherQuest> Quests;
    internal List<LauncherEvent> Events;
    internal List<LauncherOccurrence> Occurrences;

    /// <summary>
    /// Each check throws on failure, so a returned catalog has passed every rule; allowDemo decides
    /// whether a catalog marked "demo" is accepted at all.
    /// </summary>
    internal static LauncherContentCatalog Parse(byte[] bytes, bool allowDemo) {
        if (bytes == null || bytes.Length == 0 || bytes.Length > MaximumBytes) {
            throw Invalid("Catalog byte length");
        }

        string text;
        try {
            // The throwing UTF8Encoding turns any invalid byte sequence into an exception instead
            // of silently substituting U+FFFD.
            text = new UTF8Encoding(false, true).GetString(bytes);
        } catch (DecoderFallbackException) {
            throw Invalid("Catalog UTF-8");
        }

        // The syntax pass runs first because it rejects duplicate keys, leading zeros, stray
        // whitespace characters and other input that the deserializer might accept or collapse
        // when it builds its dictionaries.
        new StrictJson(text).Validate();

        var serializer = new JavaScriptSerializer();
        serializer.MaxJsonLength = MaximumBytes;
        // Matches the depth limit of 12 used by StrictJson, so the two stages agree on how deep
        // nesting may go.
        serializer.RecursionLimit = 12;

        object raw;
        try {
            raw = serializer.DeserializeObject(text);
        } catch (ArgumentException) {
            throw Invalid("Catalog JSON");
        } catch (InvalidOperationException) {
            throw Invalid("Catalog JSON depth");
        }

        // Object only rejects unknown keys; each required key is then demanded one by one through
        // Required.
        var c = Object(raw, "catalog", "schema", "product", "catalogId",
            "publishedAtUtc", "reviewedAtUtc", "expiresAtUtc", "timeZone",
            "status", "demo", "coverageUtc", "quests", "events", "occurrences");

        var catalog = new LauncherContentCatalog();
        object schemaValue = Required(c, "schema");
        // Only a value the serializer produced as an int equal to 1 passes, so a number it yields
        // as any other type, such as 1.0, is rejected.
        if (!(schemaValue is int) || (int)schemaValue != 1) {
            throw Invalid("schema");
        }
        catalog.Schema = 1;

        catalog.Product = Text(Required(c, "product"), 80, false, "product");
        if (catalog.Product != "Ultimate Gems Cloud") {
            throw Invalid("product");
        }
        catalog.CatalogId = Id(Required(c, "catalogId"), "catalogId");
        catalog.PublishedAtUtc = Timestamp(Required(c, "publishedAtUtc"), "publishedAtUtc");
        // Both keys must be present, but either may be null; NullableTimestamp maps null to no
        // value.
        catalog.ReviewedAtUtc = NullableTimestamp(Required(c, "reviewedAtUtc"), "reviewedAtUtc");
        catalog.ExpiresAtUtc = NullableTimestamp(Required(c, "expiresAtUtc"), "expiresAtUtc");
        catalog.Status = Choice(Required(c, "status"), "status", "pending_review", "confirmed");
        // Review must not come after publication, and expiry must come strictly after it; equal
        // expiry and publication times are rejected.
        if (catalog.ReviewedAtUtc.HasValue
                && catalog.ReviewedAtUtc.Value > catalog.PublishedAtUtc) {
            throw Invalid("Review after publication");
        }
        if (catalog.ExpiresAtUtc.HasValue
                && catalog.ExpiresAtUtc.Value <= catalog.PublishedAtUtc) {
            throw Invalid("Expiry before or at publication");
        }
        // A confirmed catalog needs both timestamps, which is what lets the coverage check below
        // read ExpiresAtUtc.Value without a null test.
        if (catalog.Status == "confirmed"
                && (!catalog.ReviewedAtUtc.HasValue || !catalog.ExpiresAtUtc.HasValue)) {
            throw Invalid("Confirmed catalog review/expiry");
        }

        object demoValue = Required(c, "demo");
        if (!(demoValue is bool)) {
            throw Invalid("demo");
        }
        catalog.Demo = (bool)demoValue;
        if (catalog.Demo && !allowDemo) {
            throw Invalid("Demonstration catalog requires preview mode");
        }

        catalog.TimeZoneId = Text(Required(c, "timeZone"), 80, false, "timeZone");
        catalog.Zone = ResolveZone(catalog.TimeZoneId);
        // coverageUtc must be present but may be null, in which case both coverage bounds stay
        // null and no occurrences are allowed.
        object coverage = Required(c, "coverageUtc");
        if (coverage != null) {
            var o = Object(coverage, "coverageUtc", "fromUtc", "toUtc");
            catalog.CoverageFromUtc = Timestamp(Required(o, "fromUtc"), "coverageUtc.fromUtc");
            catalog.CoverageToUtc = Timestamp(Required(o, "toUtc"), "coverageUtc.toUtc");
            if (catalog.CoverageFromUtc.Value >= catalog.CoverageToUtc.Value) {
                throw Invalid("Coverage interval");
            }
            if (catalog.Status == "confirmed"
                    && catalog.CoverageToUtc.Value > catalog.ExpiresAtUtc.Value) {
                throw Invalid("Coverage after expiry");
            }
        }

        catalog.Quests = new List<LauncherQuest>();
        catalog.Events = new List<LauncherEvent>();
        catalog.Occurrences = new List<LauncherOccurrence>();

        // Ordinal comparison makes ids case- and culture-exact; HashSet.Add returning false
        // signals a repeat.
        var ids = new HashSet<string>(StringComparer.Ordinal);
        // Caps of 500 quests, 100 events and 500 occurrences bound the work done per catalog.
        foreach (object entry in Array(Required(c, "quests"), 500, "quests")) {
            var o = Object(entry, "quest", "id", "title", "category", "summary",
                "details", "availability", "prerequisites", "rewards");
            var quest = new LauncherQuest();
            quest.Id = Id(Required(o, "id"), "quest.id");
            if (!ids.Add(quest.Id)) {
                throw Invalid("Duplicate quest id");
            }
            quest.Title = Text(Required(o, "title"), 120, false, "quest.title");
            quest.Category = Choice(Required(o, "category"), "quest.category", "main",
                "daily", "weekly", "dungeon", "event", "mission_book", "other");
            quest.Summary = Text(Required(o, "summary"), 400, true, "quest.summary");
            quest.Details = Text(Required(o, "details"), 2000, true, "quest.details");
            quest.Availability = Choice(Required(o, "availability"), "quest.availability",
                "confirmed_enabled", "conditional", "unconfirmed", "disabled");
            quest.Prerequisites = TextArray(o, "prerequisites", "quest.prerequisites");
            quest.Rewards = TextArray(o, "rewards", "quest.rewards");
            catalog.Quests.Add(quest);
        }

        // The dictionary serves both duplicate detection and the occurrence lookup below.
        var eventsById = new Dictionary<string, LauncherEvent>(StringComparer.Ordinal);
        foreach (object entry in Array(Required(c, "events"), 100, "events")) {
            var o = Object(entry, "event", "id", "title", "summary", "details",
                "scheduleState", "prerequisites", "rewards");
            var item = new LauncherEvent();
            item.Id = Id(Required(o, "id"), "event.id");
            if (eventsById.ContainsKey(item.Id)) {
                throw Invalid("Duplicate event id");
            }
            item.Title = Text(Required(o, "title"), 120, false, "event.title");
            item.Summary = Text(Required(o, "summary"), 400, true, "event.summary");
            item.Details = Text(Required(o, "details"), 2000, true, "event.details");
            item.ScheduleState = Choice(Required(o, "scheduleState"), "event.scheduleState",
                "confirmed", "unconfirmed", "disabled");
            item.Prerequisites = TextArray(o, "prerequisites", "event.prerequisites");
            item.Rewards = TextArray(o, "rewards", "event.rewards");
            eventsById.Add(item.Id, item);
            catalog.Events.Add(item);
        }

        object[] occurrences = Array(Required(c, "occurrences"), 500, "occurrences");
        // Any occurrence at all requires a confirmed catalog with a coverage interval, so for
        // every occurrence the loop reads, CoverageFromUtc is set.
        if (occurrences.Length > 0 && (catalog.Status != "confirmed"
                || !catalog.CoverageFromUtc.HasValue)) {
            throw Invalid("Occurrences require confirmed covered catalog");
        }
        var occurrenceIds = new HashSet<string>(StringComparer.Ordinal);
        foreach (object entry in occurrences) {
            var o = Object(entry, "occurrence", "id", "eventId", "startsAtUtc",
                "endsAtUtc", "state");
            var occurrence = new LauncherOccurrence();
            occurrence.Id = Id(Required(o, "id"), "occurrence.id");
            if (!occurrenceIds.Add(occurrence.Id)) {
                throw Invalid("Duplicate occurrence id");
            }
            occurrence.EventId = Id(Required(o, "eventId"), "occurrence.eventId");
            LauncherEvent parent;
            // The referenced event must exist earlier in this catalog and be scheduled as
            // confirmed; a missing id and an unconfirmed event both raise the same error.
            if (!eventsById.TryGetValue(occurrence.EventId, out parent)
                    || parent.ScheduleState != "confirmed") {
                throw Invalid("Occurrence event reference");
            }
            occurrence.StartsAtUtc = Timestamp(Required(o, "startsAtUtc"),
                "occurrence.startsAtUtc");
            object end;
            // endsAtUtc is optional here, unlike the catalog's nullable fields, and may also be
            // present as null.
            occurrence.EndsAtUtc = o.TryGetValue("endsAtUtc", out end)
                ? NullableTimestamp(end, "occurrence.endsAtUtc") : null;
            if (occurrence.EndsAtUtc.HasValue
                    && occurrence.EndsAtUtc.Value <= occurrence.StartsAtUtc) {
                throw Invalid("Occurrence end before or at start");
            }
            occurrence.State = Choice(Required(o, "state"), "occurrence.state",
                "confirmed", "cancelled");
            // The start must lie in [from, to) and any end must not pass to; with coverage from
            // 00:00 to 24:00, a start at 24:00 is rejected while an end at exactly 24:00 is kept.
            if (catalog.CoverageFromUtc.HasValue
                    && (occurrence.StartsAtUtc < catalog.CoverageFromUtc.Value
                        || occurrence.StartsAtUtc >= catalog.CoverageToUtc.Value
                        || (occurrence.EndsAtUtc.HasValue
                            && occurrence.EndsAtUtc.Value > catalog.CoverageToUtc.Value))) {
                throw Invalid("Occurrence outside coverage");
            }
            catalog.Occurrences.Add(occurrence);
        }
        return catalog;
    }

    /// <summary>
    /// Every validation failure uses this one exception type, so a caller catches FormatException
    /// to handle any bad catalog.
    /// </summary>
    static FormatException Invalid(string field) {
        return new FormatException("Invalid launcher content: " + field + ".");
    }

    /// <summary>
    /// Checks only that the key exists; a null value passes here and fails later unless the caller
    /// accepts null.
    /// </summary>
    static object Required(Dictionary<string, object> row, string key) {
        object value;
        if (!row.TryGetValue(key, out value)) {
            throw Invalid("Missing " + key);
        }
        return value;
    }

    /// <summary>
    /// Rejects non-object values and keys outside the permitted list; missing keys are left for
    /// Required to catch.
    /// </summary>
    static Dictionary<string, object> Object(object value, string context,
            params string[] permitted) {
        var row = value as Dictionary<string, object>;
        if (row == null) {
            throw Invalid(context + " object");
        }
        var allowed = new HashSet<string>(permitted, StringComparer.Ordinal);
        foreach (string key in row.Keys) {
            if (!allowed.Contains(key)) {
                throw Invalid("Unknown " + context + " field");
            }
        }
        return row;
    }

    /// <summary>
    /// A null or non-array value fails the same way as an array longer than maximum.
    /// </summary>
    static object[] Array(object value, int maximum, string context) {
        var array = value as object[];
        if (array == null || array.Length > maximum) {
            throw Invalid(context + " array");
        }
        return array;
    }

    /// <summary>
    /// Length counts UTF-16 code units; when allowEmpty is false, whitespace-only text is also
    /// rejected.
    /// </summary>
    static string Text(object value, int maximum, bool allowEmpty, string context) {
        var text = value as string;
        if (text == null || text.Length > maximum || (!allowEmpty && text.Trim().Length == 0)) {
            throw Invalid(context + " text length");
        }
        for (int i = 0; i < text.Length; ++i) {
            char c = text[i];
            // Control and format characters and angle brackets are refused, keeping each value a
            // single line of plain text.
            if (Char.IsControl(c) || Char.GetUnicodeCategory(text, i) == UnicodeCategory.Format
                    || c == '<' || c == '>') {
                throw Invalid(context + " plain text");
            }
            // Each high surrogate must be followed by a low surrogate, and the loop skips past
            // that pair; a lone low surrogate is rejected.
            if (Char.IsHighSurrogate(c)) {
                if (i + 1 >= text.Length || !Char.IsLowSurrogate(text[++i])) {
                    throw Invalid(context + " Unicode");
                }
            } else if (Char.IsLowSurrogate(c)) {
                throw Invalid(context + " Unicode");
            }
        }
        // The URL test runs after the character checks, on the full text.
        if (UrlLike.IsMatch(text)) {
            throw Invalid(context + " URL");
        }
        return text;
    }

    /// <summary>
    /// Runs the general text checks first, then requires the identifier pattern.
    /// </summary>
    static string Id(object value, string context) {
        string text = Text(value, 80, false, context);
        if (!Identifier.IsMatch(text)) {
            throw Invalid(context);
        }
        return text;
    }

    /// <summary>
    /// Ordinal, case-sensitive match against the allowed words; "Confirmed" does not match
    /// "confirmed".
    /// </summary>
    static string Choice(object value, string context, params string[] choices) {
        string text = Text(value, 80, false, context);
        foreach (string choice in choices) {
            if (text == choice) {
                return text;
            }
        }
        throw Invalid(context);
    }

    /// <summary>
    /// The key is optional and yields an empty list; if present it must be an array of up to 12
    /// non-empty strings of up to 240 chars, and a null value is rejected.
    /// </summary>
    static List<string> TextArray(Dictionary<string, object> row, string key, string context) {
        var result = new List<string>();
        object value;
        if (row.TryGetValue(key, out value)) {
            foreach (object entry in Array(value, 12, context)) {
                result.Add(Text(entry, 240, false, context));
            }
        }
        return result;
    }

    static DateTime Timestamp(object value, string context) {
        var text = value as string;
        DateTime result;
        // The regex fixes the layout and the Z suffix; TryParseExact then rejects impossible
        // values such as month 13, which the regex lets through.
        if (text == null || !UtcStamp.IsMatch(text) || !DateTime.TryParseExact(
                text, new[] { "yyyy-MM-dd'T'HH:mm:ss'Z'", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'" },
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out result)) {
            throw Invalid(context + " UTC timestamp");
        }
        // Years outside 2000 to 2100 are refused even when otherwise well formed.
        if (result.Year < 2000 || result.Year > 2100) {
            throw Invalid(context + " UTC timestamp range");
        }
        // Marks the value explicitly as UTC so later comparisons and conversions treat it as UTC.
        return DateTime.SpecifyKind(result, DateTimeKind.Utc);
    }

    static DateTime? NullableTimestamp(object value, string context) {
        return value == null ? (DateTime?)null : Timestamp(value, context);
    }

    /// <summary>
    /// Maps a short list of IANA zone names to Windows zone ids; any other name fails. A listed
    /// zone can still fail when the host's zone data lacks it.
    /// </summary>
    static TimeZoneInfo ResolveZone(string id) {
        string platformId;
        switch (id) {
            case "UTC": return TimeZoneInfo.Utc;
            case "America/Sao_Paulo": platformId = "E. South America Standard Time"; break;
            case "America/New_York": platformId = "Eastern Standard Time"; break;
            case "America/Mexico_City": platformId = "Central Standard Time (Mexico)"; break;
            case "Europe/Lisbon": platformId = "GMT Standard Time"; break;
            default: throw Invalid("timeZone whitelist");
        }
        try {
            return TimeZoneInfo.FindSystemTimeZoneById(platformId);
        } catch (TimeZoneNotFoundException) {
            throw Invalid("timeZone unavailable");
        } catch (InvalidTimeZoneException) {
            throw Invalid("timeZone invalid");
        }
    }

    /// <summary>
    /// Recursive-descent checker that reads the text once through the shared position cursor and
    /// only accepts or throws, building no values.
    /// </summary>
    sealed class StrictJson {
        readonly string text;
        int position;

        internal StrictJson(string input) {
            text = input;
        }

        /// <summary>
        /// After one top-level value, only whitespace may remain; "{} x" fails here.
        /// </summary>
        internal void Validate() {
            Value(1);
            White();
            if (position != text.Length) {
                throw Invalid("Trailing JSON content");
            }
        }

        /// <summary>
        /// Only the four JSON whitespace characters are skipped; other Unicode spaces end up as
        /// syntax errors.
        /// </summary>
        void White() {
            while (position < text.Length
                    && (text[position] == ' ' || text[position] == '\t'
                        || text[position] == '\r' || text[position] == '\n')) {
                ++position;
            }
        }

        /// <summary>
        /// Skips whitespace before matching, so callers need not call White themselves.
        /// </summary>
        bool Take(char c) {
            White();
            if (position < text.Length && text[position] == c) {
                ++position;
                return true;
            }
            return false;
        }

        void Need(char c) {
            if (!Take(c)) {
                throw Invalid("JSON syntax");
            }
        }

        /// <summary>
        /// Depth 1 is the top-level value. Any character not handled above falls through to Number,
        /// so "[1,]" is reported as a number error when it reaches ']'.
        /// </summary>
        void Value(int depth) {
            if (depth > 12) {
                throw Invalid("JSON depth");
            }
            White();
            if (position >= text.Length) {
                throw Invalid("JSON value");
            }
            char c = text[position];
            if (c == '{') {
                ++position;
                // Keys are tracked per object, so the same key may appear in sibling or nested
                // objects but not twice in one object.
                var keys = new HashSet<string>(StringComparer.Ordinal);
                if (!Take('}')) {
                    do {
                        White();
                        string key = String();
                        if (!keys.Add(key)) {
                            throw Invalid("Duplicate JSON field");
                        }
                        Need(':');
                        Value(depth + 1);
                    } while (Take(','));
                    Need('}');
                }
                return;
            }
            if (c == '[') {
                ++position;
                if (!Take(']')) {
                    do {
                        Value(depth + 1);
                    } while (Take(','));
                    Need(']');
                }
                return;
            }
            if (c == '"') {
                String();
                return;
            }
            if (c == 't') {
                Literal("true");
                return;
            }
            if (c == 'f') {
                Literal("false");
                return;
            }
            if (c == 'n') {
                Literal("null");
                return;
            }
            Number();
        }

        /// <summary>
        /// Decodes escapes while scanning so that duplicate keys are compared by their decoded
        /// text, not their raw spelling.
        /// </summary>
        string String() {
            if (position >= text.Length || text[position++] != '"') {
                throw Invalid("JSON string");
            }
            var result = new StringBuilder();
            while (position < text.Length) {
                char c = text[position++];
                if (c == '"') {
                    for (int i = 0; i < result.Length; ++i) {
                        if (Char.IsHighSurrogate(result[i])) {
                            if (++i >= result.Length || !Char.IsLowSurrogate(result[i])) {
                                throw Invalid("JSON Unicode surrogate");
                            }
                        } else if (Char.IsLowSurrogate(result[i])) {
                            throw Invalid("JSON Unicode surrogate");
                        }
                    }
                    return result.ToString();
                }
                // Raw characters below U+0020 must be escaped in JSON strings.
                if (c < ' ') {
                    throw Invalid("JSON string control");
                }
                if (c == '\\') {
                    if (position >= text.Length) {
                        throw Invalid("JSON escape");
                    }
                    char escaped = text[position++];
                    switch (escaped) {
                        case '"': c = '"'; break;
                        case '\\': c = '\\'; break;
                        case '/': c = '/'; break;
                        case 'b': c = '\b'; break;
                        case 'f': c = '\f'; break;
                        case 'n': c = '\n'; break;
                        case 'r': c = '\r'; break;
                        case 't': c = '\t'; break;
                        case 'u':
                            if (position + 4 > text.Length) {
                                throw Invalid("JSON Unicode escape");
                            }
                            int code = 0;
                            for (int i = 0; i < 4; ++i) {
                                char h = text[position++];
                                int digit = h >= '0' && h <= '9' ? h - '0'
                                    : h >= 'a' && h <= 'f' ? h - 'a' + 10
                                    : h >= 'A' && h <= 'F' ? h - 'A' + 10 : -1;
                                if (digit < 0) {
                                    throw Invalid("JSON Unicode escape");
                                }
                                code = code * 16 + digit;
                            }
                            c = (char)code;
                            break;
                        default:
                            throw Invalid("JSON escape");
                    }
                }
                result.Append(c);
            }
            throw Invalid("Unclosed JSON string");
        }

        /// <summary>
        /// Compares the whole word at the cursor, so "nul" fails; trailing letters as in "truex"
        /// are caught afterwards by the caller's syntax checks.
        /// </summary>
        void Literal(string value) {
            if (position + value.Length > text.Length
                    || string.CompareOrdinal(text, position, value, 0, value.Length) != 0) {
                throw Invalid("JSON literal");
            }
            position += value.Length;
        }

        bool Digit() {
            return position < text.Length && text[position] >= '0' && text[position] <= '9';
        }

        /// <summary>
        /// Follows the JSON number grammar: an optional minus, then either a single 0 or a run of
        /// digits, then an optional fraction and exponent. For "01" only the 0 is consumed, and the
        /// leftover 1 then fails as a syntax error.
        /// </summary>
        void Number() {
            if (position < text.Length && text[position] == '-') {
                ++position;
            }
            if (!Digit()) {
                throw Invalid("JSON number");
            }
            if (text[position] == '0') {
                ++position;
            } else {
                while (Digit()) {
                    ++position;
                }
            }
            if (position < text.Length && text[position] == '.') {
                ++position;
                if (!Digit()) {
                    throw Invalid("JSON number");
                }
                while (Digit()) {
                    ++position;
                }
            }
            if (position < text.Length && (text[position] == 'e' || text[position] == 'E')) {
                ++position;
                if (position < text.Length
                        && (text[position] == '+' || text[position] == '-')) {
                    ++position;
                }
                if (!Digit()) {
                    throw Invalid("JSON number");
                }
                while (Digit()) {
                    ++position;
                }
            }
        }
    }
}
