using System.Collections.Generic;
using CIGEnums;
using IXBERO.Scheduling;
using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// Demolishes buildings one after the other: the first in the queue is Demolishing, the rest
    /// are WaitingForDemolishing. Each building's finish time follows on from the one before it, so
    /// the queue runs on while the game is closed and comes back in order from the saved times.
    /// </summary>
    public class Destroyer : MonoBehaviour
    {
        public IsometricGrid grid;

        private List<Building> _queue = new List<Building>();

        /// <summary>
        /// A building that stands and is not upgrading joins the queue; any other tile (a road)
        /// goes at once.
        /// </summary>
        public bool Demolish(GridTile tile)
        {
            Building building = tile.GetComponent<Building>();
            if (building == null)
            {
                Remove(tile);
                return true;
            }

            if (!building.CanDemolish)
            {
                return false;
            }

            double startTime = _queue.Count == 0 ? Timing.time : _queue[_queue.Count - 1].DemolishFinishTime;
            building.StartDemolish(_queue.Count > 0, startTime + building.demolishTime);
            _queue.Add(building);
            return true;
        }

        public bool Cancel(Building building)
        {
            int position = _queue.IndexOf(building);
            if (position < 0)
            {
                return false;
            }

            _queue.RemoveAt(position);
            building.CancelDemolish();

            MoveUp(position, position == 0 ? Timing.time : _queue[position - 1].DemolishFinishTime);
            return true;
        }

        /// <summary>
        /// The buildings from position on run one after the other from time.
        /// </summary>
        private void MoveUp(int position, double time)
        {
            for (int i = position; i < _queue.Count; i++)
            {
                _queue[i].StartDemolish(i > 0, time + _queue[i].demolishTime);
                time = _queue[i].DemolishFinishTime;
            }
        }

        public double GetTimeTillDestroyed(Building building)
        {
            return System.Math.Max(0, building.DemolishFinishTime - Timing.time);
        }

        private void Update()
        {
            while (_queue.Count > 0)
            {
                Building building = _queue[0];
                if (Timing.time < building.DemolishFinishTime)
                {
                    break;
                }

                _queue.RemoveAt(0);
                Remove(building.tile);
                MoveUp(0, building.DemolishFinishTime);
            }
        }

        private void Remove(GridTile tile)
        {
            grid.RemoveAtIndex(tile.Index, tile.CurrentSize, true);
            Destroy(tile.gameObject);
            foreach (GridTile neighbour in grid.GetNeighbourTiles(tile))
            {
                Builder.UpdateRoadSprite(neighbour);
            }
        }

        private void OnGridDeserialized()
        {
            _queue.Clear();
            foreach (GridTile tile in grid.Tiles)
            {
                Building building = tile.GetComponent<Building>();
                if (building != null && (building.state == BuildingState.Demolishing || building.state == BuildingState.WaitingForDemolishing))
                {
                    _queue.Add(building);
                }
            }
            _queue.Sort((a, b) => a.DemolishFinishTime.CompareTo(b.DemolishFinishTime));
        }
    }
}
