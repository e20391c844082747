/*
 * Spawns particles from prefabs inside a box given in this object's local space, and moves each
 * one in a straight line every frame until its bounds stop touching that box in world space. Start
 * creates an initial batch at random points anywhere in the box. In Delayed mode, Update then
 * spawns new particles on a random timer and destroys those that leave. In Reuse mode it only
 * recycles the starting particles, giving each leaver a new random position and velocity. New or
 * recycled particles are slid back against their direction of travel by MoveParticleToStart, so
 * they enter from the box's upstream edge. All particles are children of this object and are
 * tracked in one shared list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace LanvoRix
{
    public class LinearParticles : MonoBehaviour
    {
        /// <summary>
        /// Number of particles created in Start; in Reuse mode this is also the fixed particle
        /// count for the object's lifetime.
        /// </summary>
        public int initialParticleCount = 0;
        public GameObject[] prefabs;
        /// <summary>
        /// Random draws uniformly from prefabs; Cycle walks them in order through nextPrefabIndex.
        /// </summary>
        public PrefabChoice prefabChoice;
        /// <summary>
        /// Delayed creates and destroys particles; Reuse never creates after Start and recycles
        /// instead.
        /// </summary>
        public SpawnMethod spawnMethod;
        public enum PrefabChoice { Random, Cycle }
        public enum SpawnMethod { Delayed, Reuse }

        /// <summary>
        /// Seconds between Delayed spawns, each drawn with Random.Range(minDelay, maxDelay), so
        /// equal values give a fixed rate.
        /// </summary>
        public float minDelay = 1.0f;
        public float maxDelay = 1.0f;

        /// <summary>
        /// Spawn and exit area in the emitter's local space, the same space as the particles'
        /// localPosition.
        /// </summary>
        public Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);

        public float minScale = 1.0f;
        public float maxScale = 1.0f;

        /// <summary>
        /// Normalized before use, so only its angle matters; speed comes from minSpeed and
        /// maxSpeed.
        /// </summary>
        public Vector2 direction = new Vector2(1.0f, 0.0f);

        public float minSpeed = 1.0f;
        public float maxSpeed = 1.0f;
        /// <summary>
        /// Full spread in degrees: the velocity is rotated about Z by angleVariation times (value -
        /// 0.5), so 30 gives a rotation between -15 and +15 degrees.
        /// </summary>
        public float angleVariation = 0.0f;

        /// <summary>
        /// Its pixelsPerUnit sets the precision of the edge search in MoveParticleToStart, so it
        /// must be assigned whenever that search runs.
        /// </summary>
        public IsometricIsland island;

        /// <summary>
        /// Per-particle state; spriteRenderer may be null, in which case the object's position is
        /// used as zero-size bounds.
        /// </summary>
        private class Particle
        {
            public GameObject gameObject;
            public SpriteRenderer spriteRenderer;
            public Vector2 velocity;
        }

        private List<Particle> particles = new List<Particle>();

        private int nextPrefabIndex = 0;
        /// <summary>
        /// Time.time at which the next Delayed spawn is due.
        /// </summary>
        private float nextSpawnTime;

        private void Start()
        {
            for (int i = 0; i < initialParticleCount; i++)
            {
                Particle particle = CreateParticle();
                if (particle != null)
                {
                    RandomizeParticle(particle);
                }
            }

            // Also set in Reuse mode, where nothing reads it.
            SetNextSpawnTime();
        }

        private void Update()
        {
            if (spawnMethod == SpawnMethod.Delayed)
            {
                // SetNextSpawnTime measures from the current Time.time, so with non-negative
                // delays this body runs at most once per frame and spawns at most one particle per
                // frame.
                while (Time.time > nextSpawnTime)
                {
                    Particle particle = CreateParticle();
                    if (particle != null)
                    {
                        RandomizeParticle(particle);
                        MoveParticleToStart(particle);
                    }
                    SetNextSpawnTime();
                }
            }

            // Computed once per frame and shared by every particle's exit test.
            Bounds worldBounds = WorldBounds;

            // Delayed removals are collected here and applied after the loop, because removing
            // from particles inside the foreach would make the enumerator throw.
            List<Particle> toRemove = null;

            foreach (Particle particle in particles)
            {
                if (particle != null)
                {
                    // Velocity is added to localPosition, so it is measured in the emitter's local
                    // units per second.
                    Vector3 pos = particle.gameObject.transform.localPosition;
                    pos.x += particle.velocity.x * Time.deltaTime;
                    pos.y += particle.velocity.y * Time.deltaTime;
                    particle.gameObject.transform.localPosition = pos;

                    Bounds particleBounds = new Bounds();
                    if (particle.spriteRenderer == null)
                    {
                        particleBounds.center = particle.gameObject.transform.position;
                        particleBounds.extents = Vector3.zero;
                    }
                    else
                    {
                        particleBounds = particle.spriteRenderer.bounds;
                    }

                    // A particle counts as gone only once its bounds no longer overlap the area at
                    // all.
                    if (!worldBounds.Intersects(particleBounds))
                    {
                        if (spawnMethod == SpawnMethod.Delayed)
                        {
                            if (toRemove == null)
                            {
                                toRemove = new List<Particle>();
                            }
                            toRemove.Add(particle);
                        }
                        else if (spawnMethod == SpawnMethod.Reuse)
                        {
                            RandomizeParticle(particle);
                            MoveParticleToStart(particle);
                        }
                        else
                        {
                            // Only reached for a SpawnMethod value outside its two named members.
                            throw new InvalidOperationException("Invalid spawn method");
                        }
                    }
                }
            }

            if (toRemove != null)
            {
                foreach (Particle particle in toRemove)
                {
                    particles.Remove(particle);
                    Destroy(particle.gameObject);
                }
            }
        }

        /// <summary>
        /// Returns null when prefabs is null or empty or the chosen slot is null, and callers skip
        /// such nulls. Otherwise the new particle is already in particles when it is returned. With
        /// three prefabs, Cycle gives indices 0, 1, 2, 0.
        /// </summary>
        private Particle CreateParticle()
        {
            Particle particle = null;

            if (prefabs != null && prefabs.Length > 0)
            {
                GameObject prefab = null;
                if (prefabChoice == PrefabChoice.Random)
                {
                    prefab = prefabs[UnityEngine.Random.Range(0, prefabs.Length)];
                }
                else if (prefabChoice == PrefabChoice.Cycle)
                {
                    prefab = prefabs[nextPrefabIndex];
                    nextPrefabIndex = (nextPrefabIndex + 1) % prefabs.Length;
                }

                if (prefab != null)
                {
                    GameObject go = Instantiate(prefab);
                    // Parenting makes localPosition relative to the emitter, which is the space
                    // that bounds and velocity use.
                    go.transform.parent = this.transform;

                    particle = new Particle();
                    particle.gameObject = go;
                    particle.spriteRenderer = go.GetComponent<SpriteRenderer>();
                    particles.Add(particle);
                }
            }

            return particle;
        }

        /// <summary>
        /// Each axis is center + (value - 0.5) * size, so a center x of 0 and a size x of 10 give
        /// an x between -5 and 5. Scale is uniform on x and y with z kept at 1.
        /// </summary>
        private void RandomizeParticle(Particle particle)
        {
            Vector3 position = bounds.center;
            position.x += (UnityEngine.Random.value - 0.5f) * bounds.size.x;
            position.y += (UnityEngine.Random.value - 0.5f) * bounds.size.y;
            position.z += (UnityEngine.Random.value - 0.5f) * bounds.size.z;
            particle.gameObject.transform.localPosition = position;

            float scale = UnityEngine.Random.Range(minScale, maxScale);
            particle.gameObject.transform.localScale = new Vector3(scale, scale, 1.0f);

            particle.velocity = direction.normalized * UnityEngine.Random.Range(minSpeed, maxSpeed);
            if (angleVariation != 0.0f)
            {
                Vector3 velocity = new Vector3(particle.velocity.x, particle.velocity.y, 0.0f);
                velocity = Quaternion.AngleAxis(angleVariation * (UnityEngine.Random.value - 0.5f), new Vector3(0.0f, 0.0f, 1.0f)) * velocity;
                particle.velocity = new Vector2(velocity.x, velocity.y);
            }
        }

        /// <summary>
        /// Slides a particle backwards along its velocity to about the last spot where it still
        /// touches the world-space area, so it re-enters from the upstream edge. The distance is
        /// searched in two phases. First it gallops from half the mean of the world extents,
        /// doubling until the shifted bounds miss the area. Then it bisects between the last hit
        /// (pass) and the first miss (fail) until they are within one pixel. With extents of 4 and
        /// 2, it tries 3, then 6 if 3 still hits, then 4.5 between them. It returns unmoved if the
        /// particle is already outside.
        /// </summary>
        private void MoveParticleToStart(Particle particle)
        {
            Bounds worldBounds = WorldBounds;

            Bounds particleBounds = new Bounds();
            if (particle.spriteRenderer == null)
            {
                particleBounds.center = particle.gameObject.transform.position;
                particleBounds.extents = Vector3.zero;
            }
            else
            {
                particleBounds = particle.spriteRenderer.bounds;
            }

            if (!worldBounds.Intersects(particleBounds))
            {
                return;
            }

            Vector3 velocity = -particle.velocity.normalized;
            Bounds testBounds = particleBounds;

            float passValue = 0.0f;
            float failValue = (worldBounds.extents.x + worldBounds.extents.y) * 0.5f;
            testBounds.center = new Vector3(particleBounds.center.x + velocity.x * failValue, particleBounds.center.y + velocity.y * failValue, particleBounds.center.z);
            while (worldBounds.Intersects(testBounds))
            {
                passValue = failValue;
                failValue *= 2.0f;
                testBounds.center = new Vector3(particleBounds.center.x + velocity.x * failValue, particleBounds.center.y + velocity.y * failValue, particleBounds.center.z);
            }

            // One pixel in world units, e.g. 0.01 for 100 pixels per unit.
            float threshold = 1.0f / island.pixelsPerUnit;

            while (failValue - passValue > threshold)
            {
                float value = (passValue + failValue) * 0.5f;
                testBounds.center = new Vector3(particleBounds.center.x + velocity.x * value, particleBounds.center.y + velocity.y * value, particleBounds.center.z);
                if (worldBounds.Intersects(testBounds))
                {
                    passValue = value;
                }
                else
                {
                    failValue = value;
                }
            }

            // The move is applied in world position by passValue, the farthest tested distance
            // that still overlaps, so the particle ends within one pixel of the area's edge.
            Vector3 newPos = particle.gameObject.transform.position;
            newPos.x += velocity.x * passValue;
            newPos.y += velocity.y * passValue;
            particle.gameObject.transform.position = newPos;
        }

        /// <summary>
        /// The area of bounds in the world: all its corners moved out of local space, so the
        /// emitter's scale counts and the extents stay positive.
        /// </summary>
        private Bounds WorldBounds
        {
            get
            {
                Bounds worldBounds = new Bounds(transform.TransformPoint(bounds.min), Vector3.zero);
                worldBounds.Encapsulate(transform.TransformPoint(bounds.max));
                // This corner and the next complete the four x/y corners of the box, so a rotation
                // about Z is covered. The z coordinate only reaches the result through
                // bounds.min.z and bounds.max.z.
                worldBounds.Encapsulate(transform.TransformPoint(new Vector3(bounds.min.x, bounds.max.y, bounds.min.z)));
                worldBounds.Encapsulate(transform.TransformPoint(new Vector3(bounds.max.x, bounds.min.y, bounds.max.z)));
                return worldBounds;
            }
        }

        private void SetNextSpawnTime()
        {
            // Only the Delayed branch of Update reads this value.
            nextSpawnTime = Time.time + UnityEngine.Random.Range(minDelay, maxDelay);
        }
    }
}
