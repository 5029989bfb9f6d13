/*
 * Runs a parse delegate for derived classes. Essential values rethrow any exception, and
 * non-essential values fall back to a supplied default.
 */
using System;
using System.Runtime.CompilerServices;

namespace SolvaTra.Common.Utilities
{
    public class SolvaTraParsingHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected object ParseEssentialValue(Func<object> parseFunction)
        {
            return ParseValue(parseFunction, true, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected object ParseNonEssentialValue(Func<object> parseFunction, object defaultValue)
        {
            return ParseValue(parseFunction, false, defaultValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected object ParseValue(Func<object> parseFunction, bool isEssential, object defaultValue)
        {
            // This check sits outside the try, so anything it throws is never turned into the
            // default value.
            ArgChecker.AssertArgNotNull(parseFunction, @"parseFunction");

            try
            {
                return parseFunction();
            }
            catch (Exception)
            {
                if (isEssential)
                {
                    // A bare throw rethrows the original exception with its stack trace intact.
                    throw;
                }

                return defaultValue;
            }
        }
    }
}
