/*
 * Shared game helpers: marker positions, a container colour palette handed out in turn from a
 * random start, two frame-driven timers, time formatting, array builders and UI helpers. The
 * static constructor picks the starting colour once per run.
 */
using UnityEngine;
using UnityEngine.UI;

internal class GameUtil
{
    internal const string LevelSetupGameModeName = "LevelSetup";

    /// <summary>
    /// Marker values named as invalid; compare against them, since these structs cannot be null.
    /// </summary>
    internal static Vector3 InvalidPosition3 = new Vector3(0, -10000, 0);
    internal static Vector2 InvalidPosition2 = new Vector2(-10000, -10000);
    internal static Vector2Int InvalidGridPointCoord = new Vector2Int(-10000, -10000);

    internal static Color[] ContainerColors = new Color[] {
        new Color(216f / 255f, 184f / 255f, 140f / 255f),
        new Color(228f / 255f, 152f / 255f, 38f / 255f),
        new Color(156f / 255f, 144f / 255f, 95f / 255f),
        new Color(255f / 255f, 168f / 255f, 87f / 255f),
        new Color(225f / 255f, 97f / 255f, 34f / 255f),
        new Color(255f / 255f, 98f / 255f, 52f / 255f),
        new Color(94f / 255f, 30f / 255f, 30f / 255f),
        new Color(207f / 255f, 127f / 255f, 113f / 255f),
        new Color(165f / 255f, 28f / 255f, 48f / 255f),
        new Color(145f / 255f, 40f / 255f, 67f / 255f),
        new Color(159f / 255f, 112f / 255f, 147f / 255f),
        new Color(40f / 255f, 79f / 255f, 134f / 255f),
        new Color(53f / 255f, 151f / 255f, 133f / 255f),
        new Color(88f / 255f, 142f / 255f, 184f / 255f),
        new Color(38f / 255f, 104f / 255f, 42f / 255f),
        new Color(54f / 255f, 104f / 255f, 41f / 255f),
        new Color(118f / 255f, 112f / 255f, 78f / 255f),
        new Color(124f / 255f, 204f / 255f, 191f / 255f),
        new Color(124f / 255f, 119f / 255f, 94f / 255f),
        new Color(103f / 255f, 82f / 255f, 55f / 255f),
        new Color(120f / 255f, 126f / 255f, 117f / 255f),
        new Color(75f / 255f, 90f / 255f, 109f / 255f),
        new Color(187f / 255f, 188f / 255f, 171f / 255f),
        new Color(160f / 255f, 148f / 255f, 155f / 255f),
        new Color(161f / 255f, 166f / 255f, 174f / 255f),
        new Color(118f / 255f, 57f / 255f, 34f / 255f),
        new Color(154f / 255f, 69f / 255f, 38f / 255f)
    };

    /// <summary>
    /// Index of the colour NextContainerColor returns next.
    /// </summary>
    private static int ContainerColorIndex;

    internal static Color ColorTransparent = new Color(1f, 1f, 1f, 0f);

    static GameUtil()
    {
        ContainerColorIndex = new System.Random().Next(ContainerColors.Length);
    }

    /// <summary>
    /// Repeating timer: the callback fires each time the accumulated time passes the interval.
    /// </summary>
    internal class TimerEvent
    {
        private float CurrentTime;
        private float FireEventTime;
        private EventCallback Callback;

        internal delegate void EventCallback();

        internal TimerEvent(EventCallback callback, float fireEventTime)
        {
            Callback = callback;
            FireEventTime = fireEventTime;
        }

        internal void Update(float delta)
        {
            CurrentTime += delta;
            // A large delta fires several times in one Update. Example: interval 1 and delta 2.5
            // fire twice and leave 0.5. A time exactly equal to the interval does not fire. The
            // interval must be positive, or this loop never ends.
            while (CurrentTime > FireEventTime)
            {
                CurrentTime -= FireEventTime;
                Callback.Invoke();
            }
        }
    }

    /// <summary>
    /// Fires at most once per Update and throws away any leftover time.
    /// </summary>
    internal class TimerEventNoRepeat
    {
        private float CurrentTime;
        private float CallbackInterval;

        internal delegate void EventCallback();

        internal event EventCallback Event;

        internal TimerEventNoRepeat(EventCallback callback, float callbackInterval)
        {
            CallbackInterval = callbackInterval;
            Event += callback;
        }

        internal void Update(float delta)
        {
            CurrentTime += delta;
            if (CurrentTime >= CallbackInterval)
            {
                // Resetting to zero drops the overshoot. Example: interval 1 and delta 2.5 fire
                // once, then count again from 0.
                CurrentTime = 0f;
                Event.Invoke();
            }
        }

        /// <summary>
        /// Fires at once and restarts the full interval.
        /// </summary>
        internal void ForceCall()
        {
            Event.Invoke();
            CurrentTime = 0f;
        }

        internal void ForceCallNextUpdate()
        {
            // Puts the time past the interval, so the next Update fires for any non-negative
            // delta.
            CurrentTime = CallbackInterval + 1f;
        }
    }

    internal static Color NextContainerColor()
    {
        // Returns the current colour and advances the index; after the last colour it wraps to 0.
        int colorIndex = ContainerColorIndex;
        ContainerColorIndex = (ContainerColorIndex + 1) % ContainerColors.Length;

        return ContainerColors[colorIndex];
    }

    internal static Color ColorRGBA(Color rgb, float alpha)
    {
        return new Color(rgb.r, rgb.g, rgb.b, alpha);
    }

    internal static string FormatTime(float timeSeconds)
    {
        // The fraction is dropped. Example: 3725.9 gives "1:02:05". Under an hour there is no
        // hours field and minutes are not padded, so 65 gives "1:05".
        int seconds = (int)timeSeconds;
        int minutes = seconds / 60;
        seconds = seconds % 60;

        int hours = minutes / 60;
        minutes = minutes % 60;

        return (hours > 0 ? hours + ":" + (minutes < 10 ? "0" : string.Empty) : string.Empty) + minutes +
            ":" + (seconds < 10 ? "0" : string.Empty) + seconds;
    }

    internal static string FormatTimeBlink(float timeSeconds, bool timeMovingForward)
    {
        int seconds = (int)timeSeconds;
        int minutes = seconds / 60;
        seconds = seconds % 60;

        // The colon shows when (int)(t*2) is even, so it toggles every half second. Counting
        // backward adds 1, which flips the phase. Example: 10.3 counting forward gives 20, so ":".
        // Hours are not split out, so minutes can exceed 59.
        return minutes + ((int)(timeSeconds * 2 + (timeMovingForward ? 0 : 1)) % 2 == 0 ? ":" : " ") +
            (seconds < 10 ? "0" : string.Empty) + seconds;
    }

    internal static float SecondsToMinutes(float seconds)
    {
        return seconds / 60f;
    }

    internal static float MinutesToSeconds(float minutes)
    {
        return minutes * 60f;
    }

    /// <summary>
    /// Returns the params array itself, for writing arrays inline.
    /// </summary>
    internal static T[] Array<T>(params T[] values)
    {
        return values;
    }

    internal static Vector2[] ArrayVec2(params float[] values)
    {
        // An odd count logs an error and returns null. Otherwise the values are paired in order:
        // 1,2,3,4 gives (1,2) and (3,4).
        if (values.Length % 2 != 0)
        {
            Debug.LogError("Bad values for Vector2 array. Number must be devided for 2. Now length: " + values.Length);
            GameDebug.LogValues(values);
            return null;
        }

        Vector2[] result = new Vector2[values.Length / 2];
        for (int index = 0; index < values.Length; index += 2)
        {
            result[index / 2] = new Vector2(values[index], values[index + 1]);
        }
        return result;
    }

    internal static class UI
    {
        internal static void SetToggleValueSilent(Toggle toggle, bool value)
        {
            // Turns off persistent listeners so that setting isOn does not invoke them. Afterwards
            // every one is set to RuntimeOnly, whatever its earlier state. Listeners added with
            // AddListener are not affected.
            for (int i = 0; i < toggle.onValueChanged.GetPersistentEventCount(); i++)
            {
                toggle.onValueChanged.SetPersistentListenerState(i, UnityEngine.Events.UnityEventCallState.Off);
            }
            toggle.isOn = value;
            for (int i = 0; i < toggle.onValueChanged.GetPersistentEventCount(); i++)
            {
                toggle.onValueChanged.SetPersistentListenerState(i, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
            }
        }

        /// <summary>
        /// Places the element below and to the right of the mouse, then clamps it 30 units inside
        /// the parent. Because the right and bottom clamps are applied last, they win if the space
        /// is too small. Example: mouse (5, 500), parent 800x600, element 200x100: x 15 becomes 30,
        /// and y stays 468.
        /// </summary>
        internal static void SetElementPositionClamped(RectTransform element, RectTransform parent, Vector3 mousePosition)
        {
            float distanceToBorder = 30f;
            float verticalOffset = 32f;
            float horizontalOffset = 10f;

            Vector3 elementPosition = mousePosition;
            elementPosition.y -= verticalOffset;
            elementPosition.x += horizontalOffset;

            elementPosition.x = Mathf.Max(distanceToBorder, elementPosition.x);
            elementPosition.x = Mathf.Min(parent.rect.width - distanceToBorder - element.rect.width, elementPosition.x);

            elementPosition.y = Mathf.Min(parent.rect.height - distanceToBorder, elementPosition.y);
            elementPosition.y = Mathf.Max(distanceToBorder + element.rect.height, elementPosition.y);

            element.position = elementPosition;
        }
    }
}
