using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Common
{
    /// <summary>
    /// Conversions and paths shared by every part.
    /// </summary>
    public class Tool
    {
        /// <summary>
        /// The program's folder, ending with a separator.
        /// </summary>
        public static readonly string RootPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

        /// <summary>
        /// A number, or text holding one, as int; null, DBNull and anything else give 0.
        /// </summary>
        public static int Cint(object o)
        {
            int i;
            if (o == null || !int.TryParse(o.ToString(), out i))
                return 0;
            return i;
        }

        /// <summary>
        /// The object as text; null gives "".
        /// </summary>
        public static string CStr(object o)
        {
            return o == null ? "" : o.ToString();
        }

        /// <summary>
        /// Reads the text that DateTime.ToString() wrote. Empty or bad text gives DateTime.MinValue,
        /// a day long past.
        /// </summary>
        public static DateTime CDate(string s)
        {
            DateTime dt;
            if (!DateTime.TryParse(s, out dt))
                return DateTime.MinValue;
            return dt;
        }

        /// <summary>
        /// The running program's version, or this part's when no program assembly is known.
        /// </summary>
        public static string GetVersion()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString();
        }

        public static string CombinePath(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        /// <summary>
        /// A colour as "R,G,B", the form StringToColor reads.
        /// </summary>
        public static string ColorToString(Color c)
        {
            return c.R + "," + c.G + "," + c.B;
        }

        /// <summary>
        /// Reads the "R,G,B" text that ColorToString wrote; bad text throws.
        /// </summary>
        public static Color StringToColor(string s)
        {
            string[] rgb = s.Split(',');
            return Color.FromArgb(int.Parse(rgb[0]), int.Parse(rgb[1]), int.Parse(rgb[2]));
        }

        public class ReverserInfo
        {
            public enum Direction
            {
                ASC,
                DESC
            }
        }

        /// <summary>
        /// Compares objects by the value of one named property; DESC puts the largest first.
        /// </summary>
        public class Reverser<T> : IComparer<T>
        {
            private PropertyInfo m_property;
            private ReverserInfo.Direction m_direction;

            public Reverser(Type type, string propertyName, ReverserInfo.Direction direction)
            {
                m_property = type.GetProperty(propertyName);
                m_direction = direction;
            }

            public int Compare(T x, T y)
            {
                int result = Comparer.Default.Compare(m_property.GetValue(x, null), m_property.GetValue(y, null));
                return m_direction == ReverserInfo.Direction.DESC ? -result : result;
            }
        }
    }
}
