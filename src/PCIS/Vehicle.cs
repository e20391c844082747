using System.Collections.Generic;
using LanvoRix;
using UnityEngine;

namespace PCIS
{
    /// <summary>
    /// Drives from cell centre to cell centre over the roads of its type on the grid it is a child
    /// of, and picks the next step with FindDirection each time it reaches its target.
    /// </summary>
    public class Vehicle : MonoBehaviour
    {
        public RoadType roadType = RoadType.Road;
        /// <summary>
        /// Cells per second.
        /// </summary>
        public float speed = 1f;

        protected IsometricGrid _grid;
        protected GridPoint _location;
        protected GridPoint _targetLocation;
        protected Direction _direction = (Direction)(-1);
        protected bool _stuck;

        /// <summary>
        /// False while it found no road on to drive.
        /// </summary>
        public bool IsDriving
        {
            get { return !_stuck; }
        }

        public GridPoint CurrentLocation
        {
            get { return _location; }
            set
            {
                _location = value;
                _targetLocation = value;
            }
        }

        protected virtual void Start()
        {
            _grid = GetComponentInParent<IsometricGrid>();
        }

        protected virtual void Update()
        {
            float step = speed * Time.deltaTime;
            if (_location.DistanceTo(_targetLocation) <= step)
            {
                _location = _targetLocation;
                // A vehicle that found no way on last time may turn back now.
                FindDirection(!_stuck);
            }
            else
            {
                _location = _location + (_targetLocation - _location).normalized.times(step);
            }

            if (_grid != null)
            {
                Vector3 position = _grid.GetPositionForGridPoint(_location);
                position.z = _grid.GetZForGridPoint(_location);
                transform.localPosition = position;
            }
        }

        protected void SetDirection(Direction direction)
        {
            _direction = direction;
        }

        /// <summary>
        /// Picks at random one of the neighbouring roads of this vehicle's type that both cells let
        /// it drive to, and not the way back when dontTurnBack is set. With none, it stays put and
        /// is stuck.
        /// </summary>
        protected virtual void FindDirection(bool dontTurnBack)
        {
            GridIndex index = new GridIndex(Mathf.FloorToInt(_location.u), Mathf.FloorToInt(_location.v));
            Road current = _grid == null ? null : Road.GetRoadOfTypeAt(_grid, index, (int)roadType, true);
            List<Direction> options = new List<Direction>();

            for (int i = 0; i < 4 && current != null; i++)
            {
                Direction direction = (Direction)i;
                if (dontTurnBack && (int)_direction >= 0 && direction == DirectionHelper.InvertDirection(_direction))
                {
                    continue;
                }

                Road next = Road.GetRoadOfTypeAt(_grid, DirectionHelper.ApplyDirection(index, direction), (int)roadType, true);
                if (next != null && next.IsAccessableFrom(direction, roadType) && current.IsAccessableFrom(direction, roadType))
                {
                    options.Add(direction);
                }
            }

            _stuck = options.Count == 0;
            if (_stuck)
            {
                _targetLocation = _location;
                return;
            }

            Direction chosen = options[Random.Range(0, options.Count)];
            _targetLocation = new GridPoint(DirectionHelper.ApplyDirection(index, chosen));
            _targetLocation.u += 0.5f;
            _targetLocation.v += 0.5f;
            SetDirection(chosen);
        }
    }
}
