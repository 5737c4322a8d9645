/*
 * Pauses and resumes the Superpowered music player with short fades.
 */
using UnityEngine;

public class GroundMusic : MonoBehaviour
{
    bool stopped;

    public void StopMusic(bool smooth)
    {
        // Nothing is recorded when the player is not ready or already silent, so a later resume
        // does nothing.
        if (SuperpoweredSDK.instance.IsReady() && SuperpoweredSDK.instance.IsPlaying())
        {
            stopped = true;
            SuperpoweredSDK.instance.SmoothStop(smooth ? 0.5f : 0f);
        }
    }

    // Plays again only what StopMusic stopped.
    public void ResumeMusic()
    {
        if (stopped && SuperpoweredSDK.instance.IsReady())
        {
            stopped = false;
            SuperpoweredSDK.instance.SmoothPlay(0.5f);
        }
    }
}
