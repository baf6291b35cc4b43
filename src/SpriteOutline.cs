using UnityEngine;

/// <summary>
/// Outline around a sprite; RelicPickup sets its colour by the relic's rarity.
/// </summary>
public class SpriteOutline : MonoBehaviour
{
    public Color OutlineColor = Color.white;
}
