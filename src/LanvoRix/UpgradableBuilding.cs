/*
 * Runs one timed upgrade at a time. StartUpgrade sets a finish time on the Timing clock, and
 * Update checks it every frame. Once that time passes, CompleteUpgrade runs the OnUpgradeCompleted
 * hook, raises the level and fires UpgradeCompletedEvent. The level, the upgrading flag and the
 * finish time are saved and loaded, so an upgrade still running when the game is saved carries on
 * after a load against the same stored finish time.
 */
using System;
using System.Collections.Generic;
using CIGEnums;
using IXBERO.Core;
using IXBERO.Scheduling;
using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// A building that goes up from level 0 to maximumLevel, one timed upgrade at a time.
    /// </summary>
    public class UpgradableBuilding : Building
    {
        public int maximumLevel = 1;
        public float upgradeTime = 60f;

        public event Action UpgradeStartedEvent;
        public event Action<double> UpgradeCompletedEvent;

        private int _currentLevel;
        private bool _upgrading;
        /// <summary>
        /// This is an absolute time on the Timing clock, so the time left is kept across a save and
        /// load. It only counts while _upgrading is set.
        /// </summary>
        private double _upgradeFinishTime;

        public int CurrentLevel
        {
            get { return _currentLevel; }
        }

        public float UpgradeTime
        {
            get { return upgradeTime; }
        }

        public bool IsUpgrading
        {
            get { return _upgrading; }
        }

        public double UpgradeTimeLeft
        {
            // Clamped at zero, so an upgrade that is over but not yet picked up by Update reads 0.
            // For example, a finish time of 100 at time 103 gives 0, not -3.
            get { return _upgrading ? Math.Max(0, _upgradeFinishTime - Timing.time) : 0; }
        }

        /// <summary>
        /// Only a standing building below its maximum level that is not upgrading yet upgrades.
        /// </summary>
        public virtual bool CanUpgrade
        {
            get { return state == BuildingState.Normal && !_upgrading && _currentLevel < maximumLevel; }
        }

        /// <summary>
        /// An upgrading building is not demolished.
        /// </summary>
        public override bool CanDemolish
        {
            get { return base.CanDemolish && !_upgrading; }
        }

        public bool StartUpgrade()
        {
            if (!CanUpgrade)
            {
                return false;
            }

            _upgrading = true;
            // For example, with Timing.time at 500 and upgradeTime at 60, the upgrade finishes at
            // 560.
            _upgradeFinishTime = Timing.time + upgradeTime;
            if (UpgradeStartedEvent != null)
            {
                UpgradeStartedEvent();
            }
            SendMessage("UpdateOverlay", SendMessageOptions.DontRequireReceiver);
            return true;
        }

        public override void FinishNow()
        {
            base.FinishNow();
            if (_upgrading)
            {
                // The upgrade is not completed here: the next Update sees the time has been
                // reached and completes it.
                _upgradeFinishTime = Timing.time;
            }
        }

        protected override void Update()
        {
            base.Update();

            if (_upgrading && Timing.time >= _upgradeFinishTime)
            {
                // Cleared before completing, so the handlers that run inside CompleteUpgrade
                // already see IsUpgrading as false.
                _upgrading = false;
                // Passes the finish time, not the current time, so an upgrade picked up late, such
                // as after a load, reports when it actually ended.
                CompleteUpgrade(_upgradeFinishTime);
            }
        }

        protected void CompleteUpgrade(double upgradedTime)
        {
            OnUpgradeCompleted(upgradedTime);
            // The level is raised after the hook and before the event: the hook sees the old
            // level, and the event's listeners see the new one.
            _currentLevel++;
            if (UpgradeCompletedEvent != null)
            {
                UpgradeCompletedEvent(upgradedTime);
            }
            SendMessage("UpdateOverlay", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Runs while CurrentLevel is still the level the upgrade starts from.
        /// </summary>
        protected virtual void OnUpgradeCompleted(double upgradedTime)
        {
        }

        protected override void OnSerialize(Dictionary<string, object> values)
        {
            base.OnSerialize(values);
            values["level"] = _currentLevel;
            values["upgrading"] = _upgrading;
            values["upgradeFinishTime"] = _upgradeFinishTime;
        }

        protected override void OnDeserialize(Dictionary<string, object> values)
        {
            base.OnDeserialize(values);

            // A missing key keeps the current value. The stored values must really be an int, a
            // bool and a double for these casts to work.
            _currentLevel = (int)values.Get("level", _currentLevel);
            _upgrading = (bool)values.Get("upgrading", _upgrading);
            _upgradeFinishTime = (double)values.Get("upgradeFinishTime", _upgradeFinishTime);
        }
    }
}
