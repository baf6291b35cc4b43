/*
 * Each LateUpdate copies out the live particles of this object's ParticleSystem, pulls those past
 * a start delay toward target by adding to their velocity, and writes them all back. With
 * reactOnTargetReached, particles within destroyDistance of the target can be stopped, have their
 * remaining lifetime cut short, and fire myEvent.
 */
using UnityEngine;
using UnityEngine.Events;

public class ParticleSeek : MonoBehaviour
{

    public Transform target;
    public float force = 10f;

    public bool reactOnTargetReached;
    public float destroyDistance;
    public float startSeekDelay;
    public bool stopParticleOnTarget;
    public float remainingParticleLifetimeOnTarget;
    public UnityEvent myEvent;

    /// <summary>
    /// Cached in Start; LateUpdate needs a ParticleSystem on the same object.
    /// </summary>
    ParticleSystem ps;

    // Use this for initialization
    void Start()
    {
        ps = GetComponent<ParticleSystem>();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        ParticleSystem.Particle[] p = new ParticleSystem.Particle[ps.particleCount];
        ps.GetParticles(p);
        int i = 0;
        while (i < p.Length)
        {

            ParticleSystem.Particle particle = p[i];
            // A particle's age is startLifetime minus remainingLifetime, so with startLifetime 3
            // and startSeekDelay 0.5, seeking begins once remainingLifetime drops below 2.5.
            if (particle.remainingLifetime < particle.startLifetime - startSeekDelay)
            {
                Vector3 particlePos;
                // The target is in world space, so the particle position is first converted from
                // local or custom simulation space.
                if (ps.main.simulationSpace == ParticleSystemSimulationSpace.Local)
                {
                    particlePos = transform.TransformPoint(particle.position);
                }
                else if (ps.main.simulationSpace == ParticleSystemSimulationSpace.Custom)
                {
                    particlePos = ps.main.customSimulationSpace.TransformPoint(particle.position);
                }
                else
                {
                    particlePos = particle.position;
                }
                // The pull is scaled by deltaTime, so force is a velocity change per second.
                Vector3 forceVector = (target.position - particlePos).normalized * force * Time.deltaTime;

                particle.velocity += forceVector;
                if (reactOnTargetReached)
                {
                    // This check uses the world-space particlePos and compares only x and y.
                    if (Vector2.Distance(particlePos, target.position) < destroyDistance)
                    {
                        if (stopParticleOnTarget)
                        {
                            particle.velocity = Vector3.zero;
                        }

                        // The cut applies only when at least that much lifetime is left. Dividing
                        // by speed shortens it further for fast particles: a setting of 0.5 at
                        // speed 2 leaves 0.25.
                        if (particle.remainingLifetime >= remainingParticleLifetimeOnTarget)
                        {
                            particle.remainingLifetime = remainingParticleLifetimeOnTarget;
                            particle.remainingLifetime /= particle.velocity.magnitude;
                            if (particle.velocity.magnitude < 1)
                            {
                                // Slow or stopped particles keep the setting itself, so the
                                // lifetime is never lengthened and the shared field is untouched.
                                particle.remainingLifetime = remainingParticleLifetimeOnTarget;
                            }
                        }

                        // Fires for each particle within range, on every frame it stays there.
                        myEvent.Invoke();
                    }
                }
                p[i] = particle;
            }
            i++;
        }
        ps.SetParticles(p, p.Length);
    }
}
