/*
 * Each test builds a small scene in a Scenes.Load callback, runs frames with FrameDriver so the
 * components start, and then measures what they did. It checks mesh bounds, screen rects, the
 * loaded scene name or vertex alpha against worked numbers. Touches go through FrameDriver.Drag
 * and time through RunSeconds, so timings are in game seconds.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The display classes (UI, UIElement, UIText, VertexColorFade, ImportFNT, FloatingScore) as the game's scripts use them.
public class DisplayTests
{
	// Left and right ends of the letters a BitmapText has laid out under its object.
	static float TextWidth(BitmapText text)
	{
		// The width spans every letter mesh, from the leftmost minimum x to the rightmost maximum
		// x, so gaps between letters count as well as the letters themselves.
		var bounds = text.GetComponentsInChildren<MeshFilter>().Select(f => f.mesh.bounds).ToList();
		return bounds.Max(b => b.max.x) - bounds.Min(b => b.min.x);
	}

	[Fact]
	public void BitmapTextLaysOutOneLetterPerAdvance()
	{
		BitmapText text = null;
		Scenes.Load(() =>
		{
			Scenes.Camera();
			text = new GameObject("Label", typeof(BitmapText)).GetComponent<BitmapText>();
			text.font = new GameObject("Font", typeof(ImportFNT)).GetComponent<ImportFNT>();
			text.meshSeed = FrameDriver.MakePrefab(Scenes.Quad("Letter"));
			text.text = "AB";
		});
		FrameDriver.Frame();
		// One child object per laid-out letter.
		Assert.Equal(2, text.transform.childCount);
		float two = TextWidth(text);
		UI.SetText(text, "ABCD");
		FrameDriver.Frame();
		Assert.Equal(4, text.transform.childCount);
		// A zero width here would let the width comparison below pass with nothing drawn.
		Assert.True(two > 0f);
		// Two more letters of the placeholder font, 28 font pixels apart.
		Assert.Equal(two + 2 * 28f * UI.GetScale(), TextWidth(text), 4);
		// Auto-wrapped in a region two words wide, the last word goes to a line of its own.
		AutoWrap wrap = text.gameObject.AddComponent<AutoWrap>();
		// For the wrap to land after the second word, the 300-unit width must fit "AAAA BBBB" but
		// not all three words.
		wrap.textRegion = new Vector2(300f, 250f);
		text.text = "AAAA BBBB CCCC";
		// Apply rewrites the text itself, putting a newline in place of the space before the word
		// that overflows.
		wrap.Apply();
		Assert.Equal("AAAA BBBB\nCCCC", text.text);
	}

	[Fact]
	public void MainMenuButtonCountsAReleaseInsideItsMarginOnly()
	{
		Renderer play = null;
		Scenes.Load(() =>
		{
			Scenes.Camera();
			play = Scenes.Quad("Play").renderer;
			new GameObject("Menu", typeof(MainMenu)).GetComponent<MainMenu>().default_Play = play;
		});
		// Gives the menu's scene load a target that holds only a camera.
		FrameDriver.RegisterScene("map", () => Scenes.Camera());
		FrameDriver.Frame();
		Rect r = FrameDriver.ScreenRect("Play").Value;
		// The release is 60 pixels past the button's top edge, outside its margin, so no load
		// happens and TestScene stays.
		FrameDriver.Drag(r.center.x, r.center.y, r.center.x, r.yMax + 60f);
		FrameDriver.RunSeconds(1.5f);
		Assert.Equal("TestScene", Application.loadedLevelName);
		// A release 20 pixels past the edge is inside the margin, so it counts as a press and
		// "map" loads.
		FrameDriver.Drag(r.center.x, r.center.y, r.center.x, r.yMax + 20f);
		FrameDriver.RunSeconds(0.5f);
		Assert.Equal("map", Application.loadedLevelName);
	}

	[Fact]
	public void UIElementMovesToItsLandscapePlaceWhenTheScreenTurns()
	{
		UIElement element = null;
		Scenes.Load(() =>
		{
			Scenes.Camera();
			new GameObject("Watcher", typeof(OrientationWatcher));
			element = Scenes.Quad("Badge", typeof(UIElement)).GetComponent<UIElement>();
			element.marginX = 100;
			element.marginY = 200;
			element.landscapeScreenPos = new Vector3(1f, 1f, 0f);
			element.landscapeMarginX = -150;
			element.landscapeMarginY = -50;
		});
		FrameDriver.Frame();
		Rect r = FrameDriver.ScreenRect("Badge").Value;
		// In portrait the margins are the centre's own coordinates, 100 and 200 from the
		// bottom-left corner.
		Assert.Equal(100f, r.center.x, 2);
		Assert.Equal(200f, r.center.y, 2);
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		FrameDriver.Frame();
		r = FrameDriver.ScreenRect("Badge").Value;
		// landscapeScreenPos (1,1) anchors the element to the top-right of a 1136 by 640 landscape
		// screen, so margins of -150 and -50 put the centre at (986, 590).
		Assert.Equal(1136f - 150f, r.center.x, 2);
		Assert.Equal(640f - 50f, r.center.y, 2);
	}

	[Fact]
	public void DarkenForegroundFadesItsPlaneOutAndShowsItAgain()
	{
		GameObject plane = null;
		Scenes.Load(() =>
		{
			Scenes.Camera();
			plane = Scenes.Quad("Darken", typeof(VertexColorFade), typeof(DarkenForeground));
		});
		FrameDriver.Frame();
		FrameDriver.Pause(true);
		FrameDriver.Frame();
		Assert.True(plane.renderer.enabled);
		// A range rather than exactly 1 allows for the fade having begun within that frame.
		Assert.InRange(plane.GetComponent<MeshFilter>().mesh.colors[0].a, 0.9f, 1f);
		FrameDriver.RunSeconds(0.3f);
		Assert.Equal(0f, plane.GetComponent<MeshFilter>().mesh.colors[0].a);
		Assert.False(plane.renderer.enabled);
		FrameDriver.Pause(false);
		FrameDriver.Frame();
		Assert.True(plane.renderer.enabled);
		Assert.InRange(plane.GetComponent<MeshFilter>().mesh.colors[0].a, 0.9f, 1f);
	}

	[Fact]
	public void FloatingScoreRisesByItsTextWidthsThenGoes()
	{
		Scenes.Load(() => Scenes.Camera());
		Color col = new Color(0f, 0.5f, 1f, 1f);
		GameObject score = new GameObject("score");
		UIText text = (UIText)score.AddComponent("UIText");
		FloatingScore data = (FloatingScore)score.AddComponent("FloatingScore");
		score.transform.position = new Vector3(0f, 1f, 0f);
		text.font = "_Fonts3/EstrogenComicSonsBigOutline";
		text.pixelSize = 0.4f;
		text.text = "60";
		text.color = col;
		text.restColor = col;
		// The width below is read from a child renderer, so the renderers have to exist before
		// that read.
		text.ResetRenderers("Gui2");
		data.score = 60;
		data.color = col;
		data.restColor = col;
		data.delay = 0.05f;
		data.state = FloatingScore.MainState.WaitForCascade;
		data.distanceAsNumberOfObjectWidth = 1.5f;
		float width = score.GetComponentInChildren<Renderer>().bounds.size.x;
		Assert.True(width > 0f);
		FrameDriver.RunSeconds(0.95f);
		// Starting from y = 1, the score should have risen between 1.4 and 1.5 widths after 0.95
		// s. With a width of 2, that is a y between 3.8 and 4.0.
		Assert.InRange(score.transform.position.y, 1f + 1.4f * width, 1f + 1.5f * width);
		FrameDriver.RunSeconds(0.2f);
		// A destroyed Unity object compares as false, so this checks the score removed itself
		// within 1.15 s in all.
		Assert.False(score);
	}
}
