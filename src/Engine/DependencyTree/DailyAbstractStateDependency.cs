/*
 * Tracks how far a named value in a game state or stats object has moved since the start of the
 * day. It marks the dependency internally achieved when that change meets the configured min, max
 * or exact bounds. The concrete subclasses only choose the state source through GetState. The
 * shared base reads the key, takes the current value minus the start-of-day value, compares the
 * result in CheckValue and stores it as progress. OnStart runs one check and then subscribes to
 * the state's ValueChangedEvent, OnReset rechecks without subscribing, and OnDestroy unsubscribes,
 * while TitleArguments and ProgressMaximumValue reread the same bound properties for display text
 * and a progress target.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static Engine.DependencyTree.DependencyTree;
using UnityEngine;
using IXBERO.Core;
using LanvoRix;

namespace Engine.DependencyTree
{
    /// <summary>
    /// Base for daily dependencies; T is the state type whose GetValue, GetStartOfDayValue and
    /// ValueChangedEvent are read, and the bounds are compared with the difference from the
    /// start-of-day value whenever that value exists.
    /// </summary>
    public abstract class DailyAbstractStateDependency<T> : Dependency
        where T : DailyAbstractState<T>
    {
        /// <summary>
        /// Property names read from the configured properties: the state key, the sub-key used only
        /// when the value is Currencies, and the optional min, max and eq bounds written as
        /// invariant-culture numbers.
        /// </summary>
        public const string StateKeyPropertyName = "key";
        public const string StateSubKeyPropertyName = "sub-key";
        public const string MinValuePropertyName = "min";
        public const string MaxValuePropertyName = "max";
        public const string EqualsValuePropertyName = "eq";

        /// <summary>
        /// Returns the current GameState as type T. This must be overriden in derived classes since there is no way to
        /// derive from a generic constraint.
        /// </summary>
        protected abstract T GetState();

        /// <summary>
        /// Creates a new daily abstract state dependency.
        /// </summary>
        /// <param name="communicator">The communicator to receive commands when the dependency state changes.</param>
        /// <param name="identifier">The unique identifier for this dependency.</param> 
        /// <param name="persistentState">Persistent state for this dependency</param>
        /// <param name="properties">Properties defining the game state. These should include the game state value key,
        ///  and optionally the minimum value, maximum value, and exact value.</param>
        public DailyAbstractStateDependency(string identifier, Dictionary<string, object> persistentState,
                                       Dictionary<string, string> properties, Communicator communicator)
            : base(identifier, persistentState, properties, communicator)
        {
            // Starts unsubscribed and not achieved; the real check waits for OnStart, when the
            // state may be available.
            _listening = false;
            SetInternallyAchieved(false);
        }

        public override void OnStart()
        {
            base.OnStart();

            // With no state available the dependency is forced to not achieved instead of keeping
            // an older result.
            T state = GetState();
            if (state != null)
            {
                string key = GetProperty(StateKeyPropertyName);
                object startOfDayValue = state.GetStartOfDayValue(key);
                object value = state.GetValue(key);
                // Example: a start-of-day value of 100 and a current value of 150 give a change of
                // 50, which is what the bounds are checked against.
                CheckValue(startOfDayValue, value);
            }
            else
            {
                SetInternallyAchieved(false);
            }

            // Subscribes after the first check so later changes of the key re-run CheckValue;
            // BeginListening does nothing if already subscribed.
            BeginListening();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribes so the state no longer calls back into a destroyed dependency.
            EndListening();
        }

        protected override void OnReset()
        {
            base.OnReset();

            // Repeats the OnStart check against the current start-of-day value but leaves the
            // subscription as it is.
            T state = GetState();
            if (state != null)
            {
                string key = GetProperty(StateKeyPropertyName);
                object startOfDayValue = state.GetStartOfDayValue(key);
                object value = state.GetValue(key);
                CheckValue(startOfDayValue, value);
            }
            else
            {
                SetInternallyAchieved(false);
            }
        }

        /// <summary>
        /// Builds the title's format arguments: base arguments, then each non-empty bound among
        /// min, max and eq in that order, so an argument's position depends on which bounds are
        /// set. Bounds are formatted to match the runtime type of the state value.
        /// </summary>
        public override string[] TitleArguments
        {
            get
            {
                // Get the base arguments
                string[] baseArguments = base.TitleArguments;

                // Get the state value and compare to minimum and maximum values
                string minValue = GetProperty(MinValuePropertyName);
                string maxValue = GetProperty(MaxValuePropertyName);
                string equalsValue = GetProperty(EqualsValuePropertyName);

                T state = GetState();
                if (state != null)
                {
                    object value = state.GetValue(GetProperty(StateKeyPropertyName));
                    // When the current value is null the start-of-day value is used only to learn
                    // the type for formatting.
                    if (value == null)
                    {
                        value = state.GetStartOfDayValue(GetProperty(StateKeyPropertyName));
                    }
                    if (value is Currencies)
                    {
                        // A Currencies value is narrowed to the sub-key's amount so its bounds are
                        // formatted as game currency below; without a sub-key it stays Currencies
                        // and the bounds are appended unformatted.
                        string subKey = GetProperty(StateSubKeyPropertyName);
                        if (subKey.Length > 0)
                        {
                            value = ((Currencies)value).GetValue(subKey);
                        }
                    }

                    // Integer bounds are divided by ValueModifier before display, e.g. "7" with a
                    // modifier of 2 shows as 3; float and double values and a missing state leave
                    // the raw strings. Parse failures in this getter are not caught.
                    if (value is int)
                    {
                        minValue = minValue.Length > 0 ? Formatter.Instance.Display(getScaledInt(minValue), "N0") : minValue;
                        maxValue = maxValue.Length > 0 ? Formatter.Instance.Display(getScaledInt(maxValue), "N0") : maxValue;
                        equalsValue = equalsValue.Length > 0 ? Formatter.Instance.Display(getScaledInt(equalsValue), "N0") : equalsValue;
                    }
                    else if (value is long)
                    {
                        minValue = minValue.Length > 0 ? Formatter.Instance.Display(getScaledLong(minValue), "N0") : minValue;
                        maxValue = maxValue.Length > 0 ? Formatter.Instance.Display(getScaledLong(maxValue), "N0") : maxValue;
                        equalsValue = equalsValue.Length > 0 ? Formatter.Instance.Display(getScaledLong(equalsValue), "N0") : equalsValue;
                    }
                    else if (value is decimal)
                    {
                        // Decimal and currency bounds are not scaled, only formatted as game
                        // currency.
                        minValue = minValue.Length > 0 ? Formatter.Instance.GameCurrency(decimal.Parse(minValue, CultureInfo.InvariantCulture)) : minValue;
                        maxValue = maxValue.Length > 0 ? Formatter.Instance.GameCurrency(decimal.Parse(maxValue, CultureInfo.InvariantCulture)) : maxValue;
                        equalsValue = equalsValue.Length > 0 ? Formatter.Instance.GameCurrency(decimal.Parse(equalsValue, CultureInfo.InvariantCulture)) : equalsValue;
                    }
                }

                // Now we need to add possible maximum value, minimum value and exact value arguments
                List<string> result = new List<string>(baseArguments);

                // Empty bounds are skipped rather than added as blank arguments.
                if (!String.IsNullOrEmpty(minValue))
                    result.Add(minValue);

                if (!String.IsNullOrEmpty(maxValue))
                    result.Add(maxValue);

                if (!String.IsNullOrEmpty(equalsValue))
                    result.Add(equalsValue);

                return result.ToArray();
            }
        }

        /// <summary>
        /// Last change computed by CheckValue, stored as an int.
        /// </summary>
        public override int ProgressValue { get { return _progress; } }

        /// <summary>
        /// Progress target: eq wins, then min, then max, else 0. Example: min "30" and max "100"
        /// give 30. Bounds are parsed as int only, so a fractional or out-of-range text makes the
        /// whole getter return 0.
        /// </summary>
        public override int ProgressMaximumValue
        {
            get
            {
                string minValue = GetProperty(MinValuePropertyName);
                string maxValue = GetProperty(MaxValuePropertyName);
                string equalsValue = GetProperty(EqualsValuePropertyName);

                int minimum, maximum, equalTo;
                try
                {
                    // int.MinValue and AllChildrenAchieved mark a bound as absent, as they do in
                    // CheckValue's int branch.
                    minimum = minValue.Length > 0 ? int.Parse(minValue, CultureInfo.InvariantCulture) : int.MinValue;
                    maximum = maxValue.Length > 0 ? int.Parse(maxValue, CultureInfo.InvariantCulture) :
                                   AllChildrenAchieved;
                    equalTo = equalsValue.Length > 0 ? int.Parse(equalsValue, CultureInfo.InvariantCulture) :
                                   AllChildrenAchieved;
                }
                catch
                {
                    return 0;
                }

                if (equalTo != AllChildrenAchieved)
                    return equalTo;

                if (minimum != int.MinValue)
                    return minimum;

                if (maximum != AllChildrenAchieved)
                    return maximum;

                return 0;
            }
        }

        int getInt(String intValue)
        {
            return int.Parse(intValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Used only for display; scaling by ValueModifier does not affect CheckValue.
        /// </summary>
        int getScaledInt(String intValue)
        {
            return Mathf.FloorToInt(getInt(intValue) / ValueModifier);
        }

        long getLong(String longValue)
        {
            return long.Parse(longValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Long counterpart of getScaledInt for display; the cast drops any fractional part.
        /// </summary>
        long getScaledLong(String longValue)
        {
            return (long)(getLong(longValue) / ValueModifier);
        }

        /// <summary>
        /// Computes the change since start of day for the value's runtime type, sets internal
        /// achievement from the bounds and stores the change as progress. Any exception, such as a
        /// malformed bound, a missing sub-key, an unsupported type or a start-of-day value of
        /// another type, is logged and leaves both the achieved state and _progress as they were,
        /// yet the progress event still fires.
        /// </summary>
        void CheckValue(object startOfDayValue, object newValue)
        {
            // Try to get min and max values, but assume the dependency is not
            // internally achieved if there is an error
            bool internalAchieved;

            string minValue = GetProperty(MinValuePropertyName);
            string maxValue = GetProperty(MaxValuePropertyName);
            string equalsValue = GetProperty(EqualsValuePropertyName);

            try
            {
                // A null value counts as not achieved and keeps the previous progress.
                if (newValue == null)
                {
                    internalAchieved = false;
                }
                else if (newValue is int)
                {
                    int value = (int)newValue;
                    // A null start-of-day value means the whole current value is counted as the
                    // day's change.
                    if (startOfDayValue != null)
                    {
                        value -= (int)startOfDayValue;
                    }
                    int min = minValue.Length > 0 ? int.Parse(minValue, CultureInfo.InvariantCulture) :
                                   int.MinValue;
                    int max = maxValue.Length > 0 ? int.Parse(maxValue, CultureInfo.InvariantCulture) :
                                   AllChildrenAchieved;
                    int equal = equalsValue.Length > 0 ? int.Parse(equalsValue, CultureInfo.InvariantCulture) :
                                   AllChildrenAchieved;
                    // An eq bound overrides min and max. Example: a change of 50 with eq "50" is
                    // achieved; with min "30" and max "40" it is not.
                    if (equal != AllChildrenAchieved)
                        internalAchieved = (value == equal);
                    else
                        internalAchieved = (value >= min) && (value <= max);
                    _progress = value;
                }
                else if (newValue is long)
                {
                    long value = (long)newValue;
                    if (startOfDayValue != null)
                    {
                        value -= (long)startOfDayValue;
                    }
                    long min = minValue.Length > 0 ? Int64.Parse(minValue, CultureInfo.InvariantCulture) : Int64.MinValue;
                    long max = maxValue.Length > 0 ? Int64.Parse(maxValue, CultureInfo.InvariantCulture) : Int64.MaxValue;
                    long equal = equalsValue.Length > 0 ? Int64.Parse(equalsValue, CultureInfo.InvariantCulture) : Int64.MaxValue;
                    // Int64.MaxValue marks eq as absent for long values.
                    if (equal != Int64.MaxValue)
                        internalAchieved = (value == equal);
                    else
                        internalAchieved = (value >= min) && (value <= max);
                    // Progress is an int, so long, float and double changes are converted and
                    // fractional parts are truncated toward zero; a long or decimal change outside
                    // the int range is held at its ends.
                    _progress = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, value));
                }
                else if (newValue is float)
                {
                    float value = (float)newValue;
                    if (startOfDayValue != null)
                    {
                        value -= (float)startOfDayValue;
                    }
                    float min = minValue.Length > 0 ? Single.Parse(minValue, CultureInfo.InvariantCulture) :
                                   Single.MinValue;
                    float max = maxValue.Length > 0 ? Single.Parse(maxValue, CultureInfo.InvariantCulture) :
                                   Single.MaxValue;
                    float equal = equalsValue.Length > 0 ? Single.Parse(equalsValue, CultureInfo.InvariantCulture) :
                                   Single.NaN;
                    // NaN marks eq as absent; a set eq is matched with Mathf.Approximately to
                    // allow float rounding.
                    if (!Single.IsNaN(equal))
                        internalAchieved = Mathf.Approximately(value, equal);
                    else
                        internalAchieved = (value >= min) && (value <= max);
                    _progress = (int)value;
                }
                else if (newValue is double)
                {
                    double value = (double)newValue;
                    if (startOfDayValue != null)
                    {
                        value -= (double)startOfDayValue;
                    }
                    double min = minValue.Length > 0 ? Double.Parse(minValue, CultureInfo.InvariantCulture) :
                                    Double.MinValue;
                    double max = maxValue.Length > 0 ? Double.Parse(maxValue, CultureInfo.InvariantCulture) :
                                    Double.MaxValue;
                    double equal = equalsValue.Length > 0 ? Double.Parse(equalsValue, CultureInfo.InvariantCulture) :
                                    Double.NaN;
                    // Subtracting the start-of-day value leaves rounding error, so eq is matched as
                    // in the float branch.
                    if (!Double.IsNaN(equal))
                        internalAchieved = Mathf.Approximately((float)value, (float)equal);
                    else
                        internalAchieved = (value >= min) && (value <= max);
                    _progress = (int)value;
                }
                else if (newValue is decimal)
                {
                    decimal value = (decimal)newValue;
                    if (startOfDayValue != null)
                    {
                        value -= (decimal)startOfDayValue;
                    }
                    decimal min = minValue.Length > 0 ? Decimal.Parse(minValue, CultureInfo.InvariantCulture) :
                                    Decimal.MinValue;
                    decimal max = maxValue.Length > 0 ? Decimal.Parse(maxValue, CultureInfo.InvariantCulture) :
                                    Decimal.MaxValue;
                    decimal equal = equalsValue.Length > 0 ? Decimal.Parse(equalsValue, CultureInfo.InvariantCulture) :
                                    decimalNaN;
                    // decimalNaN only marks eq as absent; a set eq matches within two of the
                    // smallest decimal steps.
                    if (equal != decimalNaN)
                        internalAchieved = Math.Abs(value - equal) <= 2 * decimalEpsilon;
                    else
                        internalAchieved = (value >= min) && (value <= max);
                    _progress = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, value));
                }
                else if (newValue is Currencies)
                {
                    String subKey = GetProperty(StateSubKeyPropertyName);
                    // Currencies holds several amounts, so the sub-key picks which one is
                    // compared; without it the check throws and is logged by the catch below.
                    if (subKey.Length == 0)
                        throw new InvalidOperationException("GameState property " + GetProperty(StateKeyPropertyName) + " is of type Currencies, but property 'sub-key' is missing.");
                    decimal value = ((Currencies)newValue).GetValue(subKey);
                    if (startOfDayValue != null)
                    {
                        value -= ((Currencies)startOfDayValue).GetValue(subKey);
                    }
                    decimal min = minValue.Length > 0 ? Decimal.Parse(minValue, CultureInfo.InvariantCulture) :
                                    Decimal.MinValue;
                    decimal max = maxValue.Length > 0 ? Decimal.Parse(maxValue, CultureInfo.InvariantCulture) :
                                    Decimal.MaxValue;
                    decimal equal = equalsValue.Length > 0 ? Decimal.Parse(equalsValue, CultureInfo.InvariantCulture) :
                                    Decimal.MaxValue;
                    // Here eq is compared exactly, and Decimal.MaxValue marks it absent.
                    if (equal != Decimal.MaxValue)
                        internalAchieved = value == equal;
                    else
                        internalAchieved = (value >= min) && (value <= max);
                    _progress = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, value));
                }
                else
                {
                    // Other types throw and end up in the catch, so the achieved state is not
                    // changed.
                    throw new InvalidOperationException("GameState property " + GetProperty(StateKeyPropertyName) + " is of an unsupported type: " + newValue.GetType());
                }

                // Reached only when a branch finished without throwing.
                SetInternallyAchieved(internalAchieved);
            }
            catch (Exception err)
            {
                Debug.LogWarning("Unable to check GameStateDependency " + Identifier + ": " + err.ToString());
            }

            // Fires even after a caught error, reporting the unchanged progress.
            FireProgressValueChangedEvent(_progress);
        }

        void BeginListening()
        {
            // We begin listening to the game state value for changes.
            if (!_listening)
            {
                // The flag guard prevents subscribing twice; if no state exists yet the flag stays
                // false so a later call can still subscribe.
                T state = GetState();
                if (state != null)
                {
                    state.ValueChangedEvent += StateValueChanged;
                    _listening = true;
                }
            }
        }

        void EndListening()
        {
            // We end listening to the game state value for changes.
            if (_listening)
            {
                T state = GetState();
                if (state != null)
                {
                    state.ValueChangedEvent -= StateValueChanged;
                }
                // The flag is cleared even when the state is gone, so the next BeginListening
                // subscribes afresh.
                _listening = false;
            }
        }

        void StateValueChanged(string key, object oldValue, object newValue)
        {
            // The event carries changes for every key of the state, so only this dependency's key
            // is checked, and the start-of-day value is re-read for each change.
            if (key == GetProperty(StateKeyPropertyName))
            {
                CheckValue(GetState().GetStartOfDayValue(key), newValue);
            }
        }

        /// <summary>
        /// True while StateValueChanged is attached to the state's ValueChangedEvent.
        /// </summary>
        bool _listening;

        int _progress;

        /// <summary>
        /// Marker for an unset eq in the decimal branch.
        /// </summary>
        static readonly decimal decimalNaN = 12345678900000000000000000000M;

        /// <summary>
        /// Smallest positive decimal step, used to build the eq tolerance.
        /// </summary>
        static readonly decimal decimalEpsilon = 0.0000000000000000000000000001M;
    }

    /// <summary>
    /// Dependency with creative start state values. This allows us to restart the contract and track progress during the day.
    /// </summary>
    public class DailyGameStateDependency : DailyAbstractStateDependency<CIGGameState>
    {
        /// <summary>
        /// Creates a new CIGGameState dependency.
        /// </summary>
        /// <param name="communicator">The communicator to receive commands when the dependency state changes.</param>
        /// <param name="identifier">The unique identifier for this dependency.</param> 
        /// <param name="persistentState">Persistent state for this dependency</param>
        /// <param name="properties">Properties defining the game state. These should include the game state value key, and optionally the minimum value, maximum value, and exact value.</param>
        public DailyGameStateDependency(string identifier, Dictionary<string, object> persistentState,
                                       Dictionary<string, string> properties, Communicator communicator)
            : base(identifier, persistentState, properties, communicator)
        {
        }

        /// <summary>
        /// Supplies the game state instance when available; the start, reset and title paths of the
        /// base check it for null before use.
        /// </summary>
        protected override CIGGameState GetState()
        {
            return CIGGameState.InstanceIfAvailable;
        }
    }

    /// <summary>
    /// Dependency with creative start state values. This allows us to restart the contract and track progress during the day.
    /// </summary>
    public class DailyGameStatsDependency : DailyAbstractStateDependency<CIGGameStats>
    {
        /// <summary>
        /// Creates a new CIGGameStats dependency.
        /// </summary>
        /// <param name="communicator">The communicator to receive commands when the dependency state changes.</param>
        /// <param name="identifier">The unique identifier for this dependency.</param> 
        /// <param name="persistentState">Persistent state for this dependency</param>
        /// <param name="properties">Properties defining the game state. These should include the game state value key, and optionally the minimum value, maximum value, and exact value.</param>
        public DailyGameStatsDependency(string identifier, Dictionary<string, object> persistentState,
                                       Dictionary<string, string> properties, Communicator communicator)
            : base(identifier, persistentState, properties, communicator)
        {

        }

        /// <summary>
        /// Supplies the game stats instance when available; the start, reset and title paths of the
        /// base check it for null before use.
        /// </summary>
        protected override CIGGameStats GetState()
        {
            return CIGGameStats.InstanceIfAvailable;
        }
    }
}
