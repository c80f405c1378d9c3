/*
 * Drives a fill-bar timer made of four stacked images: the main bar, a bonus-coloured bar, a wrong
 * bar and a change bar. SetTimer either snaps all the bars to a fraction or, for an upward change,
 * shows the target on the change bar at once and lets Update grow the other three toward it. The
 * change bar's fill amount also stores the target, so SetTimer calls made during a transition only
 * move that target.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimerController : MonoBehaviour 
{
	/// <summary>
	/// Length in seconds of an upward fill animation.
	/// </summary>
	private const float m_TransitionPeriod = 0.6f;
	
	private Image timer_change_image;
	private Image timer_image;
	private Image timer_bonus_image;
	private Image timer_wrong_image;
	
	/// <summary>
	/// Main bar fill when the transition began, and the seconds left in it; a positive timer means
	/// a transition is running.
	/// </summary>
	private float transition_initial_value;
	private float transition_timer;
	
	// Use this for initialization
	private void Start () 
	{
		// SetTimer loads the image handles on first use, so the bar starts full and the change bar
		// starts hidden.
		SetTimer(1.0f, false);
		timer_change_image.gameObject.SetActive(false);
	}
	
	private void GetObjectHandles()
	{
		timer_change_image = transform.FindChild( "TimerChange" ).gameObject.GetComponent< Image >();
		timer_image = transform.FindChild( "Timer" ).gameObject.GetComponent< Image >();
		timer_bonus_image = transform.FindChild( "TimerBonus" ).gameObject.GetComponent< Image >();
		timer_wrong_image = transform.FindChild( "TimerWrong" ).gameObject.GetComponent< Image >();
	}
	
	// Update is called once per frame
	private void Update () 
	{
		if (transition_timer > 0.0f)
		{
			transition_timer -= Time.deltaTime;
			float transition_target_value = timer_change_image.fillAmount;
			// The transition ends when time runs out or when the target has moved below the
			// starting fill; both cases snap the three bars to the target and hide the change bar.
			if (transition_timer <= 0.0f || transition_target_value < transition_initial_value)
			{
				// Transition done or user has moved the other way
				timer_image.fillAmount = transition_target_value;
				timer_bonus_image.fillAmount = transition_target_value;
				timer_wrong_image.fillAmount = transition_target_value;
				timer_change_image.gameObject.SetActive(false);
			}
			else
			{
				// Continue transition
				float transition_progress = 1.0f - (transition_timer / m_TransitionPeriod);
				// Linear interpolation: start 0.4, target 0.8 and 0.3 s left of 0.6 give progress
				// 0.5 and a fill of 0.6.
				float new_value = transition_initial_value + (transition_target_value - transition_initial_value) * transition_progress;
				timer_image.fillAmount = new_value;
				timer_bonus_image.fillAmount = new_value;
				timer_wrong_image.fillAmount = new_value;
			}
		}
	}
	
	/// <summary>
	/// Needs the image handles, so SetTimer or Start must have run first.
	/// </summary>
	public void SetBonusColour(Color bonus_color)
	{
		timer_bonus_image.color = bonus_color;
	}
	
	public void SetTimer(float fraction, bool transition)
	{
		// Handles are fetched here so they exist on whichever call to SetTimer comes first.
		if (timer_image == null)
		{
			GetObjectHandles();
		}
		
		if (transition)
		{
			// Transition back to
			transition_initial_value = timer_image.fillAmount;
			// Downward changes are not animated; all four bars snap to the new value.
			if (transition_initial_value > fraction)
			{
				// Not a valid transition because we are transitioning the wrong way
				timer_image.fillAmount = fraction;
				timer_bonus_image.fillAmount = fraction;
				timer_wrong_image.fillAmount = fraction;
				timer_change_image.fillAmount = fraction;
			}
			else
			{
				// Valid transition
				timer_change_image.gameObject.SetActive(true);
				timer_change_image.fillAmount = fraction;
				transition_timer = m_TransitionPeriod;
			}
		}
		else if (transition_timer > 0.0f)
		{
			// Only change target value
			timer_change_image.fillAmount = fraction;
		}
		else
		{
			// Instant change
			timer_image.fillAmount = fraction;
			timer_change_image.fillAmount = fraction;
			timer_bonus_image.fillAmount = fraction;
			timer_wrong_image.fillAmount = fraction;			
		}
	}
}
