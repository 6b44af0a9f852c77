using System;
using System.Collections.Generic;

namespace BriroVan.Integration.Agent.UI.FormSettings
{
    /// <summary>
    /// A set of control names; names compare without case, like the stored keys.
    /// </summary>
    public class StringHashList : HashSet<string>
    {
        public StringHashList() : base(StringComparer.InvariantCultureIgnoreCase)
        {
        }
    }

    /// <summary>
    /// A unique value that converts to text, used where any stored text must differ from it.
    /// </summary>
    public class TMGuid
    {
        private readonly Guid _guid;

        private TMGuid(Guid guid)
        {
            _guid = guid;
        }

        public static TMGuid NewTMGuid()
        {
            return new TMGuid(Guid.NewGuid());
        }

        public static explicit operator string(TMGuid value)
        {
            return value._guid.ToString();
        }
    }

    /// <summary>
    /// Conversions of stored setting text that give 0 instead of throwing.
    /// </summary>
    public static class Misc
    {
        public static int SafeInt(object value)
        {
            int.TryParse(Convert.ToString(value), out int result);
            return result;
        }

        public static decimal SafeDecimal(object value)
        {
            decimal.TryParse(Convert.ToString(value), out decimal result);
            return result;
        }
    }

    public static class StringExtensions
    {
        public static bool EqualsCI(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
