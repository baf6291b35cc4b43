using UnityEngine;

/// <summary>
/// A colour as hue, saturation and brightness, each from 0 to 1, with alpha.
/// </summary>
[System.Serializable]
public struct HSBColor
{
    public float h;
    public float s;
    public float b;
    public float a;

    public HSBColor(float h, float s, float b)
    {
        this.h = h;
        this.s = s;
        this.b = b;
        this.a = 1f;
    }

    /// <summary>
    /// The hue circle is six 60 degree sectors between red, yellow, green, cyan, blue and magenta;
    /// within a sector one channel is full brightness, one is brightness less saturation, and the
    /// third moves between them. Hue 1 wraps round to red, like hue 0.
    /// </summary>
    public static Color ToColor(HSBColor hsbColor)
    {
        float hue = hsbColor.h - Mathf.Floor(hsbColor.h);
        float sector = hue * 6f;
        int sectorIndex = Mathf.FloorToInt(sector);
        float within = sector - sectorIndex;

        float full = hsbColor.b;
        float low = hsbColor.b * (1f - hsbColor.s);
        float falling = hsbColor.b * (1f - hsbColor.s * within);
        float rising = hsbColor.b * (1f - hsbColor.s * (1f - within));

        switch (sectorIndex)
        {
            case 0:
                return new Color(full, rising, low, hsbColor.a);
            case 1:
                return new Color(falling, full, low, hsbColor.a);
            case 2:
                return new Color(low, full, rising, hsbColor.a);
            case 3:
                return new Color(low, falling, full, hsbColor.a);
            case 4:
                return new Color(rising, low, full, hsbColor.a);
            default:
                return new Color(full, low, falling, hsbColor.a);
        }
    }
}
