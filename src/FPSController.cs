/*
 * Averages per-frame FPS samples, keeping the latest 100 in a queue, and every half second of
 * unscaled time shows their rounded mean in the text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FPSController : MonoBehaviour
{
    [SerializeField]
    private Text FpsText;
    private float TimeValue;

    private Queue<int> FPSValues = new Queue<int>();
    private float FPSDisplayInterval = 0.5f; //显示间隔时间。可以避免每帧都更新UI，影响性能

    private void Start()
    {
        // The object disables itself at start, so Update runs only after other code activates it.
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (null == FpsText)
        {
            return;
        }

        // A 0.016 s frame gives 1/0.016 = 62.5, which is truncated to 62.
        FPSValues.Enqueue((int)(1.0f / Time.unscaledDeltaTime));
        while (FPSValues.Count > 100)
        {
            FPSValues.Dequeue();
        }

        TimeValue += Time.unscaledDeltaTime;
        if (TimeValue > FPSDisplayInterval)
        {
            // Subtracting rather than resetting to zero carries the overshoot into the next
            // interval.
            TimeValue -= FPSDisplayInterval;

            float totalFPS = 0;
            foreach (var fps in FPSValues)
            {
                totalFPS += fps;
            }
            FpsText.text = System.Math.Round(totalFPS / FPSValues.Count).ToString();
        }
    }
}
