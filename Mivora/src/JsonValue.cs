/*
 * A small JSON document model for the text the native engine reads and writes. A value is a
 * number, a string, a boolean, an array or an object; JSON null is represented by a null
 * reference, so a null array entry, a null member and a missing member all read as null. Parse
 * accepts standard JSON (RFC 8259) and throws FormatException for anything else. Objects keep
 * their members in the order they were first added; a repeated key replaces the earlier value.
 * ToJsonString writes compact JSON back, escaping strings through JsonStringEscape.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Mivora
{
    internal sealed class JsonValue : IEnumerable<JsonValue>
    {
        private enum Kind { Number, String, Boolean, Array, Object }

        private readonly Kind _kind;
        private readonly double _number;
        private readonly string _string;
        private readonly bool _boolean;
        private readonly List<JsonValue> _items;
        private readonly List<KeyValuePair<string, JsonValue>> _members;
        /// <summary>Member position by key, parallel to _members.</summary>
        private readonly Dictionary<string, int> _memberIndex;

        private JsonValue(Kind kind, double number = 0.0, string text = null, bool boolean = false)
        {
            _kind = kind;
            _number = number;
            _string = text;
            _boolean = boolean;
            if (kind == Kind.Array)
                _items = new List<JsonValue>();
            else if (kind == Kind.Object)
            {
                _members = new List<KeyValuePair<string, JsonValue>>();
                _memberIndex = new Dictionary<string, int>(StringComparer.Ordinal);
            }
        }

        internal static JsonValue NewArray() => new JsonValue(Kind.Array);

        internal static JsonValue NewObject() => new JsonValue(Kind.Object);

        internal static JsonValue FromNumber(double value) => new JsonValue(Kind.Number, number: value);

        /// <summary>A string value; a null string gives JSON null.</summary>
        internal static JsonValue FromString(string value) => value == null ? null : new JsonValue(Kind.String, text: value);

        internal bool IsObject => _kind == Kind.Object;

        /// <summary>Elements of an array or members of an object; 0 for any other value.</summary>
        internal int Count
        {
            get
            {
                if (_kind == Kind.Array) return _items.Count;
                if (_kind == Kind.Object) return _members.Count;
                return 0;
            }
        }

        /// <summary>Element of an array. Throws InvalidOperationException on any other value.</summary>
        internal JsonValue this[int index]
        {
            get
            {
                if (_kind != Kind.Array)
                    throw new InvalidOperationException("JSON value is not an array.");
                return _items[index];
            }
        }

        /// <summary>
        /// Member of an object; null when the member is missing, is JSON null, or this value is
        /// no object. Setting requires an object and replaces an existing member in place.
        /// </summary>
        internal JsonValue this[string key]
        {
            get
            {
                if (_kind != Kind.Object) return null;
                return _memberIndex.TryGetValue(key, out int at) ? _members[at].Value : null;
            }
            set
            {
                if (_kind != Kind.Object)
                    throw new InvalidOperationException("JSON value is not an object.");
                if (_memberIndex.TryGetValue(key, out int at))
                    _members[at] = new KeyValuePair<string, JsonValue>(key, value);
                else
                {
                    _memberIndex.Add(key, _members.Count);
                    _members.Add(new KeyValuePair<string, JsonValue>(key, value));
                }
            }
        }

        /// <summary>Appends an element to an array; null appends JSON null.</summary>
        internal void Add(JsonValue value)
        {
            if (_kind != Kind.Array)
                throw new InvalidOperationException("JSON value is not an array.");
            _items.Add(value);
        }

        /// <summary>
        /// A number as an int, with the fraction cut off; 3.0 gives 3. Throws
        /// InvalidOperationException for a value that is not a number and OverflowException for
        /// one outside the int range.
        /// </summary>
        internal int AsInt()
        {
            if (_kind != Kind.Number)
                throw new InvalidOperationException("JSON value is not a number.");
            return checked((int)_number);
        }

        /// <summary>The text of a string value; null for any other value.</summary>
        internal string AsString() => _kind == Kind.String ? _string : null;

        /// <summary>Array elements, or object member values in order; nothing for other values.</summary>
        public IEnumerator<JsonValue> GetEnumerator()
        {
            if (_kind == Kind.Array)
            {
                foreach (var item in _items) yield return item;
            }
            else if (_kind == Kind.Object)
            {
                foreach (var member in _members) yield return member.Value;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // ------------------------------------------------------------------
        // Writing
        // ------------------------------------------------------------------

        /// <summary>Compact JSON text, for example {"a":[1,2.5,"x"],"b":true}.</summary>
        internal string ToJsonString()
        {
            var sb = new StringBuilder();
            Write(this, sb);
            return sb.ToString();
        }

        private static void Write(JsonValue value, StringBuilder sb)
        {
            if (value == null)
            {
                sb.Append("null");
                return;
            }
            switch (value._kind)
            {
                case Kind.Number:
                    // JSON has no NaN or infinity, so those are written as null.
                    if (double.IsNaN(value._number) || double.IsInfinity(value._number))
                        sb.Append("null");
                    else
                        sb.Append(value._number.ToString("R", CultureInfo.InvariantCulture));
                    break;
                case Kind.String:
                    sb.Append('"');
                    JsonStringEscape.AppendEscaped(sb, value._string);
                    sb.Append('"');
                    break;
                case Kind.Boolean:
                    sb.Append(value._boolean ? "true" : "false");
                    break;
                case Kind.Array:
                    sb.Append('[');
                    for (int i = 0; i < value._items.Count; i++)
                    {
                        if (i > 0) sb.Append(',');
                        Write(value._items[i], sb);
                    }
                    sb.Append(']');
                    break;
                case Kind.Object:
                    sb.Append('{');
                    for (int i = 0; i < value._members.Count; i++)
                    {
                        if (i > 0) sb.Append(',');
                        sb.Append('"');
                        JsonStringEscape.AppendEscaped(sb, value._members[i].Key);
                        sb.Append("\":");
                        Write(value._members[i].Value, sb);
                    }
                    sb.Append('}');
                    break;
            }
        }

        // ------------------------------------------------------------------
        // Parsing
        // ------------------------------------------------------------------

        /// <summary>
        /// Parses one JSON text. The text "null" gives a null reference. Malformed text, trailing
        /// characters after the value and a null string throw FormatException.
        /// </summary>
        internal static JsonValue Parse(string text)
        {
            if (text == null)
                throw new FormatException("JSON text is null.");
            int pos = 0;
            SkipWhitespace(text, ref pos);
            JsonValue value = ParseValue(text, ref pos);
            SkipWhitespace(text, ref pos);
            if (pos != text.Length)
                throw Error(pos, "unexpected text after the value");
            return value;
        }

        private static JsonValue ParseValue(string text, ref int pos)
        {
            if (pos >= text.Length)
                throw Error(pos, "value expected");
            char c = text[pos];
            switch (c)
            {
                case '{': return ParseObject(text, ref pos);
                case '[': return ParseArray(text, ref pos);
                case '"': return new JsonValue(Kind.String, text: ParseString(text, ref pos));
                case 't': ExpectLiteral(text, ref pos, "true"); return new JsonValue(Kind.Boolean, boolean: true);
                case 'f': ExpectLiteral(text, ref pos, "false"); return new JsonValue(Kind.Boolean, boolean: false);
                case 'n': ExpectLiteral(text, ref pos, "null"); return null;
                default:
                    if (c == '-' || (c >= '0' && c <= '9'))
                        return new JsonValue(Kind.Number, number: ParseNumber(text, ref pos));
                    throw Error(pos, "unexpected character '" + c + "'");
            }
        }

        private static JsonValue ParseObject(string text, ref int pos)
        {
            var obj = NewObject();
            pos++; // '{'
            SkipWhitespace(text, ref pos);
            if (pos < text.Length && text[pos] == '}')
            {
                pos++;
                return obj;
            }
            while (true)
            {
                if (pos >= text.Length || text[pos] != '"')
                    throw Error(pos, "member name expected");
                string key = ParseString(text, ref pos);
                SkipWhitespace(text, ref pos);
                if (pos >= text.Length || text[pos] != ':')
                    throw Error(pos, "':' expected");
                pos++;
                SkipWhitespace(text, ref pos);
                obj[key] = ParseValue(text, ref pos);
                SkipWhitespace(text, ref pos);
                if (pos >= text.Length)
                    throw Error(pos, "',' or '}' expected");
                if (text[pos] == ',')
                {
                    pos++;
                    SkipWhitespace(text, ref pos);
                    continue;
                }
                if (text[pos] == '}')
                {
                    pos++;
                    return obj;
                }
                throw Error(pos, "',' or '}' expected");
            }
        }

        private static JsonValue ParseArray(string text, ref int pos)
        {
            var array = NewArray();
            pos++; // '['
            SkipWhitespace(text, ref pos);
            if (pos < text.Length && text[pos] == ']')
            {
                pos++;
                return array;
            }
            while (true)
            {
                array.Add(ParseValue(text, ref pos));
                SkipWhitespace(text, ref pos);
                if (pos >= text.Length)
                    throw Error(pos, "',' or ']' expected");
                if (text[pos] == ',')
                {
                    pos++;
                    SkipWhitespace(text, ref pos);
                    continue;
                }
                if (text[pos] == ']')
                {
                    pos++;
                    return array;
                }
                throw Error(pos, "',' or ']' expected");
            }
        }

        /// <summary>Reads a string literal starting at its opening quote and decodes its escapes.</summary>
        private static string ParseString(string text, ref int pos)
        {
            var sb = new StringBuilder();
            pos++; // opening quote
            while (true)
            {
                if (pos >= text.Length)
                    throw Error(pos, "unterminated string");
                char c = text[pos++];
                if (c == '"')
                    return sb.ToString();
                if (c < 0x20)
                    throw Error(pos - 1, "control character in string");
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                if (pos >= text.Length)
                    throw Error(pos, "unterminated escape");
                char e = text[pos++];
                switch (e)
                {
                    case '"': sb.Append('"'); break;
                    case '\\': sb.Append('\\'); break;
                    case '/': sb.Append('/'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        // Four hex digits give one UTF-16 unit; a surrogate pair arrives as two
                        // escapes and is rebuilt by appending both units.
                        if (pos + 4 > text.Length)
                            throw Error(pos, "four hex digits expected");
                        int code = 0;
                        for (int i = 0; i < 4; i++)
                        {
                            int digit = HexValue(text[pos + i]);
                            if (digit < 0)
                                throw Error(pos + i, "hex digit expected");
                            code = code * 16 + digit;
                        }
                        pos += 4;
                        sb.Append((char)code);
                        break;
                    default:
                        throw Error(pos - 1, "invalid escape '\\" + e + "'");
                }
            }
        }

        private static int HexValue(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            return -1;
        }

        /// <summary>
        /// Reads a number in JSON's grammar: an optional minus, an integer part without leading
        /// zeros, an optional fraction and an optional exponent.
        /// </summary>
        private static double ParseNumber(string text, ref int pos)
        {
            int start = pos;
            if (text[pos] == '-') pos++;
            if (pos >= text.Length)
                throw Error(pos, "digit expected");
            if (text[pos] == '0')
                pos++;
            else if (text[pos] >= '1' && text[pos] <= '9')
                SkipDigits(text, ref pos);
            else
                throw Error(pos, "digit expected");
            if (pos < text.Length && text[pos] == '.')
            {
                pos++;
                if (pos >= text.Length || text[pos] < '0' || text[pos] > '9')
                    throw Error(pos, "digit expected after '.'");
                SkipDigits(text, ref pos);
            }
            if (pos < text.Length && (text[pos] == 'e' || text[pos] == 'E'))
            {
                pos++;
                if (pos < text.Length && (text[pos] == '+' || text[pos] == '-')) pos++;
                if (pos >= text.Length || text[pos] < '0' || text[pos] > '9')
                    throw Error(pos, "digit expected in exponent");
                SkipDigits(text, ref pos);
            }
            try
            {
                return double.Parse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            catch (OverflowException)
            {
                // A valid number beyond the double range, such as 1e400, becomes an infinity.
                return text[start] == '-' ? double.NegativeInfinity : double.PositiveInfinity;
            }
        }

        private static void SkipDigits(string text, ref int pos)
        {
            while (pos < text.Length && text[pos] >= '0' && text[pos] <= '9') pos++;
        }

        private static void ExpectLiteral(string text, ref int pos, string literal)
        {
            if (string.CompareOrdinal(text, pos, literal, 0, literal.Length) != 0)
                throw Error(pos, "'" + literal + "' expected");
            pos += literal.Length;
        }

        /// <summary>JSON whitespace is space, tab, line feed and carriage return only.</summary>
        private static void SkipWhitespace(string text, ref int pos)
        {
            while (pos < text.Length)
            {
                char c = text[pos];
                if (c != ' ' && c != '\t' && c != '\n' && c != '\r') break;
                pos++;
            }
        }

        private static FormatException Error(int pos, string what)
        {
            return new FormatException("Invalid JSON at position " + pos + ": " + what + ".");
        }
    }
}
