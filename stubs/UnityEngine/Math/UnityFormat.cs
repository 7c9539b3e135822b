// Stand-in for Unity's (Mono's) float formatting in ToString: invariant culture, 7 significant digits rounded half away from zero, no "-0.0".
using System;
using System.Globalization;

namespace UnityEngine
{
    internal static class UnityFormat
    {
        internal static string F(float value, string format)
        {
            var ci = CultureInfo.InvariantCulture;
            string s = null;
            if (IsFixed(format) && !float.IsNaN(value) && !float.IsInfinity(value))
            {
                // Mono first rounds a float to 7 significant digits, then rounds the decimal digits half up.
                if (decimal.TryParse(((double)value).ToString("E6", ci), NumberStyles.Float, ci, out decimal m))
                    s = m.ToString(format, ci);
            }
            s ??= value.ToString(format, ci);
            if (s.Length > 1 && s[0] == '-')
            {
                for (int i = 1; i < s.Length; i++)
                    if (s[i] >= '1' && s[i] <= '9') return s;
                    else if (s[i] == 'E' || s[i] == 'e') break;
                return s.Substring(1);
            }
            return s;
        }
        static bool IsFixed(string format)
        {
            if (string.IsNullOrEmpty(format) || (format[0] != 'F' && format[0] != 'f')) return false;
            for (int i = 1; i < format.Length; i++) if (format[i] < '0' || format[i] > '9') return false;
            return true;
        }
    }
}
