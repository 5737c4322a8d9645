/*
 * Animates one block: an optional side-to-side sway, a short sink when landed on, and a fly-in
 * along z. Update does this only while unpaused. An active fly-in takes priority and suspends sway
 * and sink until it ends. Moving sets up the sway, while SinkEffect and FlyEffect only arm their
 * timers.
 */
using UnityEngine;

public class PlatformJoker : MonoBehaviour
{
    bool forward, isMoving;
    [HideInInspector]
    public float center, distance;
    public Vector3 move = new Vector3(0.1f, 0, 0);
    float sinkTime;
    public AnimationCurve curve;
    public AnimationCurve curve_moving;

    float t;
    float movingTime;

    float flyTime;
    Vector3 flyStartPosition;
    Vector3 flyEndPosition;

    public void Moving(bool isMoving, bool forward = false, bool isPingPong = false)
    {
        this.isMoving = isMoving;
        this.forward = forward;
        // Starting at 0.5 begins the sway mid-curve instead of at an end.
        this.t = 0.5f;

        center = transform.position.x;
        // A faster ball gives a shorter sway period, so the swing keeps pace with play.
        movingTime = RemoteVariables.Block_MovingTime / Ball.b.ph.timeScale;

        if(isPingPong)
        {
            distance = RemoteVariables.Block_MaxDistance / 2;
        }
        else
        {
            distance = RemoteVariables.Block_MaxDistance / 2;
            Vector3 p = transform.position;

            // Both branches use the same distance, but a block beyond it that is not ping-pong has
            // its center clamped. For example, with a distance of 2, a block at x = 3 sways around
            // x = 2.
            if(Mathf.Abs(p.x) > distance)
            {
                if(transform.position.x > 0)
                {
                    center = distance;
                }
                else
                {
                    center = -distance;
                }
            }
        }
    }

	// Update is called once per frame
	void Update () {
        if(Time.timeScale == 1)
        {
            // 뜨는 효과
            if (flyTime > 0)
            {
                // At five times deltaTime, the fly-in runs from 1 to 0 in about 0.2 seconds,
                // offset by 40 times the curve value.
                flyTime -= Time.deltaTime * 5f;

                transform.position = flyEndPosition + Vector3.forward * 40f * Configuration.instance.defaultCurve.Evaluate(flyTime);
            }
            else if (flyTime < 0)
            {
                // Snaps exactly to the landing position and clears the timer.
                transform.position = flyEndPosition;
                flyTime = 0;
            }
            else
            {
                Vector3 position = transform.position;
                
                if(isMoving)
                {
                    // The direction flips once t leaves the 0–1 range.
                    if (forward && t > 1)
                    {
                        forward = false;
                    }
                    else if (forward == false && t < 0)
                    {
                        forward = true;
                    }

                    if (forward)
                    {
                        t += Time.deltaTime / movingTime;
                        position.x = curve_moving.Evaluate(t) * distance + center;
                    }
                    else
                    {
                        t -= Time.deltaTime / movingTime;
                        // Backward motion mirrors the curve around center.
                        position.x = -1 * curve_moving.Evaluate(1 - t) * distance + center;
                    }

                    transform.position = position;
                }

                if(sinkTime > 0)
                {
                    // The sink lasts about 1/7 of a second and sets y absolutely from the curve
                    // scaled by Block_Sag.
                    sinkTime -= Time.deltaTime * 7f;

                    float sink = curve.Evaluate(sinkTime) * RemoteVariables.Block_Sag;
                    position.y = sink;

                    transform.position = position;
                }
            }
        }
    }

    public void SinkEffect()
    {
        sinkTime = 1;
    }

    public void FlyEffect()
    {
        if(GameController.controller.game)
        {
            flyTime = 1;
            flyEndPosition = transform.position;
            // Jumps 50 units ahead at once; Update then eases the block back to the saved
            // position.
            transform.position += Vector3.forward * 50f;
        }
    }

    void OnDisable()
    {
        // Clearing the timers keeps a re-enabled block from resuming an effect part-way through.
        sinkTime = 0;
        flyTime = 0;
    }
}
