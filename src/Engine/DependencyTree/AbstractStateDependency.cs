/*
 * Decides whether one value in a state object satisfies a configured "eq" value or an inclusive
 * "min"/"max" range, and marks the dependency achieved or not. OnStart and OnReset read the
 * current value through GetState and the "key" property and pass it to CheckValue; OnStart then
 * subscribes to the state's ValueChangedEvent, and StateValueChanged forwards only changes to that
 * key. CheckValue picks a comparison by the value's runtime type, parses the bounds in the
 * invariant culture, records an int progress value and fires the progress event. TitleArguments
 * and ProgressMaximumValue read the same three properties for display.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LanvoRix;
using System.Globalization;

namespace Engine.DependencyTree {
    public abstract class AbstractStateDependency<T> : Dependency where T : AbstractState<T> {
        public const string StateKeyPropertyName		= "key";
        public const string StateSubKeyPropertyName     = "sub-key";
        public const string MinValuePropertyName 		= "min";
        public const string MaxValuePropertyName 		= "max";
        public const string EqualsValuePropertyName		= "eq";
        /// <summary>
        /// True only after a handler was really added to a non-null state, so repeated
        /// BeginListening calls never subscribe twice.
        /// </summary>
        private bool _listening;
        /// <summary>
        /// Last value seen by CheckValue, cut to int; stays 0 until a non-null value of a supported
        /// type is checked.
        /// </summary>
        private int _progress;

        /// <summary>
        /// May return null; every caller here checks for that and treats it as not achieved or as
        /// nothing to listen to.
        /// </summary>
        protected abstract T GetState();

        public AbstractStateDependency(string identifier, Dictionary<string, object> persistentState, Dictionary<string, string> properties, DependencyTree.Communicator communicator)
            : base(identifier, persistentState, properties, communicator)
        {
            _listening = false;
            // Starts unachieved until OnStart reads the real value.
            SetInternallyAchieved(false);
        }

        public override void OnStart()
        {
            base.OnStart();

            // The value is checked before subscribing, so the dependency has a correct state even
            // if no change event ever arrives.
            T state = GetState();
            if(state != null) {
                object initialValue = state.GetValue(GetProperty(StateKeyPropertyName));
                CheckValue(initialValue);
            } else {
                SetInternallyAchieved(false);
            }

            // Only OnStart calls this, so a state that is null at this point is not subscribed to
            // later by this class.
            BeginListening();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            EndListening();
        }

        /// <summary>
        /// Re-evaluates the current value but keeps the subscription made in OnStart rather than
        /// subscribing again.
        /// </summary>
        protected override void OnReset()
        {
            base.OnReset();

            T state = GetState();
            if(state != null) {
                object initialValue = state.GetValue(GetProperty(StateKeyPropertyName));
                CheckValue(initialValue);
            } else {
                SetInternallyAchieved(false);
            }
        }

        /// <summary>
        /// Decimal has no NaN, so this value serves only as the decimal branch's marker for an
        /// absent "eq".
        /// </summary>
        const decimal decimalNaN = 12345678900000000000000000000m;
        /// <summary>
        /// The smallest positive decimal; the decimal branch accepts a difference of up to twice
        /// this, 2e-28.
        /// </summary>
        const decimal decimalEpsilon = 0.0000000000000000000000000001m;

        /// <summary>
        /// Base arguments followed by min, max and eq in that order, each left out when empty. For
        /// int and long states the numbers are divided by ValueModifier and shown with "N0"; for
        /// other types the raw strings are used.
        /// </summary>
        public override string[] TitleArguments {
            get {
                String[] baseArgs = base.TitleArguments;

                String min = GetProperty(MinValuePropertyName);
                String max = GetProperty(MaxValuePropertyName);
                String equals = GetProperty(EqualsValuePropertyName);

                T state = GetState();
                if(state != null) {
                    object stateValue = state.GetValue(GetProperty(StateKeyPropertyName));
                    if(stateValue is int) {
                        // If ValueModifier were 2, min "5" would show as 2 after flooring 2.5. A
                        // non-numeric string throws FormatException out of this getter, since
                        // nothing here catches it.
                        min 	  = min.Length        > 0 ? Formatter.Instance.Display(getScaledInt(min)       , "N0") : min    ;
                        max       = max.Length        > 0 ? Formatter.Instance.Display(getScaledInt(max)       , "N0") : max    ;
                        equals    = equals.Length     > 0 ? Formatter.Instance.Display(getScaledInt(equals)    , "N0") : equals ;
                    } else if (stateValue is long) {
                        min 	  = min.Length        > 0 ? Formatter.Instance.Display(getScaledLong(min)      , "N0") : min    ;
                        max       = max.Length        > 0 ? Formatter.Instance.Display(getScaledLong(max)      , "N0") : max    ;
                        equals    = equals.Length     > 0 ? Formatter.Instance.Display(getScaledLong(equals)   , "N0") : equals ;
                    }
                }

                List<String> list   = new List<string>(baseArgs);
                if(!String.IsNullOrEmpty(min)) {
                    list.Add(min);
                }
                if(!String.IsNullOrEmpty(max)) {
                    list.Add(max);
                }
                if(!String.IsNullOrEmpty(equals)) {
                    list.Add(equals);
                }
				return list.ToArray();
            }
        }

        /// <summary>
        /// Reports whatever CheckValue last stored; it is not recomputed on read.
        /// </summary>
        public override int ProgressValue {
            get {
                return _progress;
            }
        }

        /// <summary>
        /// Chooses eq first, then min, then max, else 0, always parsed as int whatever the state
        /// type. With eq empty, min "10" and max "20", equalsInt holds the AllChildrenAchieved
        /// marker and minInt is 10, so 10 is returned.
        /// </summary>
        public override int ProgressMaximumValue {
            get {
                String min    = GetProperty(MinValuePropertyName);
                String max    = GetProperty(MaxValuePropertyName);
                String equals = GetProperty(EqualsValuePropertyName);

                int minInt;
                int maxInt;
                int equalsInt;

                try {
                    minInt    = min.Length    > 0 ? getInt(min)    : int.MinValue;
                    maxInt    = max.Length    > 0 ? getInt(max)    : AllChildrenAchieved;
                    equalsInt = equals.Length > 0 ? getInt(equals) : AllChildrenAchieved;
                } catch {
                    // A value int.Parse rejects, such as "2.5" or one past the int range, makes
                    // the maximum 0.
                    return 0;
                }

                if(equalsInt != AllChildrenAchieved) {
                    return equalsInt;
                } else if(minInt != int.MinValue) {
                    return minInt;
                } else if(maxInt != AllChildrenAchieved) {
                    return maxInt;
                } else {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Invariant culture so "1.5" or "1000" parse the same on any device locale.
        /// </summary>
        private int getInt(String intValue)
        {
            return int.Parse(intValue, CultureInfo.InvariantCulture);
        }
        private int getScaledInt(String intValue)
        {
            return Mathf.FloorToInt(getInt(intValue) / ValueModifier);
        }
        private long getLong(String longValue)
        {
            return long.Parse(longValue, CultureInfo.InvariantCulture);
        }
        private long getScaledLong(String longValue)
        {
            // The cast truncates toward zero, unlike the flooring in getScaledInt.
            return (long) (getLong(longValue) / ValueModifier);
        }
        private float getFloat(string floatValue)
        {
            return float.Parse(floatValue, CultureInfo.InvariantCulture);
        }
        private double getDouble(string doubleValue)
        {
            return double.Parse(doubleValue, CultureInfo.InvariantCulture);
        }
        private decimal getDecimal(string decimalValue)
        {
            return decimal.Parse(decimalValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Every branch parses bounds fresh from the properties, so property changes take effect on
        /// the next check. An absent bound is replaced by a marker value, and a present "eq" always
        /// wins over the range.
        /// </summary>
        private void CheckValue(object newValue)
        {
            bool newAchieved;

            String min    = GetProperty(MinValuePropertyName);
            String max    = GetProperty(MaxValuePropertyName);
            String equals = GetProperty(EqualsValuePropertyName);

            try {
                if(newValue == null) {
                    // A null value is unachieved and leaves _progress as it was.
                    newAchieved = false;
                } else if(newValue is int) {
                    // Absent max and eq both take the AllChildrenAchieved marker; absent min takes
                    // int.MinValue so every value passes the lower bound.
                    int minInt    = min.Length    > 0 ? getInt(min)    : int.MinValue;
                    int maxInt    = max.Length    > 0 ? getInt(max)    : AllChildrenAchieved;
                    int equalsInt = equals.Length > 0 ? getInt(equals) : AllChildrenAchieved;

                    if(equalsInt != AllChildrenAchieved) {
                        newAchieved = (int) newValue == equalsInt;
                    } else {
                        // Inclusive range: with min "5" and value 5 the lower test passes.
                        newAchieved = (int) newValue >= minInt && (int) newValue <= maxInt;
                    }
                    _progress = (int) newValue;
                } else if(newValue is long) {
                    long minInt    = min.Length    > 0 ? getLong(min)    : long.MinValue;
                    long maxInt    = max.Length    > 0 ? getLong(max)    : long.MaxValue;
                    // long.MaxValue marks an absent eq, so an "eq" of exactly that number is read
                    // as absent and the range is used instead.
                    long equalsInt = equals.Length > 0 ? getLong(equals) : long.MaxValue;

                    if(equalsInt != long.MaxValue) {
                        newAchieved = (long) newValue == equalsInt;
                    } else {
                        // With min "5", no max and value 7: 7 >= 5 and 7 <= long.MaxValue, so
                        // achieved.
                        newAchieved = (long) newValue >= minInt && (long) newValue <= maxInt;
                    }
                    // Values outside the int range are held at its ends: 3,000,000,000 gives
                    // int.MaxValue.
                    _progress = (int) Math.Max(int.MinValue, Math.Min(int.MaxValue, (long) newValue));
                } else if(newValue is float) {
                    float minFloat    = min.Length    > 0 ? getFloat(min)    : float.MinValue;
                    float maxFloat    = max.Length    > 0 ? getFloat(max)    : float.MaxValue;
                    float equalsFloat = equals.Length > 0 ? getFloat(equals) : float.NaN;

                    if(!float.IsNaN(equalsFloat)) {
                        // Mathf.Approximately uses a tolerance scaled to the magnitudes, so nearly
                        // equal floats count as a match.
                        newAchieved = Mathf.Approximately((float) newValue, equalsFloat);
                    } else {
                        newAchieved = (float) newValue >= minFloat && (float) newValue <= maxFloat;
                    }
                    // Truncates toward zero: 2.9 gives 2.
                    _progress = (int) ((float) newValue);
                } else if(newValue is double) {
                    double minFloat    = min.Length    > 0 ? getDouble(min)    : double.MinValue;
                    double maxFloat    = max.Length    > 0 ? getDouble(max)    : double.MaxValue;
                    double equalsFloat = equals.Length > 0 ? getDouble(equals) : double.NaN;

                    if(!double.IsNaN(equalsFloat)) {
                        // double.Epsilon is the smallest positive double, so this accepts only
                        // differences of at most two of those steps.
                        newAchieved = Math.Abs((double) newValue - equalsFloat) <= double.Epsilon * 2;
                    } else {
                        newAchieved = (double) newValue >= minFloat && (double) newValue <= maxFloat;
                    }
                    _progress = (int) ((double) newValue);
                } else if(newValue is decimal) {
                    decimal minFloat    = min.Length    > 0 ? getDecimal(min)    : decimal.MinValue;
                    decimal maxFloat    = max.Length    > 0 ? getDecimal(max)    : decimal.MaxValue;
                    decimal equalsFloat = equals.Length > 0 ? getDecimal(equals) : decimalNaN;
                    if(equalsFloat != decimalNaN) {
                        newAchieved = Math.Abs((decimal) newValue - equalsFloat) <= decimalEpsilon * 2;
                    } else {
                        newAchieved = (decimal) newValue >= minFloat && (decimal) newValue <= maxFloat;
                    }
                    // Held in the int range, as the long branch does; a plain conversion would
                    // throw before the achievement is set. The Currencies branch does the same.
                    _progress = (int) Math.Max(int.MinValue, Math.Min(int.MaxValue, (decimal) newValue));
                } else if(newValue is bool) {
                    // bool.Parse takes "true" or "false" in any case; an empty or other "eq"
                    // throws FormatException, which the catch below logs, leaving achievement
                    // unchanged.
                    bool eq 	= bool.Parse(equals);
                    newAchieved = (bool) newValue == eq;
                    _progress 	= (bool) newValue ? 1 : 0;
                } else if(newValue is Currencies) {
                    // Get the sub-key to load the currency from the Currencies data structure
                    string subKey = GetProperty(StateSubKeyPropertyName);
                    if(subKey.Length == 0) {
                        // Thrown here and logged by the catch below, so the dependency keeps its
                        // previous achievement.
                        throw new System.InvalidOperationException("GameState property "+GetProperty(StateKeyPropertyName)+" is of type Currencies, but property 'sub-key' is missing.");
                    }
                    decimal currency = ((Currencies) newValue).GetValue(subKey);
                    decimal minFloat    = min.Length    > 0 ? getDecimal(min)    : decimal.MinValue;
                    decimal maxFloat    = max.Length    > 0 ? getDecimal(max)    : decimal.MaxValue;
                    // decimal.MaxValue marks an absent eq here, and a present eq must match
                    // exactly, with no tolerance.
                    decimal equalsFloat = equals.Length > 0 ? getDecimal(equals) : decimal.MaxValue;

                    if(equalsFloat != decimal.MaxValue) {
                        newAchieved = currency == equalsFloat;
                    } else {
                        newAchieved = currency >= minFloat && currency <= maxFloat;
                    }
                    _progress = (int) Math.Max(int.MinValue, Math.Min(int.MaxValue, currency));
                } else {
                    // Caught below like any other failure, so an unsupported type only produces a
                    // warning.
                    throw new System.InvalidOperationException("GameState property "+GetProperty(StateKeyPropertyName)+" is of an unsupported type: "+newValue.GetType());
                }

                // Reached only when no step threw, so any parse or type failure keeps the earlier
                // achievement.
                SetInternallyAchieved(newAchieved);
            } catch(Exception e) {
                // Logged, not rethrown, so a bad configuration doesn't propagate out of OnStart,
                // OnReset or the state's event.
                Debug.LogWarning("Unable to check GameStateDependency "+Identifier+": "+e);
            }
            // Fires even after a null value or a failure, then repeating the previous progress.
            FireProgressValueChangedEvent(_progress);
        }

        private void BeginListening()
        {
            if(!_listening) {
                T state = GetState();
                if(state != null) {
                    state.ValueChangedEvent += StateValueChanged;
                    _listening = true;
                }
            }
        }

        private void EndListening()
        {
            if(_listening) {
                T state = GetState();
                if(state != null) {
                    // When the state is null now, no handler is removed, but the flag is still
                    // cleared.
                    state.ValueChangedEvent -= StateValueChanged;
                }
                _listening = false;
            }
        }

        private void StateValueChanged(string key, object oldValue, object newValue)
        {
            // The state raises one event for every key, so changes to other keys are ignored here.
            if(key == GetProperty(StateKeyPropertyName)) {
                CheckValue(newValue);
            }
        }
    }
}
