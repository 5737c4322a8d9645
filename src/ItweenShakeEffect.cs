/*
 * Shakes this object while more than 30 minutes have passed since the stored hourly gift time, and
 * shows a sibling named Badge only during that period. Each burst starts at intensity 0.2 and
 * shrinks by 0.001 per frame, so it lasts about 200 frames. A one-second coroutine then restores
 * full intensity for the next burst. Once the gift time is recent again, Update puts the object
 * back at its starting pose and hides the badge.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ItweenShakeEffect : MonoBehaviour
{
    Vector3 originPosition;
    Quaternion originRotation;
    float shake_decay = 0.001f;
    float shake_intensity = 0.2f;
    float temp_shake_intensity = 0;
    /// <summary>
    /// Set while the refill coroutine is pending, so Update starts only one Shake coroutine per
    /// pause between bursts.
    /// </summary>
    bool waitShaking = false;
    GameObject badge;

    void Start()
    {
        originPosition = transform.localPosition;
        originRotation = transform.localRotation;
        badge = transform.parent.Find("Badge").gameObject;
    }
    void OnEnable()
    {
        if (isShake())
        {
            temp_shake_intensity = shake_intensity;
            waitShaking = false;
        }
    }
    void Update()
    {
        if (isShake())
        {
            if (temp_shake_intensity > 0)
            {
                // At intensity 0.2 the random offset lies within a 4-unit radius of the start
                // position.
                transform.localPosition = originPosition + UnityEngine.Random.insideUnitSphere * temp_shake_intensity * 20f;
                transform.localRotation = new Quaternion(
                originRotation.x + UnityEngine.Random.Range(-temp_shake_intensity, temp_shake_intensity) * .2f,
                originRotation.y + UnityEngine.Random.Range(-temp_shake_intensity, temp_shake_intensity) * .2f,
                originRotation.z + UnityEngine.Random.Range(-temp_shake_intensity, temp_shake_intensity) * .2f,
                originRotation.w + UnityEngine.Random.Range(-temp_shake_intensity, temp_shake_intensity) * .2f);
                temp_shake_intensity -= shake_decay;
            }
            else if (!waitShaking)
            {
                waitShaking = true;
                StartCoroutine(Shake());
            }
            badge.SetActive(true);
        }
        else
        {
            transform.localPosition = originPosition;
            transform.localRotation = originRotation;
            badge.SetActive(false);
        }
    }

    IEnumerator Shake()
    {
        yield return new WaitForSeconds(1);
        temp_shake_intensity = shake_intensity;
        waitShaking = false;
    }

    public static bool isShake()
    {
        // DateTime.Parse throws if the stored text is not a date. The value is compared against
        // local time, and the 1800-second threshold is 30 minutes.
        DateTime lastQuest = System.DateTime.Parse(Configuration.GetGiftTime("hourlygift_time"));
        double diffSeconds = (System.DateTime.Now - lastQuest).TotalSeconds;
        if (diffSeconds > (60 * 30))
        {
            return true;
        }
        return false;
    }
}
