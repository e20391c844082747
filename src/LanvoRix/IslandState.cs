/*
 * Keeps a dictionary of named values for a component in the game-lifecycle Storage root under
 * StorageKey. The dictionary is loaded or created on Awake, on the first read or on the first
 * write. When it is created fresh, OnNewGameState runs while isNewGameState is set, so subclasses
 * can seed values through SetValue without raising ValueChanged. After that, SetValue raises
 * ValueChanged only when the new value differs from the old one.
 */
using System.Collections.Generic;
using UnityEngine;
using IXBERO.Core;
using IXBERO.Storage;

namespace LanvoRix
{
	public class IslandState : MonoBehaviour
	{
		public delegate void ValueChangedHandler(string key, object oldValue, object newValue);
		public event ValueChangedHandler ValueChanged;

		public string StorageKey;
		protected Dictionary<string, object> values;
		protected bool isNewGameState;

		protected virtual void Awake()
		{
			if (this.values == null)
			{
				this.LoadState();
			}
		}

		protected virtual void Start()
		{
		}
		
		protected virtual void OnDestroy()
		{
			this.ValueChanged = null;
		}

		public static IslandState ParentOf(Component comp)
		{
			return comp.GetComponentInParent<IslandState>();
		}

		public virtual T GetValue<T>(string key, T defaultValue)
		{
			if (this.values == null)
			{
				this.LoadState();
			}

			object v;
			if (!this.values.TryGetValue(key, out v))
			{
				return defaultValue;
			}

			// The type test does not convert, so asking for a float when an int is stored returns
			// defaultValue.
			if (v is T)
			{
				return (T)v;
			}
			else
			{
				return defaultValue;
			}
		}

		public virtual void SetValue(string key, object value)
		{
			if (this.isNewGameState)
			{
				this.values[key] = value;
				return;
			}

			if (this.values == null)
			{
				this.LoadState();
			}

			object oldValue;
			if (!this.values.TryGetValue(key, out oldValue))
			{
				oldValue = null;
			}

			// A missing key counts as null here, so setting null on a missing key stores nothing
			// and raises no event.
			if (!Equals(oldValue, value))
			{
				this.values[key] = value;
				this.OnValueChanged(key, oldValue, value);
			}
		}

		protected virtual void LoadState()
		{
			Storage storage = Storage.Get(StorageLifecycle.Game);
			if (storage.Root.ContainsKey(this.StorageKey))
			{
				// The cast keeps the dictionary object held by the storage root, so later writes
				// to values change what storage holds.
				this.values = (Dictionary<string, object>)storage.Root[this.StorageKey];
			}
			else
			{
				this.values = new Dictionary<string, object>();
				// The new dictionary is registered before OnNewGameState runs, so any seeded
				// values land in storage too.
				storage.Root[this.StorageKey] = this.values;
				this.isNewGameState = true;
				this.OnNewGameState();
				this.isNewGameState = false;
			}
		}

		protected virtual void OnValueChanged(string key, object oldValue, object newValue)
		{
			if (this.ValueChanged != null)
			{
				this.ValueChanged(key, oldValue, newValue);
			}
		}

		protected virtual void OnNewGameState()
		{
		}
	}
}
