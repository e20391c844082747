/*
 * Places the object at a random local position and scale when it starts, within ranges set in the
 * editor. Each axis changes only when its flag is on. With maintainAspect, one random number from
 * the first enabled scale axis is shared by the other enabled scale axes. MinimizeX snaps only the
 * x position to its minimum.
 */
using UnityEngine;

namespace LanvoRix
{
    public class Randomizer : MonoBehaviour
    {
        public Vector3 minPosition = Vector3.zero;
        public Vector3 maxPosition = Vector3.zero;
        public bool randomizeX = true;
        public bool randomizeY = true;
        public bool randomizeZ = true;

        public Vector3 minScale = Vector3.one;
        public Vector3 maxScale = Vector3.one;
        public bool randomizeScaleX = true;
        public bool randomizeScaleY = true;
        public bool randomizeScaleZ = true;
        public bool maintainAspect = true;

        /// <summary>
        /// Use this for initialization
        /// </summary>
        void Start()
        {
            Randomize();
        }

        /// <summary>
        /// Randomize position and scale based on flags and settings in the editor
        /// </summary>
        public void Randomize()
        {
            //Randomize Position
            Vector3 position = transform.localPosition;

            if (randomizeX)
            {
                // Random.value lies in [0,1], so x lands between minPosition.x and maxPosition.x;
                // for example, min 2, max 6 and value 0.25 give 3. With the default zero ranges,
                // the axis is set to 0.
                position.x = minPosition.x + (maxPosition.x - minPosition.x) * Random.value;
            }

            if (randomizeY)
            {
                position.y = minPosition.y + (maxPosition.y - minPosition.y) * Random.value;
            }

            if (randomizeZ)
            {
                position.z = minPosition.z + (maxPosition.z - minPosition.z) * Random.value;
            }

            // The position is a struct copy, so the changes apply only once it is written back.
            transform.localPosition = position;

            // Randomize Scale
            Vector3 scale = transform.localScale;

            // Holds the shared value under maintainAspect, drawn by the first enabled axis before
            // any other axis reads it.
            float randomNumber = 0;

            if (randomizeScaleX)
            {
                if (maintainAspect)
                {
                    // Drawn from the x range, and reused as-is by y and z.
                    randomNumber = minScale.x + (maxScale.x - minScale.x) * Random.value;

                    scale.x = randomNumber;
                }
                else
                {
                    scale.x = minScale.x + (maxScale.x - minScale.x) * Random.value;
                }
            }

            if (randomizeScaleY)
            {
                if (maintainAspect)
                {
                    // y draws its own value only when x is off; otherwise it copies x's value,
                    // ignoring y's range.
                    if (!randomizeScaleX)
                    {
                        randomNumber = minScale.y + (maxScale.y - minScale.y) * Random.value;
                    }

                    scale.y = randomNumber;
                }
                else
                {
                    scale.y = minScale.y + (maxScale.y - minScale.y) * Random.value;
                }
            }

            if (randomizeScaleZ)
            {
                if (maintainAspect)
                {
                    // z draws only if neither x nor y did; with x off and y on, z takes the value
                    // drawn from y's range.
                    if (!randomizeScaleX && !randomizeScaleY)
                    {
                        randomNumber = minScale.z + (maxScale.z - minScale.z) * Random.value;
                    }

                    scale.z = randomNumber;
                }
                else
                {
                    scale.z = minScale.z + (maxScale.z - minScale.z) * Random.value;
                }
            }

            transform.localScale = scale;
        }

        /// <summary>
        /// Set to minimum X position
        /// </summary>
        public void MinimizeX()
        {
            // Does nothing when x randomization is off.
            if (randomizeX)
            {
                // Set Position
                Vector3 position = transform.localPosition;

                position.x = minPosition.x;

                transform.localPosition = position;
            }
        }
    }
}
