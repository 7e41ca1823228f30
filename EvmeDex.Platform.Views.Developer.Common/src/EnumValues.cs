/*
 * Builds, once per enum type T, a static list of all its values.
 */
using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class EnumValues<T>
    {
        public static List<T> Values { get; private set; }

        /// <summary>
        /// A T that is not an enum fails here on first access.
        /// </summary>
        static EnumValues()
        {
            Values = new List<T>();
            foreach (T enumVal in typeof(T).GetEnumValues())
            {
                Values.Add(enumVal);
            }
        }
    }
}
