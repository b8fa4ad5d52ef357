/*
 * Connects a SnowPalObject simulation instance to its scene object. It mirrors the simulation
 * state into a read-only inspector field each frame, and forwards AfterStep to SnowPalAnimation
 * after the base handling. Dropping off moves the home cell to the drop cell, and the StartInert
 * prefab setting is applied when the simulation instance is created.
 */
using System;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.SnowPal;
using UnityEngine;

public class SnowPalBehaviour : ActorBehaviour
{
    [Header("Prefab Settings")]
    public bool StartInert = true;

    [SerializeField]
    [ReadOnly]
    private SnowPalObject.States State;

    public SnowPalAnimation Animation;

    public override Type SimulationType => typeof(SnowPalObject);

    public SnowPalObject SnowPal => (SnowPalObject)GridObject;

    public override Transform ItemAnchor => Animation.HeldItemAnchor;

    public override bool ReadyToSwapHeldItem => true;

    public override ActorAnimation ActorAnimation => Animation;

    protected override void Update()
    {
        base.Update();
        State = SnowPal.State;
    }

    public override void AfterStep()
    {
        base.AfterStep();
        // Runs after the base step handling, so the animation reads the state that results from
        // it.
        Animation.AfterStep();
    }

    public override void OnDroppedOff()
    {
        // The drop cell becomes the snow pal's new home.
        SnowPal.HomeCell = SnowPal.Cell;
        base.OnDroppedOff();
    }

    public override GridObject CreateSimulationInstance(ItemVariant variant, VoxelGrid grid)
    {
        var snowPal = (SnowPalObject)base.CreateSimulationInstance(variant, grid);
        // The prefab setting overrides the instance's inert flag as soon as it is created.
        snowPal.IsInert = StartInert;
        return snowPal;
    }
}
