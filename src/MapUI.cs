/*
 * Runs the map screen's menus as a small state machine over GamePhase. Update sends each frame to
 * the handler for the current phase, but only after Time.time has passed nextClick. Every Enable
 * call sets nextClick 0.25 s ahead, so the click that opened or closed a panel is not handled
 * again by the next one. Opening a panel stores the current phase in prevState, and closing
 * restores it. Handlers pair a mouse-down that records a button's instance ID with a mouse-up that
 * acts only on that same button.
 */
using UnityEngine;

public class MapUI : MonoBehaviour
{
    public enum GamePhase
    {
        Default, PauseMenu, Popup, ExitGame
    }

    public DummyMap dummyMap;

    public Transform pauseMenu;
    public Renderer pauseButton;
    public Renderer pause_soundButton;
    public Renderer pause_musicButton;
    public Renderer pause_exitButton;
    public Renderer pause_backButton;

    public Transform popupMenu;
    public Renderer popup_yesButton;
    public Renderer popup_noButton;
    public Renderer popup_backButton;
    public TextMesh popup_title;
    public TextMesh popup_description;

    public Transform exitGame;
    public Renderer exitGame_yesButton;
    public Renderer exitGame_noButton;
    public TextMesh exitGame_title;

    public VertexColorFade pause_darkenBackground;

    public GamePhase gameState;
    /// <summary>
    /// Only one earlier phase is kept, so panels stack one level deep.
    /// </summary>
    private GamePhase prevState;

    private float nextClick;
    private Transform buttonDown;
    /// <summary>
    /// Instance ID of the last pressed button, starting at -1; a release acts only on the button
    /// whose ID matches.
    /// </summary>
    private int buttonID = -1;
    /// <summary>
    /// Extra hit margin allowed on release, so a pointer that drifts slightly off the button still
    /// counts; Start scales it, so a UI scale of 1.5 turns 40 into 60.
    /// </summary>
    private int margin = 40;

    void Start()
    {
        margin = Mathf.RoundToInt( margin * UI.GetUIScale() );
    }

    void Update()
    {
        if ( Input.GetKeyDown( "l" ) )
            PlayerProfile.SetLocalization( "de" );

        // Until nextClick passes, no input is handled at all, Escape included.
        if ( Time.time <= nextClick ) return;

        switch ( gameState )
        {
        case GamePhase.Default:
            Update_Default();
            break;
        case GamePhase.PauseMenu:
            Update_PauseMenu();
            break;
        case GamePhase.Popup:
            Update_Popup();
            break;
        case GamePhase.ExitGame:
            Update_ExitGame();
            break;
        }
    }

    public void EnablePauseMenu( bool result )
    {
        if ( result )
        {
            prevState = gameState;
            gameState = GamePhase.PauseMenu;

            pauseMenu.gameObject.SetActive( true );
            pauseButton.gameObject.SetActive( false );

            pause_exitButton.GetComponent<BouncePopAnimation>().StartAnimation();

            // Each toggle shows one of two renderers depending on the stored volume, so the
            // animation starts on the visible one: the button itself when muted, its child
            // otherwise.
            if ( PlayerProfile.musicVolume <= 0 )
                pause_musicButton.GetComponent<BouncePopAnimation>().StartAnimation();
            else
                pause_musicButton.transform.GetChild( 0 ).gameObject.GetComponent<BouncePopAnimation>().StartAnimation();


            if ( PlayerProfile.soundVolume <= 0 )
                pause_soundButton.GetComponent<BouncePopAnimation>().StartAnimation();
            else
                pause_soundButton.transform.GetChild( 0 ).gameObject.GetComponent<BouncePopAnimation>().StartAnimation();

            pause_exitButton.gameObject.SetActive( true );
            pause_musicButton.gameObject.SetActive( true );
            pause_soundButton.gameObject.SetActive( true );
        }
        else
        {
            gameState = prevState;
            pauseMenu.gameObject.SetActive( false );
            pauseButton.gameObject.SetActive( true );

            pause_exitButton.GetComponent<BouncePopAnimation>().AnimateHide();

            if ( PlayerProfile.musicVolume <= 0 )
                pause_musicButton.GetComponent<BouncePopAnimation>().AnimateHide();
            else
                pause_musicButton.transform.GetChild( 0 ).gameObject.GetComponent<BouncePopAnimation>().AnimateHide();


            if ( PlayerProfile.soundVolume <= 0 )
                pause_soundButton.GetComponent<BouncePopAnimation>().AnimateHide();
            else
                pause_soundButton.transform.GetChild( 0 ).gameObject.GetComponent<BouncePopAnimation>().AnimateHide();
        }

        nextClick = Time.time + 0.25f;
    }

    public void EnablePopup( bool result )
    {
        if ( result )
        {
            prevState = gameState;
            gameState = GamePhase.Popup;

            popupMenu.gameObject.SetActive( true );
            // The map is disabled while the popup is open so it does not react to input beneath
            // it, and it is enabled again on close.
            dummyMap.enabled = false;

            popupMenu.gameObject.GetComponent<BouncePopAnimationLossy>().StartAnimation();

            popup_title.gameObject.SetActive( true );
            popup_description.gameObject.SetActive( true );

            pause_darkenBackground.FadeIn( true );
        }
        else
        {
            gameState = prevState;
            popupMenu.gameObject.SetActive( false );
            dummyMap.enabled = true;

            popupMenu.gameObject.GetComponent<BouncePopAnimationLossy>().AnimateHide();

            pause_darkenBackground.FadeIn( false );
        }

        nextClick = Time.time + 0.25f;
    }

    public void EnableExitGame( bool result )
    {
        if ( result )
        {
            // Opened from the popup, the prompt leaves prevState holding the phase from before the
            // popup. So Default, then Popup (prev Default), then ExitGame (prev still Default),
            // and closing returns to Default.
            if ( gameState != GamePhase.Popup ) prevState = gameState;
            gameState = GamePhase.ExitGame;

            exitGame.gameObject.SetActive( true );
            exitGame.gameObject.GetComponent<BouncePopAnimationLossy>().StartAnimation();

            UI.SetText( exitGame_title, Localization.Get( "exit_game" ) );
        }
        else
        {
            gameState = prevState;
            exitGame.gameObject.GetComponent<BouncePopAnimationLossy>().AnimateHide();
        }

        nextClick = Time.time + 0.25f;
    }

    private void Update_Default()
    {
        if ( Input.GetKeyDown( KeyCode.Escape ) )
            EnablePauseMenu( true );

        if ( Input.GetMouseButtonDown( 0 ) )
        {
            if ( UI.IsMouseOverButton( pauseButton ) )
            {
                SelectButton( pauseButton );
            }
        }

        if ( Input.GetMouseButtonUp( 0 ) )
        {
            // The release must fall within the scaled margin and match the recorded ID;
            // ReleaseButton runs on every mouse-up to restore whatever was squashed.
            if ( UI.IsMouseOverButton( pauseButton, margin ) && pauseButton.gameObject.GetInstanceID() == buttonID )
            {
                EnablePauseMenu( true );
            }

            ReleaseButton();
        }
    }

    private void Update_ExitGame()
    {
        // Escape leaves for the main menu at once rather than closing the prompt.
        if ( Input.GetKeyDown( KeyCode.Escape ) )
            QuitGame();

        if ( Input.GetMouseButtonDown( 0 ) )
        {
            if ( UI.IsMouseOverButton( exitGame_yesButton ) )
            {
                SelectButton( exitGame_yesButton );
            }
            else if ( UI.IsMouseOverButton( exitGame_noButton ) )
            {
                SelectButton( exitGame_noButton );
            }
        }

        if ( Input.GetMouseButtonUp( 0 ) )
        {
            if ( UI.IsMouseOverButton( exitGame_yesButton, margin ) && exitGame_yesButton.gameObject.GetInstanceID() == buttonID )
            {
                EnableExitGame( false );
                // The prompt starts hiding first, and the main menu loads 0.55 s later, which
                // leaves the hide animation time to run.
                Invoke( "QuitGame", 0.55f );
            }
            else if ( UI.IsMouseOverButton( exitGame_noButton, margin ) && exitGame_noButton.gameObject.GetInstanceID() == buttonID )
            {
                EnableExitGame( false );
            }


            ReleaseButton();
        }
    }

    private void SelectButton( Renderer button )
    {
        // Records the ID that mouse-up must match and squashes width and depth to 0.8 as the
        // pressed look.
        buttonID = button.gameObject.GetInstanceID();
        buttonDown = button.transform;
        buttonDown.localScale = new Vector3( 0.8f, 1.0f, 0.8f );
    }

    private void ReleaseButton()
    {
        if ( buttonDown != null )
        {
            buttonDown.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
        }
        buttonID = -1;
    }

    private void Update_PauseMenu()
    {
        if ( Input.GetKeyDown( KeyCode.Escape ) )
            QuitGame();

        if ( Input.GetMouseButtonDown( 0 ) )
        {
            // If button areas overlap, only the first match is pressed, in the order back, sound,
            // music, exit.
            if ( UI.IsMouseOverButton( pause_backButton ) )
            {
                SelectButton( pause_backButton );
            }
            else if ( UI.IsMouseOverButton( pause_soundButton ) )
            {
                SelectButton( pause_soundButton );
            }
            else if ( UI.IsMouseOverButton( pause_musicButton ) )
            {
                SelectButton( pause_musicButton );
            }
            else if ( UI.IsMouseOverButton( pause_exitButton ) )
            {
                SelectButton( pause_exitButton );
            }
        }

        if ( Input.GetMouseButtonUp( 0 ) )
        {
            if ( UI.IsMouseOverButton( pause_backButton, margin ) && pause_backButton.gameObject.GetInstanceID() == buttonID )
            {
                EnablePauseMenu( false );
            } 
            else if ( UI.IsMouseOverButton( pause_soundButton, margin ) && pause_soundButton.gameObject.GetInstanceID() == buttonID )
            {
                ToggleSound();
            }
            else if ( UI.IsMouseOverButton( pause_musicButton, margin ) && pause_musicButton.gameObject.GetInstanceID() == buttonID )
            {
                ToggleMusic();
            }
            else if ( UI.IsMouseOverButton( pause_exitButton, margin ) && pause_exitButton.gameObject.GetInstanceID() == buttonID )
            {
                QuitGame();
            }

            ReleaseButton();
        }
    }

    private void Update_Popup()
    {
        if ( Input.GetKeyDown( KeyCode.Escape ) )
            EnablePopup( false );
        if ( Input.GetMouseButtonDown( 0 ) )
        {
            // Popup buttons only record their ID on press; they are not squashed, and the mouse-up
            // branch does not call ReleaseButton.
            if ( UI.IsMouseOverButton( popup_backButton ) )
                buttonID = popup_backButton.gameObject.GetInstanceID();
            else if ( UI.IsMouseOverButton( popup_yesButton ) )
                buttonID = popup_yesButton.gameObject.GetInstanceID();
            else if ( UI.IsMouseOverButton( popup_noButton ) )
                buttonID = popup_noButton.gameObject.GetInstanceID();
        }

        if ( Input.GetMouseButtonUp( 0 ) )
        {
            if ( UI.IsMouseOverButton( popup_backButton, margin ) && popup_backButton.gameObject.GetInstanceID() == buttonID )
            {
                EnablePopup( false );
            }
            else if ( UI.IsMouseOverButton( popup_yesButton, margin ) && popup_yesButton.gameObject.GetInstanceID() == buttonID )
            {
                // Yes closes the popup and loads the main menu 0.55 s later, the same path as the
                // exit prompt.
                EnablePopup( false );
                Invoke( "QuitGame", 0.55f );
            }
            else if ( UI.IsMouseOverButton( popup_noButton, margin ) && popup_noButton.gameObject.GetInstanceID() == buttonID )
            {
                EnablePopup( false );
            }
        }
    }

    private void QuitGame()
    {
        // Loads the MainMenu scene rather than closing the application; Escape in the pause menu
        // and exit prompt, the exit button and both confirm buttons end here.
        Application.LoadLevel( "MainMenu" );
    }

    private void ToggleSound()
    {
        // The setting is read from the button's renderer, not from PlayerProfile. Enabled means
        // muted, so a click switches to the child's art and volume 1; disabled switches back to
        // the button's art and volume 0.
        if ( pause_soundButton.enabled )
        {
            pause_soundButton.enabled = false;
            pause_soundButton.transform.GetChild( 0 ).gameObject.renderer.enabled = true;
            PlayerProfile.SetSoundVolume( 1 );
        }
        else
        {
            pause_soundButton.enabled = true;
            pause_soundButton.transform.GetChild( 0 ).gameObject.renderer.enabled = false;
            PlayerProfile.SetSoundVolume( 0 );
        }
    }

    private void ToggleMusic()
    {
        // Same scheme as ToggleSound: the button renderer's enabled flag stands for muted, so the
        // two renderers must stay in step with the stored music volume.
        if ( pause_musicButton.enabled )
        {
            pause_musicButton.enabled = false;
            pause_musicButton.transform.GetChild( 0 ).gameObject.renderer.enabled = true;
            PlayerProfile.SetMusicVolume( 1 );
        }
        else
        {
            pause_musicButton.enabled = true;
            pause_musicButton.transform.GetChild( 0 ).gameObject.renderer.enabled = false;
            PlayerProfile.SetMusicVolume( 0 );
        }
    }

    private void ExitLevel()
    {
        // Closing the pause menu first restores the earlier phase, which EnableExitGame then saves
        // as prevState. So answering no returns to the phase before the pause menu, such as
        // Default, and nextClick ends 0.25 s after this call.
        EnablePauseMenu( false );
        EnableExitGame( true );
    }
}
