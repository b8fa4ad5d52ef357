/*
 * Feeds fire state to the animator. After each step it passes the normalized intensity; each frame
 * it passes the type id of the object burning in its cell, or 0 when the fire is off the grid.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Fire;
using UnityEngine;
using Constants = BrivoRo.Animo.Constants;

public class FireBehaviour : GridObjectBehaviour
{
    [Header("Fire Properties")]
    [AnimatorParameter]
    [SerializeField]
    int Anim_Intensity;

    [AnimatorParameter]
    [SerializeField]
    int Anim_IdOfBurningObject;

    public override System.Type SimulationType => typeof(FireObject);

    public override void AfterStep()
    {
        base.AfterStep();
        Animator.TrySetFloat(Anim_Intensity, ((FireObject)GridObject).NormalizedIntensity);
    }

    protected override void Update()
    {
        base.Update();
        if (!GridObject.IsOnGrid)
        {
            Animator.TrySetInteger(Anim_IdOfBurningObject, 0);
            return;
        }

        // Picks an object in the fire's cell that can receive the burn effect. If no behaviour is
        // found for it, the id falls back to 0.
        var burningObject = Grid.GetObjectAt(GridObject.Cell, (it) => it.Info.CanReceiveEffect(Constants.Effects.Burn));
        var burningObjectBehaviour = this.Level.Controller.GetObjectBehaviour(burningObject);
        Animator.TrySetInteger(Anim_IdOfBurningObject, burningObjectBehaviour ? (int)burningObjectBehaviour.ObjectInfo.TypeId : 0);
    }
}
