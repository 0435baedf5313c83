using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// It calculates frames/second over each updateInterval,
// so the value does not keep changing wildly.
//
// It is also fairly accurate at very low FPS counts (<10).
// We do this not by simply counting frames per interval, but
// by accumulating FPS for each frame. This way we end up with
// correct overall FPS even if the interval renders something like
// 5.5 frames.
public class FPSCounter
{
    private int frames = 0;
    private float accum = 0.0f;
    private float timeleft = 0.0f;
    public float current = 0f;
    private float delta = 0f;
    public float updateInterval = 1.0f;

    public FPSCounter()
    {
        timeleft = updateInterval;
    }

    public IEnumerator Update()
    {
        while (true)
        {
            delta = Time.deltaTime;
            timeleft -= delta;
            // Each frame adds its own instant rate, scaled by timeScale, so the average stays
            // right even over fractional frames; with timeScale 0 it adds nothing.
            accum += Time.timeScale / delta;
            ++frames;

            // Interval ended - store the average and start new interval
            if (timeleft <= 0.0)
            {
                // Average of per-frame rates over the interval, e.g. 60 frames each adding 60 give
                // 60.
                current = accum / frames;

                timeleft = updateInterval;
                accum = 0.0f;
                frames = 0;
            }

            yield return null;
        }
    }
}
