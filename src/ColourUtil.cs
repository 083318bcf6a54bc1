/*
 * Returns a fully saturated, full-brightness colour of random hue with the given alpha.
 */
using UnityEngine;

public static class ColourUtil
{
    public static Color RandomHue(float alpha = 1.0f)
    {
        var random = Color.HSVToRGB(Random.Range(0f, 1f), 1f, 1f);
        random.a = alpha;
        return random;
    }
}
