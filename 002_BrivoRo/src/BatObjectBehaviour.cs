/*
 * Shows the bat's swing effect and hit sounds for each simulation step, and flags misses on the
 * animator. AfterStep first returns the swing effect to the bat. Then, when a SmackIntent was
 * issued and the bat has a holder, it moves the effect to the holder's position, faces it the way
 * the holder looks, and plays one sound per smacked object, chosen by that object's type id.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Bat;
using UnityEngine;

public class BatObjectBehaviour : HoldableObjectBehaviour
{
    public override Type SimulationType => typeof(BatObject);
    public ParticleSystem SwingFX;
    [SerializeField] private EventReference SFX_HitBall;
    [SerializeField] private EventReference SFX_HitSoft;
    [SerializeField] private EventReference SFX_HitTree;
    public override void AfterStep()
    {
        base.AfterStep();
        Cleanup();
        var bat = (BatObject)GridObject;
        var hitIntent = bat.FindIssuedIntent<SmackIntent>();
        if (hitIntent != null && CurrentHolder != null)
        {
            // Parented to the grid anchor, so while it plays the effect no longer moves with the
            // bat's own transform.
            SwingFX.transform.SetParent(GridAnchor);
            SwingFX.transform.position = CurrentHolder.transform.position;
            SwingFX.transform.forward = Level.View.GridToWorldDirection(bat.Holder.Direction);
            SwingFX.Play();
            // Each smacked object can add its own sound, so two hits play two sounds, and objects
            // with none of the listed ids play nothing. Tree ids are tested first, so TreeSprout
            // and TreeWithFruits, which are in both sets, get the tree sound.
            foreach (var smackedObject in hitIntent.SmackedObjects)
            {
                EventReference? sound = null;
                if (hitTreeIds.Contains(smackedObject.TypeId))
                {
                    sound = SFX_HitTree;
                }
                else if (hitSoftIds.Contains(smackedObject.TypeId))
                {
                    sound = SFX_HitSoft;
                }
                else if (smackedObject.TypeId == TypeIds.Ball)
                {
                    sound = SFX_HitBall;
                }

                if (sound != null)
                {
                    AudioManager.PlaySound(sound.Value, this);
                }
            }
        }
    }

    protected void Cleanup()
    {
        // Moves the effect back under the bat only when its current parent object is itself
        // active.
        if (!SwingFX.transform.parent.gameObject.activeSelf)
            return;

        SwingFX.transform.parent = transform;
    }

    private static readonly HashSet<TypeIds> hitTreeIds = new()
    {
        TypeIds.TreeSprout, TypeIds.Tree, TypeIds.TreeWithFruits
    };

    private static readonly HashSet<TypeIds> hitSoftIds = new()
    {
        TypeIds.TreeSprout, TypeIds.Flower, TypeIds.TreeWithFruits, TypeIds.TreeFruit
    };

    protected override void Update()
    {
        base.Update();
        // Unlike the axe, this takes any smack intent and sets the miss flag when that intent did
        // not succeed.
        var missIntent = ((BatObject)GridObject).FindIssuedIntent<SmackIntent>();
        Animator.TrySetBool(Anim_DidUseMiss, missIntent != null && !missIntent.DidSucceed);
    }
}
