using System;
using System.Collections.Generic;

namespace BririRel
{
    // ReSharper disable once CheckNamespace
    public static class EnumExtensions
    {
        /// <summary>
        /// Returns all flag enums that are contained in this flag enum
        /// </summary>
        public static IEnumerable<E> GetFlags<E>(this E input) where E : Enum
        {
            //we want to return flags even if they are named none, so we have to 
            //check for null by hand, instead of using Linq's Any
            if (Convert.ToInt32(input) == 0)
            {
                // Zero has no bits, so it is returned once instead of yielding nothing.
                yield return input;
                yield break;
            }

            foreach (E value in Enum.GetValues(input.GetType()))
            {
                // Convert.ToInt32 throws OverflowException for values outside the int range.
                var intValue = Convert.ToInt32(value);
                //check whether intValu is a flag
                //https://stackoverflow.com/a/1824659/10920865
                var isFlag = intValue != 0 && (intValue & (intValue - 1)) == 0;
                // 4 & 3 is 0, so 4 counts as a single flag; 6 & 5 is 4, so a combined member like
                // 6 is skipped.
                if (isFlag && input.HasFlag(value))
                {
                    yield return value;
                }
            }
        }
    }
}
