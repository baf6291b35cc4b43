/*
 * Exposes a boss sprite renderer as a serialized reference and has no behavior of its own.
 */
using Assets.SimpleLocalization;
using UnityEngine;

public class BossColliderForPlayerStuff : MonoBehaviour
{
    public SpriteRenderer bossSpriteRenderer;
}
