/*
 * Animates a pushed item during the turn that follows a push. It blends from the push origin to
 * the item's grid position, using separate curves for horizontal and vertical motion, and both are
 * driven by the level's turn progress.
 */
using BrivoRo.Animo.Intents;
using UnityEngine;

[RequireComponent(typeof(GridObjectBehaviour))]
public class ItemPush : MonoBehaviour
{
    [SerializeField]
    AnimationCurve PushXZCurve;

    [SerializeField]
    AnimationCurve PushYCurve;

    private GridObjectBehaviour _gridObjectBehaviour;

    private BrivoRo.Animo.GridObject Item => _gridObjectBehaviour.GridObject;

    private Level Level => _gridObjectBehaviour.Level;

    private void Start()
    {
        _gridObjectBehaviour = GetComponent<GridObjectBehaviour>();
    }

    void Update()
    {
        PushIntent pushIntent = Item.FindIssuedIntent<PushIntent>();
        // The view is moved only while the item has a level and carries an executed push intent;
        // otherwise this component leaves the position alone.
        if (this.Level == null || pushIntent == null || pushIntent.IntentState != Intent.States.Executed)
        {
            return;
        }

        var originPos = this.Level.View.GridToWorldPosition(pushIntent.OriginPosition, GroundCoordinateTypes.Object);
        var targetPos = this.Level.View.GridToWorldPosition(Item.Position, GroundCoordinateTypes.Object);

        // Height is split off so the horizontal path and the vertical arc each follow their own
        // curve. LerpUnclamped lets the Y curve overshoot: a curve value of 1.2 lifts the item
        // past the target height.
        var yTarget = targetPos.y;
        targetPos.y = 0;

        var yOrigin = originPos.y;
        originPos.y = 0;

        var currentPos = Vector3.Lerp(originPos, targetPos, PushXZCurve.Evaluate(this.Level.TurnProgress));
        currentPos.y = Mathf.LerpUnclamped(yOrigin, yTarget, PushYCurve.Evaluate(this.Level.TurnProgress));

        transform.position = currentPos;
    }
}
