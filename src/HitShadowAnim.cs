/*
 * Grows this object's x and y scale from 0.3 to 0.57 over 0.1 seconds whenever ActiveAnim restarts
 * the timer. Prepare resets it to the small scale.
 */
using UnityEngine;

public class HitShadowAnim : MonoBehaviour
{
    /// <summary>
    /// Begins above the 0.1 second duration, so nothing animates until ActiveAnim sets it to zero.
    /// </summary>
    float t = 1f;
    float time = 0.1f;
    Vector3 start = new Vector3(0.3f, 0.3f, 1f);
    Vector3 end = new Vector3(0.57f, 0.57f, 1);

    public void Prepare()
    {
        transform.localScale = start;
    }

    public void ActiveAnim()
    {
        t = 0;
    }

    void Update()
    {
        if (t < time)
        {
            t += Time.deltaTime;
            transform.localScale = Vector3.Lerp(start, end, t / time);
        }
    }
}
