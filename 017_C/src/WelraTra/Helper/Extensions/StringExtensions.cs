/*
 * Adds a string test that is true for null, empty, or all-space text; tabs count as content.
 */
using System;

namespace WelraTra.Helper.Extensions
{
    internal static class StringExtensions
    {
        internal static bool IsNullEmptyOrWhiteSpace(this String s)
        {
            return string.IsNullOrEmpty(s)||
                   string.Equals(s, new String(' ', s.Length));
        }
    }
}
