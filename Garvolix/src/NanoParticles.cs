/*
 * Lazily loads five particle-system prefabs from the Props/Particles folder and caches each one in
 * a static field the first time its property is read, so later reads return the same instance.
 */
using UnityEngine;

public static class NanoParticles
{
    private static ParticleSystem _fireworks;
    public static ParticleSystem Fireworks
    {
        // The ?? operator only caches a non-null result, so a load that returns null is attempted
        // again on every access.
        get { return _fireworks ?? (_fireworks = Assets.Load<ParticleSystem>("Props/Particles/" + "Fireworks")); }
    }

    private static ParticleSystem _balloons;
    public static ParticleSystem Balloons
    {
        get { return _balloons ?? (_balloons = Assets.Load<ParticleSystem>("Props/Particles/" + "Balloons")); }
    }

    private static ParticleSystem _dropCloud;
    public static ParticleSystem BuildingDropCloud
    {
        get { return _dropCloud ?? (_dropCloud = Assets.Load<ParticleSystem>("Props/Particles/" + "Building Drop Dust")); }
    }

    private static ParticleSystem _ruinCloud;
    public static ParticleSystem BuildingRuinCloud
    {
        get { return _ruinCloud ?? (_ruinCloud = Assets.Load<ParticleSystem>("Props/Particles/" + "Building Ruin Dust")); }
    }

    private static ParticleSystem _openCloud;
    public static ParticleSystem BuildingOpenCloud
    {
        get { return _openCloud ?? (_openCloud = Assets.Load<ParticleSystem>("Props/Particles/" + "Building Open Dust")); }
    }
}
