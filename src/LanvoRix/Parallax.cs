/*
 * Moves the object each LateUpdate by a fraction of the island camera's position, relative to a
 * rest position. A speed of 1 pins the object to its rest position, and a speed of 0 makes it
 * follow the camera fully. pivot picks which point of the view and of the island the movement is
 * anchored to.
 */
using UnityEngine;

namespace LanvoRix
{
    public class Parallax : MonoBehaviour
    {
        public Vector2 speed = new Vector2(1.0f, 1.0f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public IsometricIsland island;

        private Vector3 _defaultPosition = Vector3.zero;
        /// <summary>
        /// Lets a defaultPosition assigned before Start survive instead of being replaced by the
        /// transform position.
        /// </summary>
        private bool defaultPositionSet = false;

        void Start()
        {
            if (!defaultPositionSet)
            {
                defaultPosition = this.transform.position;
            }
        }

        public Vector3 defaultPosition
        {
            get
            {
                return _defaultPosition;
            }

            set
            {
                _defaultPosition = value;
                defaultPositionSet = true;
            }
        }

        void LateUpdate()
        {
            Camera camera = island.islandCamera;
            Bounds worldBounds = island.islandWorldBounds;

            Vector2 viewSize;
            // Half the view height, clamped to half the island height; the width follows from the
            // aspect ratio.
            viewSize.y = camera.orthographicSize;
            if (viewSize.y > worldBounds.extents.y)
            {
                viewSize.y = worldBounds.extents.y;
            }
            viewSize.x = viewSize.y * camera.aspect;

            Vector3 cameraPos = camera.transform.position;
            // A pivot of 0.5 uses the camera centre, and 0 or 1 moves the point to the view's left
            // or right edge. For example, pivot.x 1 with a viewSize.x of 5 adds 5.
            cameraPos.x += (pivot.x - 0.5f) * 2.0f * viewSize.x;
            cameraPos.y += (pivot.y - 0.5f) * 2.0f * viewSize.y;

            Vector2 pivotOffset;
            pivotOffset.x = (_defaultPosition.x - pivot.x * worldBounds.extents.x * 2.0f) * (1.0f - speed.x);
            pivotOffset.y = (_defaultPosition.y - pivot.y * worldBounds.extents.y * 2.0f) * (1.0f - speed.y);

            Vector3 pos;
            // With speed.x 0.5, a default x of 10, a camera x of 14, pivot 0.5 and island extents
            // of 10, pivotOffset is 0 and x becomes 10 + 4 * 0.5 = 12.
            pos.x = _defaultPosition.x + (cameraPos.x - _defaultPosition.x) * (1.0f - speed.x) + pivotOffset.x;
            pos.y = _defaultPosition.y + (cameraPos.y - _defaultPosition.y) * (1.0f - speed.y) + pivotOffset.y;
            pos.z = _defaultPosition.z;
            this.transform.position = pos;
        }
    }
}
