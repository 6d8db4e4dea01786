/*
 * Sorts objects in descending order of their string forms, because Compare passes y before x to
 * string.Compare; a value whose conversion throws is compared as fifty zeros followed by the
 * exception text.
 */
using System;
using System.Collections;

internal class OrgInfoDateComparer : IComparer {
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
        return string.Compare(sy, sx);
    }
}
