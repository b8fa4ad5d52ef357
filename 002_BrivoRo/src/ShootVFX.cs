/*
 * Plays a water particle effect between two grid cells. Initialize must run first: it stores the
 * transform and level and reads the particle system's base start-speed multiplier. Play scales
 * that base by the XZ grid distance, so longer shots emit faster particles, and starts the system.
 * While playing, Update re-aims the effect at a point half a unit above the end cell's raw world
 * position. With AimAndPosition it first moves the effect half a unit above the start cell's
 * object position.
 */
using System;
using FMODUnity;
using UnityEngine;
using BrivoRo.Animo.Numerics;

[Serializable]
public class ShootVFX
{
    public enum AimCorrection
    {
        None,
        AimOnly,
        AimAndPosition,
    }

    /// <summary>
    /// The Unity object check on transform also treats a destroyed transform as uninitialized.
    /// </summary>
    public bool IsInitialized => transform && null != Level;
    public bool IsPlaying => WaterFX.isPlaying;

    [Tooltip("How to override the position and rotation of the vfx to cover the correct tiles.")]
    [SerializeField] AimCorrection FXAimCorrection = AimCorrection.AimAndPosition;

    [SerializeField] ParticleSystem WaterFX;

    /// <summary>
    /// Base multiplier captured once. Play scales from this base, not the current value, so
    /// repeated plays don't compound: base 2 and distance 3 give 6 every time.
    /// </summary>
    private float speedMultiplier;
    private Transform transform;
    private Level Level;

    public void Initialize(Transform transform, Level level)
    {
        this.transform = transform;
        this.Level = level;

        var waterFxMain = WaterFX.main;

        speedMultiplier = waterFxMain.startSpeedMultiplier;
    }

    public void Play(Vec3Int startPosition, Vec3Int endPosition)
    {
        var distance = Vec2Int.Distance(endPosition.XZ, startPosition.XZ);

        var waterFxMain = WaterFX.main;
        waterFxMain.startSpeedMultiplier = distance * speedMultiplier;

        WaterFX.Play();
    }

    public void Update(Vec3Int startPosition, Vec3Int endPosition)
    {
        if (IsPlaying && FXAimCorrection != AimCorrection.None)
        {
            var fxEndPosition = Level.View.GridToWorldPosition(endPosition, GroundCoordinateTypes.Raw) + Vector3.up * 0.5f;

            if(FXAimCorrection == AimCorrection.AimAndPosition)
            {
                var fxStartPosition = Level.View.GridToWorldPosition(startPosition, GroundCoordinateTypes.Object);
                // Repositioned before the direction is computed, so the aim uses the new origin.
                WaterFX.transform.position = fxStartPosition + Vector3.up * 0.5f;
            }

            var dir = fxEndPosition - WaterFX.transform.position;
            WaterFX.transform.forward = dir;
        }
    }
}
