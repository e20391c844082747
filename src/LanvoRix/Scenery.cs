/*
 * A building whose state is set to Normal after the base Awake has run.
 */
using UnityEngine;
using LanvoRix;

namespace LanvoRix
{
    public class Scenery : Building
    {
        protected override void Awake()
        {
            // Awake the parent
            base.Awake();

            // Initialize state
            state = CIGEnums.BuildingState.Normal;
        }
    }
}
