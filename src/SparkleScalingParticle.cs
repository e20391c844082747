/*
 * Keeps a sparkle jumping to random local positions and replays its scale tween at each spot.
 */
using System;
using UnityEngine;

public class SparkleScalingParticle : MonoBehaviour
{
    // INspectors
    [SerializeField]
    TweenScale scaleAnimation;

    private void Start()
    {
        Move();
    }

    private void Move()
    {
        transform.localPosition = new Vector2(UnityEngine.Random.Range(-176f, 176f), UnityEngine.Random.Range(-115f, 97f));

        scaleAnimation.duration = UnityEngine.Random.Range(0.357f, 0.714f);
        scaleAnimation.ResetToBeginning();
        scaleAnimation.Play(true);
        // Rescheduling with the same random duration makes each jump start as its tween ends.
        Invoke(nameof(Move), scaleAnimation.duration);
    }
}
