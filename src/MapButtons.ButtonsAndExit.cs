/*
 * Gives press, release and bounce feedback for the map screen's buttons, and opens and closes its
 * pause, exit and title panels. A press runs through CheckMouseDown and SelectButton, which record
 * the button's instance ID and squash it. CheckMouseUp then accepts the release only over that
 * same button and plays its action sound. ReleaseButton hands the transform to UpdateBounceBack,
 * which springs it back to full size. UpdateExitGame polls input while the exit prompt is shown.
 */
using UnityEngine;

public partial class MapButtons : MonoBehaviour
{
    // Enables the game menu
    private void EnablePause( bool result )
    {
        if ( result )
        {
            pause.SetActive( true );

            default_Pause.gameObject.SetActive( false );
            pause_Return.gameObject.SetActive( true );

            // Each toggle shows exactly one of two renderers: the child's when the stored volume
            // is above zero, the button's own when it is zero, so the art matches PlayerProfile on
            // every open.
            if ( PlayerProfile.musicVolume > 0 )
            {
                pause_Music.enabled = false;
                pause_Music.transform.GetChild( 0 ).gameObject.renderer.enabled = true;
            }
            else
            {
                pause_Music.enabled = true;
                pause_Music.transform.GetChild( 0 ).gameObject.renderer.enabled = false;
            }

            if ( PlayerProfile.soundVolume > 0 )
            {
                pause_Sound.enabled = false;
                pause_Sound.transform.GetChild( 0 ).gameObject.renderer.enabled = true;
            }
            else
            {
                pause_Sound.enabled = true;
                pause_Sound.transform.GetChild( 0 ).gameObject.renderer.enabled = false;
            }

            // Animate
            pause_Exit.GetComponent<BouncePopAnimation>().StartAnimation();
            pause_Music.transform.parent.gameObject.GetComponent<BouncePopAnimationLossy>().StartAnimation();
            pause_Sound.transform.parent.gameObject.GetComponent<BouncePopAnimationLossy>().StartAnimation();

            darkenBackground.FadeIn( true );
        }
        else
        {
            pause_Exit.GetComponent<BouncePopAnimation>().AnimateHide();
            pause_Music.transform.parent.gameObject.GetComponent<BouncePopAnimationLossy>().AnimateHide();
            pause_Sound.transform.parent.gameObject.GetComponent<BouncePopAnimationLossy>().AnimateHide();

            pause_Return.gameObject.SetActive( false );

            default_Pause.gameObject.SetActive( true );
        }
    }

    private void EnableExiting( bool result )
    {
        // Only an opening call has any effect, fading the darkened background out; a false
        // argument does nothing.
        if ( result ) darkenBackground.FadeIn( false );
    }

    private void EnableTitleScreen( bool result )
    {
        // The background fades out on every call; only a true argument swaps the map for the title
        // screen and closes the settings, info, language, legal and support-code panels.
        darkenBackground.FadeIn( false );

        if (result)
        {
            map.SetActive( !result );
            titleScreen.SetActive( result );
            EnableSettings( false );
            EnableInfo( false );
            EnableLanguages( false );
            EnableLegal( false );
            EnableSupportCode( false );
        }
    }

    private void CheckMouseDown( Renderer button, int margin = 0 )
    {
        if ( UI.IsMouseOverButton( button, margin ) )
        {
            SelectButton( button );
        }
    }

    private bool CheckMouseUp( Renderer button, int margin = 0, bool playSound = true )
    {
        // A release counts only within the class margin plus the extra margin, and only on the
        // button SelectButton recorded, so pressing one button and releasing on another does
        // nothing.
        bool result = UI.IsMouseOverButton( button, this.margin + margin ) && button.gameObject.GetInstanceID() == buttonID;
        if ( result )
        {
            // Pushes nextClick to at least 0.125 s from now without shortening a later time: at
            // Time.time 10, a nextClick of 9 becomes 10.125 while 11 stays 11.
            if ( Time.time + 0.125f > nextClick ) nextClick = Time.time + 0.125f;
            if ( button != null && playSound )
            {
                UIButtonSound buttonSound = button.transform.parent.GetComponent<UIButtonSound>();
                if ( buttonSound == null )
                    buttonSound = button.transform.GetComponent<UIButtonSound>();
                if ( UISoundManager.Instance != null )
                    UISoundManager.Instance.PlayActionSound( buttonSound );
            }
        }

        return result;
    }

    public void BoughtSpike()
    {
        RefreshDefault();
        SetState( GameState.Default );
    }

    public void RefreshDefault()
    {
        default_SpikeIcon.SetActive( PlayerProfile.itemSpike > 0 );
        default_nLives.SetString( string.Empty + PlayerProfile.nLives );

        CheckTimers();

        default_PremiumCurrencyText.text = string.Empty + Localization.Get( PlayerProfile.premiumCurrency );
    }

    private void SelectButton( Renderer button )
    {
        if ( button.gameObject.activeInHierarchy )
        {
            isButtonDown = true;
            buttonID = button.gameObject.GetInstanceID();
            buttonDown = button.transform;

            // A button still springing back from an earlier release stops bouncing, so
            // UpdateBounceBack cannot overwrite the pressed scale.
            if ( buttonDown == bounceBack ) bounceBack = null;

            buttonDown.localScale = new Vector3( 0.8f, 1.0f, 0.8f );

            UIButtonSound buttonSound = button.transform.parent.GetComponent<UIButtonSound>();
            if ( UISoundManager.Instance != null )
                UISoundManager.Instance.PlayDownSound( buttonSound );
        }
    }
    private void ReleaseButton( bool playActionSound = false, bool stopSound = false )
    {
        if ( buttonDown != null )
        {
            // Only one transform bounces at a time, so any button still bouncing is snapped to
            // full size before the released one replaces it.
            if ( bounceBack != null ) bounceBack.localScale = Vector3.one;

            UIButtonSound buttonSound = buttonDown.parent.GetComponent<UIButtonSound>();
            // stopSound silences the release; otherwise playActionSound picks the action sound
            // over the plain release sound.
            if ( UISoundManager.Instance != null && !stopSound )
            {
                if ( playActionSound )
                    UISoundManager.Instance.PlayActionSound( buttonSound );
                else
                    UISoundManager.Instance.PlayReleaseSound( buttonSound );
            }

            startBounceBack = Time.time;
            bounceBack = buttonDown;

            buttonDown = null;
        }

        isButtonDown = false;
        buttonID = -1;
    }

    private void UpdateBounceBack()
    {
        if ( bounceBack != null )
        {
            float f = UI.bounceBack_frequency, a = UI.bounceBack_amplitude, l = UI.bounceBack_lambda;

            float time = Time.time - startBounceBack;

            // Damped oscillation around full size: at time 0 both the cosine and the Gaussian
            // envelope are 1, so the scale starts at 1 - a; when time equals lambda, the envelope
            // has fallen to about 0.37.
            float scale = 1 - ( a * Mathf.Cos( f * time ) * Mathf.Exp( -Mathf.Pow( time, 2 ) / Mathf.Pow( l, 2 ) ) );
            bounceBack.localScale = new Vector3( scale, scale, scale );

            // After 1.25 s the scale is forced to exactly one and the bounce ends, dropping any
            // leftover offset.
            if ( time > 1.25f )
            {
                bounceBack.localScale = Vector3.one;
                bounceBack = null;
            }
        }
    }

    public void EnableExitGame( bool result )
    {
        if ( result )
        {
            exitGame.gameObject.SetActive( true );
            exitGame.gameObject.GetComponent<BouncePopAnimationLossy>().StartAnimation();
            exitGame_title.text = Localization.Get( "exit_game" );
            exitGame_title.RebuildText( false );

            darkenBackground.FadeIn( true );
        }
        else if ( exitGame.gameObject.activeInHierarchy )
        {
            exitGame.gameObject.GetComponent<BouncePopAnimationLossy>().AnimateHide();
        }
    }

    public void UpdateExitGame()
    {
        if ( Input.GetKeyDown( KeyCode.Escape ) )
            SetState( GameState.TitleScreen );
        if ( Input.GetMouseButtonDown( 0 ) )
        {
            CheckMouseDown( exitGame_yes );
            CheckMouseDown( exitGame_no );
        }

        if ( Input.GetMouseButtonUp( 0 ) )
        {
            bool playActionSound = false;
            if ( CheckMouseUp( exitGame_yes ) )
            {
                // The state is left first and the quit follows 0.35 s later, which gives the
                // action sound started by CheckMouseUp time to play.
                SetState( GameState.None );
                Invoke( "QuitGame", 0.35f );
            }
            else if ( CheckMouseUp( exitGame_no ) )
            {
                SetState( GameState.TitleScreen );
            }
            ReleaseButton( playActionSound , false);
        }
    }

    private void QuitGame()
    {
        Application.Quit();
    }
}
