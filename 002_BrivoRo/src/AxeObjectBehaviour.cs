/*
 * Plays the axe's sound effects and drives its miss animation from the simulation's slash intent.
 * After each simulation step, AfterStep looks for an issued SlashIntent and, if there is one,
 * picks a single sound from the runtime types of the slashed objects. Update runs every frame and
 * sets the animator's miss flag while an unsuccessful slash intent is found.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Flower;
using BrivoRo.Animo.Objects.FlowerSeed;
using BrivoRo.Animo.Objects.FlowerSprout;
using BrivoRo.Animo.Objects.Tree;
using BrivoRo.Animo.Objects.TreeFruit;
using BrivoRo.Animo.Objects.TreeSprout;
using BrivoRo.Animo.Objects.TreeWithFruits;
using UnityEngine;

public class AxeObjectBehaviour : HoldableObjectBehaviour
{
    public override Type SimulationType => typeof(AxeObject);

    [SerializeField] private EventReference SFX_HitTree;
    [SerializeField] private EventReference SFX_HitSoft;
    [SerializeField] private EventReference SFX_Miss;
    public override void AfterStep()
    {
        base.AfterStep();
        var hitIntent = ((AxeObject)GridObject).FindIssuedIntent<SlashIntent>();
        if (hitIntent == null)
            return;

        AudioManager.PlaySound(GetSfx(hitIntent), this);
    }

    private static readonly HashSet<Type> hitTreeTypes = new()
    {
        typeof(TreeSproutObject), typeof(TreeObject), typeof(TreeWithFruitsObject)
    };

    private static readonly HashSet<Type> hitSoftTypes = new()
    {
        typeof(BallObject), typeof(TreeFruitObject), typeof(FlowerObject), typeof(FlowerSproutObject), typeof(FlowerSeedObject)
    };

    /// <summary>
    /// Walks the slashed objects in order and returns on the first one whose exact type is in
    /// either set, so a soft object listed before a tree decides the sound. GetType matches exact
    /// types only, so subclasses do not count. When nothing matches, including an empty list, the
    /// miss sound is returned.
    /// </summary>
    private EventReference GetSfx(SlashIntent hitIntent)
    {
        foreach (var hitObject in hitIntent.SlashedObjects)
        {
            if (hitTreeTypes.Contains(hitObject.GetType()))
            {
                return SFX_HitTree;
            }

            if (hitSoftTypes.Contains(hitObject.GetType()))
            {
                return SFX_HitSoft;
            }
        }

        return SFX_Miss;
    }

    protected override void Update()
    {
        base.Update();
        // The selector accepts only intents whose DidSucceed is false, so a successful slash
        // leaves the miss flag off.
        var missIntent = ((AxeObject)GridObject).FindIssuedIntent<SlashIntent>(selector: it => !it.DidSucceed);
        Animator.TrySetBool(Anim_DidUseMiss, missIntent != null);
    }
}
