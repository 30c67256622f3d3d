using System;
using System.Globalization;
using System.Xml;

namespace Encore.Utilities
{
    /// <summary>
    /// Helpers for reading the Encore Pro XML export: child nodes, attributes,
    /// safe number and date conversions and the time zone adjustment.
    /// </summary>
    public static class Utility
    {
        private static readonly DateTime SqlMinDateTime = new DateTime(1753, 1, 1);

        /// <summary>
        /// Gets the first child element of the node with the given name, else null.
        /// </summary>
        public static XmlNode GetChildNode(this XmlNode xmlNode, string name)
        {
            foreach (XmlNode child in xmlNode.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.Name == name)
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the value of the named attribute of the node, else an empty string.
        /// </summary>
        public static string GetAttributeValueByName(XmlNode xmlNode, string name)
        {
            XmlAttribute attribute = xmlNode.Attributes == null ? null : xmlNode.Attributes[name];
            return attribute == null ? string.Empty : attribute.Value;
        }

        /// <summary>
        /// Parses an int, 0 when the text is empty or not a number.
        /// </summary>
        public static int GetSafeInt(string value)
        {
            int result;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        /// <summary>
        /// Parses a long, 0 when the text is empty or not a number.
        /// </summary>
        public static long GetSafeLong(string value)
        {
            long result;
            return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        /// <summary>
        /// Parses a double, 0 when the text is empty or not a number.
        /// </summary>
        public static double GetSafeDouble(string value)
        {
            double result;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        /// <summary>
        /// Parses a date and time, DateTime.MinValue when the text is not one.
        /// </summary>
        public static DateTime GetSafeDateTime(string value)
        {
            DateTime result;
            return DateTime.TryParse(value, out result) ? result : DateTime.MinValue;
        }

        /// <summary>
        /// Gets the date part of a date and time.
        /// </summary>
        public static DateTime GetSafeDay(DateTime value)
        {
            return value.Date;
        }

        /// <summary>
        /// True when the text is a date that SQL Server can store (1753-01-01 to 9999-12-31).
        /// </summary>
        public static bool IsSqlDateTime(string value)
        {
            DateTime result;
            return DateTime.TryParse(value, out result) && IsSqlDateTime(result);
        }

        /// <summary>
        /// True when the date is one that SQL Server can store (1753-01-01 to 9999-12-31).
        /// </summary>
        public static bool IsSqlDateTime(DateTime value)
        {
            return value >= SqlMinDateTime;
        }

        /// <summary>
        /// Converts a local time of the export to UTC: UTC = local time + bias (minutes).
        /// </summary>
        public static DateTime ToUTCTime(DateTime localTime, double tzOffset)
        {
            return DateTime.SpecifyKind(localTime.AddMinutes(tzOffset), DateTimeKind.Utc);
        }

        /// <summary>
        /// Converts ticks to a TimeSpan.
        /// </summary>
        public static TimeSpan ConvertTicksToTimeSpan(long ticks)
        {
            return TimeSpan.FromTicks(ticks);
        }
    }
}
