/*
 * Serves one of a fixed set of hint texts, picked at random on each request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HintService : ITipService
{
    private readonly List<string> _hintList;

    public HintService()
    {
        _hintList = new List<string>()
        {
            "Get Monies\nto buy Powerups\nfrom Goatsie!",
            "Tap Umbrellas\nto survive\nthe next Hazard!",
            "Tap Candies\nto be invincible\nfor a while!",
            "Lightning flashes\nharmlessly\nbefore it kills!",
            "Survive Waves\nto double your\nMonies!",
            "Level Up\nto get more\nMonies!",
            "Feed Goatsie more\nto get more\nMonies!",
            "Goatsie gives\nfree costumes!",
            "Try tapping\nUmbrellas\n& Candies!",
            "Avoid shadows\nto dodge\nHazards!"
        };
    }

    public Tip GetTip()
    {
        // Integer Random.Range excludes the maximum, so the index stays within 0 to Count - 1, and
        // the same hint can repeat across calls.
        string hint = _hintList[UnityEngine.Random.Range(0, _hintList.Count)];
        return new Hint(hint);
    }
}
