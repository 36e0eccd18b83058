/*
 * Marks a tip as a general gameplay hint carrying only body text.
 */
using UnityEngine;

public class Hint : Tip
{
    public Hint(string bodyText)
            : base(bodyText)
    {
        
    }
}
