using System.Collections.Generic;
using CIGEnums;
using IXBERO.Core;
using IXBERO.Scheduling;

namespace LanvoRix
{
    /// <summary>
    /// With activatable set, the building does nothing until it is activated. Activation counts as
    /// a level: it completes an upgrade step at once, and only then does the building upgrade.
    /// </summary>
    public class ActivatableBuilding : UpgradableBuilding
    {
        public bool activatable;

        private bool _activated;

        public bool Activated
        {
            get { return !activatable || _activated; }
        }

        public bool CanActivate
        {
            get { return !Activated && state == BuildingState.Normal; }
        }

        public override bool CanUpgrade
        {
            get { return base.CanUpgrade && Activated; }
        }

        public bool Activate()
        {
            if (!CanActivate)
            {
                return false;
            }

            _activated = true;
            CompleteUpgrade(Timing.time);
            return true;
        }

        protected override void OnSerialize(Dictionary<string, object> values)
        {
            base.OnSerialize(values);
            values["activated"] = _activated;
        }

        protected override void OnDeserialize(Dictionary<string, object> values)
        {
            base.OnDeserialize(values);

            _activated = (bool)values.Get("activated", _activated);
        }
    }
}
