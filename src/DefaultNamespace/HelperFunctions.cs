/*
 * Builds a string of symbol repeated val times, or an empty string when val is zero or negative.
 */
using UnityEngine;

namespace DefaultNamespace
{
    public static class HelperFunctions
    {
        public static string IntToSymbol(int val, char symbol)
        {
            if (val > 0)
            {
                return new string(symbol, val);
            }else {
                return "";
            }
        }
    }
}
