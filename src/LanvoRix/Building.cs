using System;
using System.Collections.Generic;
using CIGEnums;
using IXBERO.Core;
using IXBERO.Scheduling;
using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// A tile with a life on the game clock (Timing.time): it is under construction from the moment
    /// it wakes, stands, and is demolished through the island's Destroyer.
    /// </summary>
    [RequireComponent(typeof(GridTile))]
    public class Building : MonoBehaviour
    {
        public float constructionTime = 10f;
        public float demolishTime = 10f;
        public bool movable = true;

        public event Action<double> ConstructionCompletedEvent;

        private double _constructionFinishTime;
        private double _demolishFinishTime;
        private GridTile _tile;

        public BuildingState state { get; protected set; }

        public GridTile tile
        {
            get
            {
                if (_tile == null)
                {
                    _tile = GetComponent<GridTile>();
                }
                return _tile;
            }
        }

        public string LocalName
        {
            get { return name; }
        }

        public double ConstructionTimeLeft
        {
            get { return Math.Max(0, _constructionFinishTime - Timing.time); }
        }

        /// <summary>
        /// Only this building's own part: while it waits in the queue, the whole demolishTime.
        /// </summary>
        public double DemolishTimeLeft
        {
            get { return Math.Max(0, Math.Min(demolishTime, _demolishFinishTime - Timing.time)); }
        }

        public double DemolishFinishTime
        {
            get { return _demolishFinishTime; }
        }

        /// <summary>
        /// Whether the Destroyer takes the building into its queue: it stands.
        /// </summary>
        public virtual bool CanDemolish
        {
            get { return state == BuildingState.Normal; }
        }

        protected virtual void Awake()
        {
            state = BuildingState.Constructing;
            _constructionFinishTime = Timing.time + constructionTime;
        }

        /// <summary>
        /// Placed on the grid by now: its overlay shows the step that runs.
        /// </summary>
        protected virtual void Start()
        {
            SendMessage("UpdateOverlay", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// A tap on the building goes to the building menu. It is not the "OnClick" message: the
        /// menu options the building's object carries take that one.
        /// </summary>
        private void OnTap()
        {
            if (ContextMenuClickManager.IsAvailable)
            {
                ContextMenuClickManager.Instance.OnBuildingClicked(gameObject);
            }
        }

        protected virtual void Update()
        {
            if (state == BuildingState.Constructing && Timing.time >= _constructionFinishTime)
            {
                state = BuildingState.Normal;
                OnConstructionCompleted();
                if (ConstructionCompletedEvent != null)
                {
                    ConstructionCompletedEvent(_constructionFinishTime);
                }
                SendMessage("UpdateOverlay", SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Set by the Destroyer: the building waits in its queue or is being demolished, and is gone
        /// at finishTime. Entering the queue is the start of the demolish.
        /// </summary>
        public void StartDemolish(bool waiting, double finishTime)
        {
            bool starting = state != BuildingState.Demolishing && state != BuildingState.WaitingForDemolishing;
            state = waiting ? BuildingState.WaitingForDemolishing : BuildingState.Demolishing;
            _demolishFinishTime = finishTime;
            if (starting)
            {
                OnDemolishStarted();
                SendMessage("UpdateOverlay", SendMessageOptions.DontRequireReceiver);
            }
        }

        public void CancelDemolish()
        {
            state = BuildingState.Normal;
            OnDemolishCancelled();
            SendMessage("UpdateOverlay", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// The speed-up: a running construction or demolish is done now and completes on the next
        /// Update.
        /// </summary>
        public virtual void FinishNow()
        {
            if (state == BuildingState.Constructing)
            {
                _constructionFinishTime = Timing.time;
            }
            else if (state == BuildingState.Demolishing)
            {
                _demolishFinishTime = Timing.time;
            }
        }

        public Bounds RendererBounds()
        {
            Bounds bounds = new Bounds(transform.position, Vector3.zero);
            bool first = true;
            foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
            {
                if (first)
                {
                    bounds = renderer.bounds;
                    first = false;
                }
                bounds.Encapsulate(renderer.bounds);
            }
            return bounds;
        }

        protected virtual void OnConstructionCompleted()
        {
        }

        protected virtual void OnDemolishStarted()
        {
        }

        protected virtual void OnDemolishCancelled()
        {
        }

        protected virtual void OnSerialize(Dictionary<string, object> values)
        {
            values["state"] = state.ToString();
            values["constructionFinishTime"] = _constructionFinishTime;
            values["demolishFinishTime"] = _demolishFinishTime;
        }

        protected virtual void OnDeserialize(Dictionary<string, object> values)
        {
            state = (BuildingState)Enum.Parse(typeof(BuildingState), (string)values.Get("state", state.ToString()));
            _constructionFinishTime = (double)values.Get("constructionFinishTime", _constructionFinishTime);
            _demolishFinishTime = (double)values.Get("demolishFinishTime", _demolishFinishTime);
        }
    }
}
