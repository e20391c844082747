/*
 * Tracks how much happiness a finished building contributes: zero for activatable buildings and
 * the base value otherwise. Demolition sets it to zero but remembers the old value, so a cancel
 * can restore it. Each finished upgrade adds UpgradeHappiness for the next level. Both values are
 * saved, and loading keeps them only for activated buildings.
 */
using System;
using System.Collections.Generic;

namespace LanvoRix
{
    public class HappinessBuilding : ActivatableBuilding {
        public int baseHappinessValue;
        private int _currentHappiness;
        private int _happinessWhenDemolishStarted;

        public virtual int Happiness
        {
            get { return _currentHappiness; }
            protected set { _currentHappiness = value; }
        }

        public virtual int UpgradeHappiness(int toLevel)
        {
            // A maximumLevel of 0 returns 0, which avoids dividing by zero.
            if (maximumLevel != 0)
            {
                int upgradeLevel = Math.Max(0, toLevel - CurrentLevel);
                // Computes the target total for toLevel minus the current happiness, using integer
                // division. For example, base 10, maximumLevel 5, toLevel 2, CurrentLevel 1 and
                // Happiness 12 give 10+4-12 = 2, and Math.Max(1, 2) returns 2.
                int upgradeHappiness = baseHappinessValue + ((toLevel * baseHappinessValue) / maximumLevel) - Happiness;

                // For a negative base, the delta is at least one point down per level gained,
                // matching the floor of one point up per level for positive bases.
                if (baseHappinessValue < 0)
                {
                    return Math.Min(-upgradeLevel, upgradeHappiness);
                }

                return Math.Max(upgradeLevel, upgradeHappiness);
            }
            return 0;
        }

        protected override void OnConstructionCompleted()
        {
            base.OnConstructionCompleted();

            Happiness = activatable ? 0 : baseHappinessValue;
        }

        protected override void OnDemolishStarted()
        {
            base.OnDemolishStarted();

            _happinessWhenDemolishStarted = Happiness;
            Happiness = 0;
        }

        protected override void OnDemolishCancelled()
        {
            base.OnDemolishCancelled();

            Happiness = _happinessWhenDemolishStarted;
            _happinessWhenDemolishStarted = 0;
        }

        protected override void OnUpgradeCompleted(double upgradedTime)
        {
            base.OnUpgradeCompleted(upgradedTime);
            // Uses CurrentLevel as it stands after the base call.
            Happiness = Happiness + UpgradeHappiness(CurrentLevel + 1);
        }

        protected override void OnSerialize(Dictionary<string, object> values)
        {
            base.OnSerialize(values);
            values["happiness"] = _currentHappiness;
            // A zero value is not written, and on load a missing key leaves the field unchanged.
            if (_happinessWhenDemolishStarted != 0)
            {
                values["happinessWhenDemolishStarted"] = _happinessWhenDemolishStarted;
            }
        }

        protected override void OnDeserialize(Dictionary<string, object> values)
        {
            base.OnDeserialize(values);

            if(Activated)
            {
                if (values.ContainsKey("happiness"))
                {
                    // The unboxing cast needs the stored value to be a boxed int; any other type
                    // throws InvalidCastException.
                    _currentHappiness = (int)values["happiness"];
                }
                if (values.ContainsKey("happinessWhenDemolishStarted"))
                {
                    _happinessWhenDemolishStarted = (int)values["happinessWhenDemolishStarted"];
                }
            }
            else
            {
                _currentHappiness = 0;
                _happinessWhenDemolishStarted = 0;
            }
        }
    }
}
