// Stand-in for the MiniJSON library: Json.Serialize writes dictionaries, lists, strings, numbers, bools and null as JSON.
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace MiniJSON
{
    /// <summary>
    /// This stub only offers Serialize. MiniJSON also has Json.Deserialize, which parses JSON text
    /// into dictionaries and lists.
    /// </summary>
    public static class Json
    {
        public static string Serialize(object obj)
        {
            StringBuilder sb = new StringBuilder();
            Write(sb, obj);
            return sb.ToString();
        }

        private static void Write(StringBuilder sb, object value)
        {
            if (value == null)
            {
                sb.Append("null");
            }
            else if (value is string || value is char)
            {
                WriteString(sb, value.ToString());
            }
            else if (value is bool)
            {
                sb.Append((bool)value ? "true" : "false");
            }
            else if (value is IDictionary)
            {
                IDictionary dict = (IDictionary)value;
                bool first = true;
                sb.Append('{');
                foreach (object key in dict.Keys)
                {
                    if (!first)
                    {
                        sb.Append(',');
                    }
                    WriteString(sb, key.ToString());
                    sb.Append(':');
                    Write(sb, dict[key]);
                    first = false;
                }
                sb.Append('}');
            }
            else if (value is IEnumerable)
            {
                bool first = true;
                sb.Append('[');
                foreach (object item in (IEnumerable)value)
                {
                    if (!first)
                    {
                        sb.Append(',');
                    }
                    Write(sb, item);
                    first = false;
                }
                sb.Append(']');
            }
            else if (value is float)
            {
                sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is double || value is decimal)
            {
                sb.Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is IConvertible && value.GetType().IsPrimitive)
            {
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                WriteString(sb, value.ToString());
            }
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c >= 32 && c <= 126)
                        {
                            sb.Append(c);
                        }
                        else
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
