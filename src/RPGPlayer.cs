/*
 * Keeps an XP counter that survives scene loads behind a singleton. Reading Instance with none
 * present creates a new GameObject, whose Awake registers it; AddXP adds to the total and logs it.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RPGPlayer : MonoBehaviour
{
    private static RPGPlayer _instance;
    public static RPGPlayer Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject(nameof(RPGPlayer)).AddComponent<RPGPlayer>();
            }

            return _instance;
        }
    }
    public int CurrentXP;
    private void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(this);
        CurrentXP = 0;
    }
    public void AddXP(int amount)
    {
        CurrentXP += amount;
        Debug.Log($"<color=green>RPG Player's current xp is: {CurrentXP}</color>");
    }
}
