/*
 * Runs the main menu buttons, drawn as Renderers, through a single Default state. A press squashes
 * the button and records its instance ID. A release over the same button triggers its action: Play
 * loads the "map" scene after 0.25 s and the others only log. The released button then plays a
 * damped bounce back to full scale, and a 0.125 s cooldown after a click pauses input handling.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour {
	public enum GameState {
		Default,
	}
	public bool defaultOn;
	public BitmapText default_PlayText;
	public BitmapText default_SettingsText;
	public BitmapText default_HelpText;

	public BitmapText default_MoreText;

	public BitmapText default_FacebookText;
	
	public Renderer default_Play;
	public Renderer default_Settings;
	public Renderer default_Help;
	public Renderer default_More;
	public Renderer default_Facebook;
    
    private GameState state = GameState.Default;
	private GameState prevState = GameState.Default;

	private float nextClick = 0;
	private int buttonID = -1;
	private Transform buttonDown = null;
	private Transform bounceBack = null;
	private float startBounceBack = 0;
	private int margin = 40;

	void Awake() {
		//load profile as soon as posible
		if (!PlayerProfile.hasBeenLoaded) {
			PlayerProfile.Load();
		}
	}
	// Use this for initialization
	void Start () {
	}

	public GameState GetState() {
		return state;
	}

	/// <summary>
	/// The old state is disabled only when the state actually changes, but the new state is always
	/// enabled, so calling this with the current state re-enables it.
	/// </summary>
	public void SetState(GameState newState) {
		if (newState != state) {
			prevState = state;
			switch(state) {
				case GameState.Default : EnableDefault(false); break;
			}
		}
		state = newState;
		switch(state) {
			case GameState.Default : EnableDefault(true); break;
		}
	}
	
	// Update is called once per frame
	void Update () {
		UpdateBounceBack();
		// The bounce animates every frame, but input is ignored until the click cooldown ends.
		if (Time.time > nextClick)
		switch(state) {
			case GameState.Default: UpdateDefault(); break;
		}
	}
	
	void UpdateDefault() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
		}
		if (Input.GetMouseButtonDown(0)) {
			// If several buttons lie under the pointer, the last one checked overwrites the
			// selection.
			CheckMouseDown(default_Play);
			CheckMouseDown(default_Settings);
			CheckMouseDown(default_Help);
			CheckMouseDown(default_More);
			CheckMouseDown(default_Facebook);
		}
		if (Input.GetMouseButtonUp(0)) {
			// Only the first match acts. ReleaseButton runs on every mouse-up, even off any
			// button, so a press is never left pending.
			if (CheckMouseUp(default_Play)) {
				base.Invoke("LoadMap",0.25f);
			}
			else if (CheckMouseUp(default_Settings)) {
				Debug.Log("Clicked on Settings");
			}
			else if (CheckMouseUp(default_Help)) {
				Debug.Log("Clicked on Help");
			}
			else if (CheckMouseUp(default_More)) {
				Debug.Log("Clicked on More");
			}
			else if (CheckMouseUp(default_Facebook)) {
				Debug.Log("Clicked on Facebook MainMenu");
			}
			ReleaseButton();
		}
	}
	void LoadMap() {
		Application.LoadLevel("map");
	}

#region EnableDefault
	void EnableDefault(bool result) {

		if(result) {

		} else {

		}
	}
#endregion
	
	void CheckMouseDown(Renderer button) {
		if (UI.IsMouseOverButton(button)) {
			SelectButton(button);
		}
	}
	
	bool CheckMouseUp(Renderer button) {
		// A release counts only if it is within the wider margin around the button and on the same
		// object that was pressed, so dragging onto another button does not click it.
		bool isClicked = UI.IsMouseOverButton(button, margin) && button.gameObject.GetInstanceID() == buttonID;
		if(isClicked) {
			nextClick = Time.time+0.125f;
		}
		return isClicked;
	}
	
	void SelectButton(Renderer button) {
		// Inactive buttons are ignored. A button pressed while it is still bouncing stops bouncing
		// so that the press scale of 0.8 on x and z takes effect.
		if (button.gameObject.activeInHierarchy) {
			buttonID = button.gameObject.GetInstanceID();
			buttonDown = button.transform;
			if (buttonDown == bounceBack) {
				bounceBack = null;
			}
			buttonDown.localScale = new Vector3(0.8f,1,0.8f);
		}
	}
	
	/// <summary>
	/// Any earlier bounce is snapped to full scale so that only one button animates at a time.
	/// </summary>
	void ReleaseButton() {
		if (buttonDown != null) {
			if (bounceBack != null) {
				bounceBack.localScale = Vector3.one;
			}
			startBounceBack = Time.time;
			bounceBack = buttonDown;
			buttonDown = null;
		}
		buttonID = -1;
	}
	
	void UpdateBounceBack() {
		if (bounceBack != null) {
			float frequency = UI.bounceBack_frequency;
			float amplitude = UI.bounceBack_amplitude;
			float lambda = UI.bounceBack_lambda;
			float t = Time.time - startBounceBack;
			
			// Scale is 1 − A·cos(f·t)·exp(−t²/λ²), which starts at 1 − A when t = 0 and oscillates
			// with shrinking amplitude. After 1.25 s it is forced back to exactly one.
			float scale = 1-amplitude*Mathf.Cos(frequency*t) * Mathf.Exp(-Mathf.Pow(t,2)/Mathf.Pow(lambda,2));
			bounceBack.localScale = new Vector3(scale,scale,scale);
			if (t > 1.25f) {
				bounceBack.localScale = Vector3.one;
				bounceBack = null;
			}
		}
	}
}
