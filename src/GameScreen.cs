/*
 * Bridges the in-game UI scene to the game logic. Animation events and button callbacks arrive
 * here and are forwarded to the GameController singleton. Some animation events also push
 * main-flow triggers through the inherited UI controller, or play audio through the inherited
 * audio controller. The controller reference is cached in Start, so these callbacks rely on Start
 * having run first.
 */
using UnityEngine;
using MelriLor.Core;

public class GameScreen : UISceneBase {
	private GameController game_controller;
	
	public override void Start()
	{
		// The base Start runs first so that the inherited controllers are set up before this scene
		// uses them.
		base.Start();
		
		game_controller = GameController.Instance;
	}
	
	public override void Update()
	{
		base.Update();
	}
	
	// GUI-CALLBACK-SUB
	public void OnAnimEvent_TriggerCrossLetterIntro( int letter_index )
	{
		Log.Debug( "OnAnimEvent_TriggerCrossLetterIntro" );
		game_controller.TriggerCrossLetterIntro( letter_index );
		audio_controller.PlayLetterBubble();
	}
	
	// GUI-CALLBACK-SUB
	public void OnAnimEvent_GameStart()
	{
		Log.Debug( "OnAnimEvent_GameStart" );
		// The flow trigger is set before the game starts, so the UI state machine leaves setup as
		// play begins.
		ui_controller.SetMainFlowTrigger( "game_setup_complete" );
		game_controller.StartGame();
	}
	
	// GUI-CALLBACK-SUB
	public void OnAnimEvent_FinaliseGame()
	{
		Log.Debug( "OnAnimEvent_FinaliseGame" );
		game_controller.FinaliseGame();
	}
	
	// GUI-CALLBACK-SUB
	public void OnAnimEvent_StartGameOverIntroAnim()
	{
		ui_controller.SetMainFlowTrigger("game_to_gameOver");
	}

	// GUI-CALLBACK-SUB
	public void OnAnimEvent_GameOutroFinished()
	{
		// The UI controller is told once the outro animation ends, so the game screen is
		// deactivated only after it has finished playing.
		ui_controller.OnAnimEvent_DeactivateGameScreen();
	}

	// GUI-CALLBACK-SUB
	public void OnButtonPress_CrossLetter( int letter_index )
	{
		game_controller.HandleCrossLetterPress( letter_index );
	}
	
	// GUI-CALLBACK-SUB
	public void OnButtonDrag_CrossLetter( int letter_index )
	{
		game_controller.HandleCrossLetterDrag( letter_index );
	}
	
	// GUI-CALLBACK-SUB
	public void OnButtonPress_Clear()
	{
		game_controller.HandleTapClear();
	}

	// GUI-CALLBACK-SUB
	public void OnButtonDrag_Swipe()
	{
		game_controller.HandleSwipeStart();
	}
	
	// GUI-CALLBACK-SUB
	public void OnButtonPress_WordLetter( int letter_index )
	{
		game_controller.HandleWordLetterPress( letter_index );
	}
	
	// GUI-CALLBACK-SUB
	public void OnButtonPress_Pause()
	{
		game_controller.HandlePause();
	}
	
	// GUI-CALLBACK-SUB
	public void OnButtonPress_Quit()
	{
		game_controller.HandleQuit();
	}
	
	/// <summary>
	/// Debug handlers carry no GUI-CALLBACK-SUB tag but forward in the same way.
	/// </summary>
	public void OnButtonPress_DebugAdvance()
	{
		game_controller.HandleDebugAdvance();
	}

	public void OnButtonPress_DebugAdvanceBig()
	{
		game_controller.HandleDebugAdvanceBig();
	}
	
	// GUI-CALLBACK-SUB
	public void OnButtonPress_QuitConfirm()
	{
		// Quit takes two steps: HandleQuit comes first, and only this confirmation call completes
		// the quit.
		game_controller.HandleQuitConfirm(); 
	}
}
