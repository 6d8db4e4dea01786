/*
 * Sorts objects in descending order of the five characters at index 15 of their string forms, by
 * passing y first to string.Compare.
 */
using System;
using System.Collections;

internal class ServerDateComparer : IComparer {
    public virtual int Compare(object x, object y) {
        string sx = null;
        string sy = null;
        try {
            sx = Convert.ToString(x);
        }
        catch (Exception errorX) {
            sx = new String('0', 50) + Convert.ToString(errorX);
        }
        try {
            sy = Convert.ToString(y);
        }
        catch (Exception errorY) {
            sy = new String('0', 50) + Convert.ToString(errorY);
        }
        // Strings shorter than 20 characters make Substring throw; a failed conversion yields
        // "00000" here because of its fifty-zero prefix.
        return string.Compare(sy.Substring(15, 5), sx.Substring(15, 5));
    }
}
