/*
 * Guard helpers that throw when a condition is false: ArgumentNullException, ArgumentException or
 * InvalidOperationException. Callers pass a condition they have already evaluated, and the
 * overloads without a message pass an empty string.
 */
using System;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public static class Assertions
    {
        /// <summary>
        /// The condition must be true when the argument is present. The message goes to the
        /// ArgumentNullException constructor as the parameter name, not as the exception text.
        /// </summary>
        public static void ArgumentNotNull(bool condition, string message)
        {
            if (!condition)
            {
                throw new ArgumentNullException(message);
            }
        }

        public static void ArgumentNotNull(bool condition)
        {
            ArgumentNotNull(condition, string.Empty);
        }

        public static void ArgumentValid(bool condition, string message)
        {
            if (!condition)
            {
                throw new ArgumentException(message);
            }
        }

        public static void ArgumentValid(bool condition)
        {
            ArgumentValid(condition, string.Empty);
        }

        public static void OperationValid(bool condition, string message)
        {
            if (!condition)
            {
                throw new InvalidOperationException(message);
            }
        }

        public static void OperationValid(bool condition)
        {
            OperationValid(condition, string.Empty);
        }
    }
}
