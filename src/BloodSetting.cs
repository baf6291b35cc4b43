using UnityEngine;

/// <summary>
/// Holds the tint and target position for a blood effect.
/// </summary>
public class BloodSetting : MonoBehaviour
{
    public Color colorBlood = Color.white;

    // Position to where will target blood move
    public Vector3 spawnPosition = Vector3.zero;
}
