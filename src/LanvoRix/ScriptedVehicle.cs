/*
 * A vehicle that drives a fixed list of directions out, waits, then drives the same steps back
 * inverted and settles facing idleDirection. Launch starts a run from the first step. Each
 * FindDirection call advances a small state machine by at most one step and sets the target cell
 * for that step. IsIdle reports whether the round trip has finished.
 */
namespace LanvoRix
{
    public class ScriptedVehicle : PCIS.Vehicle
    {
        public PCIS.Direction idleDirection;
        public PCIS.Direction[] path;
        public double waitTime = 5;

        protected enum State { Idle, MovingForwards, Waiting, MovingBackwards };

        protected int _index = 0;
        protected State _state = State.Idle;
        protected double _waitUntil;

        protected override void FindDirection(bool dontTurnBack)
        {
            // -1 means no move this call, so the target stays at the current location.
            PCIS.Direction direction = (PCIS.Direction)(-1);

            switch (_state)
            {
                case State.Idle:
                    SetDirection(idleDirection);
                    break;

                case State.MovingForwards:
                    direction = path[_index++];
                    // The wait starts as soon as the last step is issued, not when the vehicle
                    // reaches that cell.
                    if (_index == path.Length)
                    {
                        _state = State.Waiting;
                        _waitUntil = IXBERO.Scheduling.Timing.UtcNow + waitTime;
                    }
                    break;

                case State.Waiting:
                    // The state only changes here, so the first step back is issued on the next
                    // call.
                    if (IXBERO.Scheduling.Timing.UtcNow > _waitUntil)
                    {
                        _state = State.MovingBackwards;
                    }
                    break;

                case State.MovingBackwards:
                    if (_index == 0)
                    {
                        _state = State.Idle;
                        SetDirection(idleDirection);
                    }
                    else
                    {
                        // Steps are replayed last to first, each inverted: a path of NE then SE
                        // returns as the inverse of SE and then the inverse of NE.
                        direction = PCIS.DirectionHelper.InvertDirection(path[--_index]);
                    }
                    break;
            }

            _stuck = false;

            // The target is the centre of the adjacent cell: the floor of the current location,
            // moved one step, plus 0.5 on each axis.
            GridIndex index = new GridIndex(UnityEngine.Mathf.FloorToInt(_location.u), UnityEngine.Mathf.FloorToInt(_location.v));
            if ((int)direction >= 0)
            {
                index = PCIS.DirectionHelper.ApplyDirection(index, direction);
                _targetLocation = new GridPoint(index);
                _targetLocation.u += 0.5f;
                _targetLocation.v += 0.5f;
                SetDirection(direction);
            }
            else
            {
                _targetLocation = CurrentLocation;
            }
        }

        public void Launch()
        {
            _state = State.MovingForwards;
            _index = 0;
        }

        public bool IsIdle()
        {
            return _state == State.Idle;
        }
    }
}
