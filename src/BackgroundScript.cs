/*
 * Fades a UI Image between six fixed palette colours. Start paints it red. The public TransitionTo
 * methods set a target colour and restart a countdown timer. Each frame, Update blends from the
 * current colour to the target using the time remaining, then snaps to the target and records it
 * as current when the timer runs out. The current and target fields plus the timer are the only
 * state, and they are touched only by Update and TransitionToColour.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackgroundScript : MonoBehaviour
{
    /// <summary>
    /// Length of one fade, in seconds, because Update subtracts Time.deltaTime from the timer.
    /// </summary>
    const float TransitionTimerPeriod = 0.25f;

    Image bg_image;
    float transition_timer;

    /// <summary>
    /// Channels are written as 0–255 values divided by 255, giving Unity's 0–1 colour range.
    /// </summary>
    public static Color bg_colour_red = new Color(200f / 255, 66f / 255, 53f / 255);
    public static Color bg_colour_beige = new Color(231f / 255, 227f / 255, 215f / 255);
    public static Color bg_colour_yellow = new Color(209f / 255, 146f / 255, 35f / 255);
    public static Color bg_colour_blue = new Color(70f / 255, 139f / 255, 201f / 255);
    public static Color bg_colour_green = new Color(116f / 255, 168f / 255, 19f / 255);
    public static Color bg_colour_purple = new Color(107f / 255, 26f / 255, 159f / 255);

    enum BackgroundColour
    {
        Red,
        Beige,
        Yellow,
        Blue,
        Green,
        Purple,
    };

    /// <summary>
    /// Left unset, this holds Red, the first enum value, which matches the colour Start applies.
    /// </summary>
    BackgroundColour current_background_colour;
    BackgroundColour target_background_colour;

    static Color GetColor(BackgroundColour colour)
    {
        switch(colour)
        {
            // Any value that is not listed falls through to red.
            default:
            case BackgroundColour.Red:
                return bg_colour_red;
            case BackgroundColour.Beige:
                return bg_colour_beige;
            case BackgroundColour.Yellow:
                return bg_colour_yellow;
            case BackgroundColour.Blue:
                return bg_colour_blue;
            case BackgroundColour.Green:
                return bg_colour_green;
            case BackgroundColour.Purple:
                return bg_colour_purple;
        }
    }

    void Start()
    {
        bg_image = GetComponent<Image>();
        bg_image.color = GetColor(BackgroundColour.Red);
    }

    void Update()
    {
        // A timer of zero or below means no fade is running, so Update leaves the colour alone.
        if (transition_timer > 0)
        {
            transition_timer -= Time.deltaTime;
            if (transition_timer <= 0)
            {
                // Got to the target colour
                current_background_colour = target_background_colour;
                bg_image.color = GetColor(current_background_colour);
            }
            else
            {
                // Lerp the colour towards the target
                float ratio = 1 - (transition_timer / TransitionTimerPeriod);
                Color col = new Color();
                Color current_col = GetColor(current_background_colour);
                Color target_col = GetColor(target_background_colour);
                col.r = Mathf.Lerp(current_col.r, target_col.r, ratio);
                col.g = Mathf.Lerp(current_col.g, target_col.g, ratio);
                col.b = Mathf.Lerp(current_col.b, target_col.b, ratio);
                col.a = 1;
                bg_image.color = col;
            }
        }
    }

    void TransitionToColour(BackgroundColour colour)
    {
        // When the target changes during a fade, the old target becomes the new start colour and
        // the timer restarts at the full period.
        if (transition_timer > 0)
        {
            // Already transitioning to the colour we want
            if (target_background_colour == colour)
                return;
            
            // Transition from the previous target colour to the new colour
            current_background_colour = target_background_colour;
        }

        target_background_colour = colour;
        transition_timer = TransitionTimerPeriod;
    }

    public void TransitionToRed() { TransitionToColour(BackgroundColour.Red); }
    public void TransitionToBeige() { TransitionToColour(BackgroundColour.Beige); }
    public void TransitionToYellow() { TransitionToColour(BackgroundColour.Yellow); }
    public void TransitionToBlue() { TransitionToColour(BackgroundColour.Blue); }
    public void TransitionToGreen() { TransitionToColour(BackgroundColour.Green); }
    public void TransitionToPurple() { TransitionToColour(BackgroundColour.Purple); }
}
