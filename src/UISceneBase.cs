/*
 * Base behaviour for UI scenes. It caches the UI, audio and profile singletons in Start and
 * exposes small relay methods that animation events and buttons on a scene can call. Each frame it
 * turns the Escape key into a click on the scene's back button.
 */
using MelriLor.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class UISceneBase : MonoBehaviour
{
	// Standard function to inject variables to allow testing a scene without starting from MainMenu
	protected UIController ui_controller;
	protected AudioController audio_controller;
	protected ProfileManager profile_manager;

	// Animation Events
	
	public void DisableMainFlowAnimatorOnAnim()
	{
		ui_controller.DisableUIAnimator();
	}
	
	public void SetMainFlowTrigger(string trigger)
	{
		ui_controller.SetMainFlowTrigger(trigger);
	}
	
	// Handle stuff from the UI code
	public void SetStatisticsFilter_LastGame()
	{
		ui_controller.SetStatisticsFilter_LastGame();
	}
	
	public void SetStatisticsFilter_Overall()
	{
		ui_controller.SetStatisticsFilter_Overall();
	}	

	//
	// Audio functions
	//
	
	public void PlayAudio_MenuClick()
	{
		audio_controller.PlayMenuButtonClick();
	}

	public void PlayAudio_BackClick()
	{
		audio_controller.PlayBackButtonClick();
	}

	public void PlayAudio_LetterClick()
	{
		audio_controller.PlayLetterClick();
	}

	/// <summary>
	/// Subclasses that override Start must call base.Start, or the cached references stay null and
	/// the relay methods throw.
	/// </summary>
	public virtual void Start()
	{
		Log.Debug("Start " + this);
		ui_controller = Singleton<UIController>.Instance;
		audio_controller = Singleton<AudioController>.Instance;
		profile_manager = Singleton<ProfileManager>.Instance;
	}
	
	public virtual void Update()
	{
		// Unity also reports the Android back key as Escape.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			HandleBackButton();
		}
	}
	//common back here
	protected virtual void HandleBackButton()
	{
        // Nothing happens while the UI input shield is active. Otherwise, every active object
        // tagged Common Back under this scene receives a synthetic pointer click, so each button's
        // onClick runs as if it were tapped; back buttons under other scenes are ignored.
        if (!ui_controller.IsInputShieldActive())
        {
            GameObject[] commonBack = GameObject.FindGameObjectsWithTag("Common Back");
            foreach (GameObject back in commonBack)
            {
                if (back.transform.IsChildOf(transform))
                {
                    Button backButton = back.GetComponent<Button>();
                    PointerEventData pointer = new PointerEventData(EventSystem.current);
                    ExecuteEvents.Execute(backButton.gameObject, pointer, ExecuteEvents.pointerClickHandler);
                }
            }
        }
	}
}
