/*
 * Stores an effect strength and a Frost or Burn type; Start and Update are empty.
 */
using UnityEngine;

public class PlayerModifierAoe : MonoBehaviour
{
    public float effectStrenght = 1f;

    [System.Serializable]
    public enum ModifierType
    {
        Frost, Burn
    };

    public ModifierType modifierType;

    private void Start()
    {
        
    }

    private void Update()
    {
    }
}
