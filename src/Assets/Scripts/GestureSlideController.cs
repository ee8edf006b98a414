/*
 * Watches the first touch and, depending on the shared static slideAvailable flag, recognises
 * either a downward swipe starting high on the screen or an upward swipe starting low on it.
 * Update records where the touch began and ended. The Detect methods check the start zone, length,
 * direction and angle. CheckIfNoPanelsActive vetoes the swipe while any listed panel is open. A
 * recognised swipe calls MenuButtons.Instance.Slide and resets the stored positions.
 */
using UnityEngine;

public class GestureSlideController : MonoBehaviour
{
    /// <summary>
    /// Maximum angle, in degrees, between the swipe vector and straight down or straight up.
    /// </summary>
    private const float ANGLE_THRESHOLD = 15f;
    private static float LENGTH_THRESHOLD;
    private static float MINIMAL_SLIDE_DOWN_Y;
    private static float MINIMAL_SLIDE_UP_Y;
    private static Vector2 upperRightCornerPosition;

    public static Vector2 slideDownTouchStartPosition;
    public static Vector2 slideDownTouchEndPosition;

    public static Vector2 slideUpTouchStartPosition;
    public static Vector2 slideUpTouchEndPosition;

    /// <summary>
    /// Chooses which gesture Update listens for: true for slide down, false for slide up; this
    /// class reads it but only Start writes it.
    /// </summary>
    public static bool slideAvailable;

    void Start()
    {
        slideAvailable = false;
        upperRightCornerPosition = new Vector2(Screen.width, Screen.height);
        // With these start values and zeroed start positions, neither check can pass before a real
        // touch: the down check fails because start y 0 is below the minimum, and the up check
        // fails on zero length.
        slideDownTouchEndPosition = upperRightCornerPosition;
        slideUpTouchEndPosition = Vector2.zero;
        // Thresholds scale with screen height: at 1920 px a swipe must be at least 480 px long, a
        // down swipe must start at y 864 or above and an up swipe at y 576 or below.
        LENGTH_THRESHOLD = Screen.height / 4.0f;
        MINIMAL_SLIDE_DOWN_Y = Screen.height * 0.45f;
        MINIMAL_SLIDE_UP_Y = Screen.height * 0.3f;
    }

    void Update()
    {
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            if (slideAvailable)
            {
                if (touch.phase == TouchPhase.Began)
                {
                    slideDownTouchStartPosition = touch.position;
                }

                if (touch.phase == TouchPhase.Ended)
                {
                    slideDownTouchEndPosition = touch.position;

                    if (DetectProperSlideDown() && CheckIfNoPanelsActive())
                    {
                        MenuButtons.Instance.Slide();
                        // A start of zero makes a later Ended without a fresh Began fail the
                        // start-zone check instead of repeating the slide.
                        slideDownTouchStartPosition = Vector2.zero;
                        slideDownTouchEndPosition = upperRightCornerPosition;
                    }
                }
            }
            else
            {
                if (touch.phase == TouchPhase.Began)
                {
                    slideUpTouchStartPosition = touch.position;
                }

                if (touch.phase == TouchPhase.Ended)
                {
                    slideUpTouchEndPosition = touch.position;

                    if(DetectProperSlideUp() && CheckIfNoPanelsActive())
                    {
                        MenuButtons.Instance.Slide();
                        // A start at the top-right corner has y above MINIMAL_SLIDE_UP_Y, so a
                        // stale up swipe fails the same way.
                        slideUpTouchStartPosition = upperRightCornerPosition;
                        slideUpTouchEndPosition = Vector2.zero;
                    }
                }
            }
        }
    }

    /// <summary>
    /// StatsManager is found by a scene search on every call and the others through their
    /// singletons; any open panel makes this return false.
    /// </summary>
    static bool CheckIfNoPanelsActive()
    {
        if (FindObjectOfType<StatsManager>().IsPanelActive() ||
           MissionManager.Instance.IsPanelActive() ||
           DailyGift.Instance.IsPanelActive() ||
           AchievementsManager.Instance.IsPanelActive() ||
           MiniGames.Instance.IsPanelActive() ||
           MenuButtons.Instance.IsSettingsPanelActive())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Touch y grows upward, so a down swipe starts high and ends lower. Example at height 1920:
    /// from (500,1500) to (520,900) the swipe is about 600 px long, ends lower and is about 1.9°
    /// off straight down, so it passes.
    /// </summary>
    static bool DetectProperSlideDown()
    {
        if (slideDownTouchStartPosition.y < GestureSlideController.MINIMAL_SLIDE_DOWN_Y)
        {
            return false;
        }

        if (Vector2.Distance(slideDownTouchStartPosition, slideDownTouchEndPosition) < GestureSlideController.LENGTH_THRESHOLD)
        {
            return false;
        }

        if (slideDownTouchEndPosition.y >= slideDownTouchStartPosition.y)
        {
            return false;
        }

        if (Vector2.Angle(slideDownTouchEndPosition - slideDownTouchStartPosition, Vector2.down) > ANGLE_THRESHOLD)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Mirrors the down check: the start must be at or below 30% of the height, the end higher, and
    /// the direction within 15° of Vector2.up.
    /// </summary>
    static bool DetectProperSlideUp()
    {
        if (slideUpTouchStartPosition.y > GestureSlideController.MINIMAL_SLIDE_UP_Y)
        {
            return false;
        }

        if (Vector2.Distance(slideUpTouchStartPosition, slideUpTouchEndPosition) < GestureSlideController.LENGTH_THRESHOLD)
        {
            return false;
        }

        if (slideUpTouchEndPosition.y <= slideUpTouchStartPosition.y)
        {
            return false;
        }

        if (Vector2.Angle(slideUpTouchEndPosition - slideUpTouchStartPosition, Vector2.up) > ANGLE_THRESHOLD)
        {
            return false;
        }

        return true;
    }
}
