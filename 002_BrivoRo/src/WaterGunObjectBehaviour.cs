/*
 * Connects the water gun simulation object to its ShootVFX. After each step it initializes the
 * effect on first use and plays it from the gun's position to EndPosition when one is set. Each
 * frame while the effect plays, it re-aims the effect at the current end position.
 */
using BrivoRo.Animo.Objects.WaterGun;
using UnityEngine;

public class WaterGunObjectBehaviour : HoldableObjectBehaviour
{
    [SerializeField]
    private ShootVFX WaterFX;

    public override System.Type SimulationType => typeof(WaterGunObject);

    public override void AfterStep()
    {
        // Initialized lazily here, once the behaviour has a Level to hand over.
        if (!WaterFX.IsInitialized)
        {
            WaterFX.Initialize(transform, Level);
        }

        WaterGunObject waterGunObject = (WaterGunObject)GridObject;

        if (waterGunObject.EndPosition != null)
        {
            WaterFX.Play(waterGunObject.Position, waterGunObject.EndPosition.Value);
        }
    }

    protected override void Update()
    {
        base.Update();

        // Re-aiming only matters while particles are emitting, so the simulation object is not
        // read otherwise.
        if (!WaterFX.IsPlaying)
        {
            return;
        }

        WaterGunObject waterGunObject = (WaterGunObject)GridObject;

        if (waterGunObject.EndPosition != null)
        {
            WaterFX.Update(waterGunObject.Position, waterGunObject.EndPosition.Value);
        }
    }
}
