/*
 * Using the tree on the grid leases a shake intent. A Slash effect also queues a fruit-spawning
 * intent, and the base class then handles the effect and decides the return value.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.TreeWithFruits;

public class TreeWithFruitsObject : GridObject
{
    protected override UseIntent OnGridUse(CharacterObject user)
    {
        return LeaseIntent<ShakeTreeWithFruitsIntent>(user);
    }

    public override bool OnEffect(Effects effect, GridObject source, List<Intents.Intent> outIntents)
    {
        if (effect == Effects.Slash)
        {
            outIntents.Add(LeaseIntent<SpawnTreeFruitsIntent>());
        }
        return base.OnEffect(effect, source, outIntents);
    }
}
