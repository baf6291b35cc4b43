/*
 * Moves and turns this object using a generated SimpleControls input wrapper, and fires physics
 * projectiles. Awake builds the controls and subscribes to the phases of the fire action. OnEnable
 * and OnDisable switch the controls on and off, and Update reads look and move every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Interactions;

public class SimpleController_UsingActionAsset : MonoBehaviour
{
    public float moveSpeed;
    public float rotateSpeed;
    public float burstSpeed;
    public GameObject projectile;

    private SimpleControls m_Controls;
    private bool m_Charging;

    private Vector2 m_Rotation;

    public void Awake()
    {
        m_Controls = new SimpleControls();
        // A slow tap fires a burst sized by hold time: a duration of 1.5 s with burstSpeed 4 gives
        // (int)6 shots, fired 0.1 s apart; any other interaction fires once.
        m_Controls.gameplay.fire.performed += ctx =>
        {
            var slowTap = ctx.interaction as SlowTapInteraction;
            if (slowTap != null)
            {
                StartCoroutine(BurstFire(((int)(ctx.duration * burstSpeed))));
            }
            else
            {
                Fire();
            }

            m_Charging = false;
        };
        // Only slow taps raise the Charging label drawn in OnGUI; performed and canceled both
        // clear it.
        m_Controls.gameplay.fire.started += ctx =>
        {
            if (ctx.interaction is SlowTapInteraction)
            {
                m_Charging = true;
            }
        };
        m_Controls.gameplay.fire.canceled += ctx => { m_Charging = false; };
    }

    public void OnEnable()
    {
        m_Controls.Enable();
    }

    public void OnDisable()
    {
        m_Controls.Disable();
    }

    public void OnGUI()
    {
        if (m_Charging)
        {
            GUI.Label(new Rect(100, 100, 200, 100), "Charging...");
        }
    }

    public void Update()
    {
        var rotate = m_Controls.gameplay.look.ReadValue<Vector2>();
        var move = m_Controls.gameplay.move.ReadValue<Vector2>();

        Look(rotate);
        Move(move);
    }

    private void Move(Vector2 direction)
    {
        // Input shorter than 0.1 (squared length 0.01) is ignored as a dead zone.
        if (direction.sqrMagnitude < 0.01)
            return;
        var scaledMoveSpeed = moveSpeed * Time.deltaTime;
        // For simplicity's sake, we just keep movement in a single plane here. Rotate
        // direction according to world Y rotation of player.
        var move = Quaternion.Euler(0, transform.eulerAngles.y, 0) * new Vector3(direction.x, 0, direction.y);
        transform.position += move * scaledMoveSpeed;
    }

    private void Look(Vector2 rotate)
    {
        if (rotate.sqrMagnitude < 0.01)
            return;
        var scaledRotateSpeed = rotateSpeed * Time.deltaTime;
        m_Rotation.y += rotate.x * scaledRotateSpeed;
        // Yaw accumulates without bound, while pitch is clamped to plus or minus 89 degrees so the
        // view cannot flip over the vertical.
        m_Rotation.x = Mathf.Clamp(m_Rotation.x - rotate.y * scaledRotateSpeed, -89, 89);
        transform.localEulerAngles = m_Rotation;
    }

    private IEnumerator BurstFire(int burstAmount)
    {
        for (var i = 0; i < burstAmount; ++i)
        {
            Fire();
            yield return new WaitForSeconds(.1f);
        }
    }
    
    private void Fire()
    {
        var t = transform;
        // The prefab needs a Rigidbody and a MeshRenderer; each shot spawns 0.6 units ahead and is
        // pushed forward with an instant impulse of 20.
        var shot = Instantiate(projectile);
        shot.transform.position = t.position + t.forward * 0.6f;
        shot.transform.rotation = t.rotation;
        shot.transform.localScale *= 1f;

        shot.GetComponent<Rigidbody>().mass = Mathf.Pow(1f, 3);
        shot.GetComponent<Rigidbody>().AddForce(t.forward * 20f, ForceMode.Impulse);

        // Reading material gives this shot its own material copy, so its random color does not
        // change other shots.
        shot.GetComponent<MeshRenderer>().material.color = new Color(
            Random.value, Random.value, Random.value, 1.0f);
       
    }
}
