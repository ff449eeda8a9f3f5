/*
 * Tests of the game's small animation behaviours: each test builds one or two quads or plain
 * objects in Scenes.Load, sets the behaviour's fields, moves game time forward with Seconds
 * (FrameDriver.RunSeconds) or FrameDriver.Frame, and compares transforms, mesh vertices, colours,
 * renderer and enabled flags with values worked out from those fields. Time.time and
 * Input.acceleration are shared by every test, so clock-based expectations are computed from
 * Time.time at the moment of the check, and the test that changes the tilt puts it back.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The small behaviours: each moves, turns, scales, hides or destroys its object over frames.
public class BehaviourTests
{
	static void Seconds(float s)
	{
		FrameDriver.RunSeconds(s);
	}

	[Fact]
	public void SimpleRotateTurnsAtItsRate()
	{
		GameObject go = null;
		Scenes.Load(() => go = Scenes.Quad("Spinner", typeof(SimpleRotate)));
		Seconds(1f);
		// Expects 10 degrees a second about y, adding up across calls: 10 after one second, 20
		// after two, to one decimal place.
		Assert.Equal(10f, go.transform.eulerAngles.y, 1);
		Seconds(1f);
		Assert.Equal(20f, go.transform.eulerAngles.y, 1);
	}

	[Fact]
	public void SineTranslateSwingsFromWhereItStartedThenStops()
	{
		SineTranslate sine = null;
		Scenes.Load(() =>
		{
			sine = Scenes.Quad("Swing", typeof(SineTranslate)).GetComponent<SineTranslate>();
			sine.transform.position = new Vector3(1f, 0f, 0f);
			sine.amplitude = new Vector3(0.5f, 0f, 0f);
			sine.frequency = new Vector3(Mathf.PI, 0f, 0f);
			sine.duration = 2f;
		});
		sine.Play();
		Seconds(0.5f);
		// The expected 1.5 is the start x plus a full amplitude, 1 + 0.5 · sin(π · 0.5) = 1.5, so
		// the swing is centred on the position set before Play, not on the origin.
		Assert.Equal(1.5f, sine.transform.position.x, 2);
		Seconds(1.6f);
		// That makes 2.1 s in total, past the 2 s duration, so the behaviour has switched itself
		// off.
		Assert.False(sine.enabled);
	}

	[Fact]
	public void SawtoothTranslateSlidesAndWrapsAround()
	{
		SawtoothTranslate saw = null;
		Scenes.Load(() =>
		{
			saw = Scenes.Quad("Cloud", typeof(SawtoothTranslate)).GetComponent<SawtoothTranslate>();
			saw.speed = -1f;
		});
		Seconds(0.5f);
		// Speed −1 moves x by −0.5 in half a second; by 0.75 s it has wrapped, so x is now on the
		// far side, above 1.5.
		Assert.Equal(-0.5f, saw.transform.position.x, 2);
		Seconds(0.25f);
		Assert.True(saw.transform.position.x > 1.5f);
	}

	[Fact]
	public void EllipticalOrbitCirclesAroundItsParent()
	{
		GameObject go = null;
		Scenes.Load(() => go = Scenes.Quad("Orbiter", typeof(EllipticalOrbit)));
		var seen = new System.Collections.Generic.List<Vector3>();
		for (int i = 0; i < 20; i++)
		{
			Seconds(0.1f);
			seen.Add(go.transform.localPosition);
		}
		// The band only checks that the orbit stays near the parent without reaching it, and the x
		// spread above 0.05 that it really travels rather than standing still.
		Assert.All(seen, p => Assert.InRange(p.magnitude, 0.0324f, 0.0751f));
		Assert.True(seen.Max(p => p.x) - seen.Min(p => p.x) > 0.05f);
	}

	[Fact]
	public void SmoothDampRotateSpinsOnceThenGivesBackTheIcon()
	{
		SmoothDampRotate spin = null;
		Renderer icon = null;
		Scenes.Load(() =>
		{
			icon = Scenes.Quad("Icon").renderer;
			spin = Scenes.Quad("Spin", typeof(SmoothDampRotate)).GetComponent<SmoothDampRotate>();
			spin.uiMesh = icon;
		});
		// Checked right after loading: the spinner hides the icon and shows itself; after 2.2 s
		// the roles are swapped back and the behaviour is off.
		Assert.False(icon.enabled);
		Assert.True(spin.renderer.enabled);
		Seconds(0.2f);
		Assert.NotEqual(0f, spin.transform.localEulerAngles.y, 0);
		Seconds(2f);
		Assert.False(spin.enabled);
		Assert.True(icon.enabled);
		Assert.False(spin.renderer.enabled);
	}

	[Fact]
	public void RandomRotationTurnsAboutTheVerticalOnly()
	{
		GameObject go = null;
		Scenes.Load(() => go = Scenes.Quad("Sweet", typeof(RandomRotation)));
		FrameDriver.Frame();
		Quaternion turned = go.transform.localRotation;
		Assert.NotEqual(Quaternion.identity, turned);
		// Turning Vector3.up leaves it unchanged only when the axis is vertical, since the
		// NotEqual check above rules out no turn at all.
		Assert.Equal(0f, (turned * Vector3.up - Vector3.up).magnitude, 3);
	}

	[Fact]
	public void AutoDestructWaitsForItsDurationOrItsParticles()
	{
		GameObject plain = null, fx = null;
		Scenes.Load(() =>
		{
			plain = Scenes.Quad("Pop", typeof(AutoDestruct));
			plain.GetComponent<AutoDestruct>().duration = 0.5f;
			fx = new GameObject("Sparkle", typeof(ParticleSystem), typeof(AutoDestruct));
			fx.GetComponent<ParticleSystem>().duration = 1f;
			fx.GetComponent<AutoDestruct>().duration = 0.5f;
		});
		Seconds(0.4f);
		// Assert.True on a Unity object is false once it is destroyed. The plain quad survives 0.4
		// s and is gone at 0.6 s, past its 0.5 s. The effect with the same 0.5 s is still there at
		// 0.6 s because of its particle system with a 1 s duration, and is gone at 1.1 s.
		Assert.True(plain);
		Seconds(0.2f);
		Assert.False(plain);
		Assert.True(fx);
		Seconds(0.5f);
		Assert.False(fx);
	}

	[Fact]
	public void RenderDelayShowsTheObjectWhenItsTimeComes()
	{
		RenderDelay delay = null;
		Scenes.Load(() =>
		{
			delay = Scenes.Quad("Late", typeof(RenderDelay)).GetComponent<RenderDelay>();
			delay.renderer.enabled = false;
			delay.renderAt = 0.5f;
		});
		Seconds(0.4f);
		// Hidden at 0.4 s, before renderAt 0.5; at 0.6 s the renderer is on and the behaviour has
		// disabled itself.
		Assert.False(delay.renderer.enabled);
		Seconds(0.2f);
		Assert.True(delay.renderer.enabled);
		Assert.False(delay.enabled);
	}

	[Fact]
	public void ThereCanBeOnlyOneKeepsTheFirstCameraAcrossLevels()
	{
		GameObject first = null;
		Scenes.Load(() =>
		{
			first = Scenes.Camera();
			first.AddComponent<ThereCanBeOnlyOne>();
		});
		FrameDriver.RegisterScene("Next", () => Scenes.Camera().AddComponent<ThereCanBeOnlyOne>());
		Application.LoadLevel("Next");
		Seconds(0.1f);
		Assert.True(first);
		// The second level brings its own camera with ThereCanBeOnlyOne; the first camera must
		// survive the level load and be the only camera left, so the newcomer is the one removed.
		Assert.Same(first.camera, Camera.allCameras.Single());
	}

	[Fact]
	public void BouncePopAnimationHidesUntilItsDelayThenBouncesBackToSize()
	{
		BouncePopAnimation pop = null;
		Scenes.Load(() =>
		{
			pop = Scenes.Quad("Star", typeof(BouncePopAnimation)).GetComponent<BouncePopAnimation>();
			pop.hideUntilDelay = true;
			pop.delay = 0.5f;
		});
		FrameDriver.Frame();
		// One frame runs before StartAnimation. With delay 0.5 and hideUntilDelay, the star is
		// hidden at 0.4 s and shown at 0.6 s mid-bounce, its mesh width not yet 1. By 1.8 s the
		// bounce has ended at width 1 and the behaviour is off. The size is read from the mesh
		// vertices, not the transform scale.
		pop.StartAnimation();
		Seconds(0.4f);
		Assert.False(pop.renderer.enabled);
		Seconds(0.2f);
		Assert.True(pop.renderer.enabled);
		Assert.NotEqual(1f, Scenes.Width(pop.GetComponent<MeshFilter>().mesh), 2);
		Seconds(1.2f);
		Assert.False(pop.enabled);
		Assert.Equal(1f, Scenes.Width(pop.GetComponent<MeshFilter>().mesh), 4);
	}

	[Fact]
	public void RotateCandyWobblesUntilStopped()
	{
		RotateCandy candy = null;
		Scenes.Load(() => candy = Scenes.Quad("Candy", typeof(RotateCandy)).GetComponent<RotateCandy>());
		candy.Play();
		Seconds(0.1f);
		float z = Mathf.DeltaAngle(0f, candy.transform.eulerAngles.z);
		// DeltaAngle maps eulerAngles.z, given from 0 to 360, into −180 to 180, so a tilt of 350
		// counts as −10; the band asks for some wobble but under 12.5 degrees.
		Assert.InRange(Mathf.Abs(z), 0.1f, 12.5f);
		candy.Stop();
		// Stop puts the rotation back at once, without waiting for a frame.
		Assert.Equal(Quaternion.identity, candy.transform.rotation);
		Assert.False(candy.enabled);
	}

	[Fact]
	public void ShakeButtonShakesThenSettles()
	{
		ShakeButton shake = null;
		Scenes.Load(() => shake = Scenes.Quad("Button", typeof(ShakeButton)).GetComponent<ShakeButton>());
		shake.Play();
		Seconds(0.05f);
		Assert.NotEqual(Quaternion.identity, shake.transform.localRotation);
		Seconds(0.8f);
		// 0.85 s after Play the shake has settled exactly back to no rotation and switched itself
		// off.
		Assert.Equal(Quaternion.identity, shake.transform.localRotation);
		Assert.False(shake.enabled);
	}

	[Fact]
	public void ShufflePopupTwistTurnsOutAndBack()
	{
		ShufflePopupTwist twist = null;
		Scenes.Load(() => twist = Scenes.Quad("Shuffle", typeof(ShufflePopupTwist)).GetComponent<ShufflePopupTwist>());
		Seconds(0.3f);
		// Part way at 0.3 s, not yet at 315 degrees; after 2.3 s it rests at 315 and is off.
		Assert.InRange(twist.transform.localEulerAngles.y, 0f, 314f);
		Seconds(2f);
		Assert.False(twist.enabled);
		Assert.Equal(315f, twist.transform.localEulerAngles.y, 1);
	}

	[Fact]
	public void SimpleTranslateGlidesToItsTarget()
	{
		SimpleTranslate glide = null;
		Scenes.Load(() => glide = Scenes.Quad("Glide", typeof(SimpleTranslate)).GetComponent<SimpleTranslate>());
		glide.SetTargetPosition(new Vector3(2f, 0f, 0f), 1f);
		Seconds(0.5f);
		// 2 units in 1 s: about halfway, x ≈ 1 to one decimal, at 0.5 s, and exactly 2 at 1.1 s,
		// so it stops on the target rather than overshooting.
		Assert.Equal(1f, glide.transform.position.x, 1);
		Seconds(0.6f);
		Assert.Equal(2f, glide.transform.position.x, 4);
	}

	[Fact]
	public void SineScaleCandyBreathesItsMesh()
	{
		GameObject go = null;
		Scenes.Load(() => go = Scenes.Quad("Breathe", typeof(SineScaleCandy)));
		Seconds(1f);
		float width = Scenes.Width(go.GetComponent<MeshFilter>().mesh);
		// The phase is Time.time itself with no start time subtracted, unlike the lossy variant
		// below, whose phase counts from Play.
		Assert.Equal(1f - 0.1f * Mathf.Sin(1.5f * Time.time), width, 3);
	}

	[Fact]
	public void SineScaleCandyLossyBreathesItsScale()
	{
		SineScaleCandyLossy breathe = null;
		Scenes.Load(() => breathe = Scenes.Quad("Breathe", typeof(SineScaleCandyLossy)).GetComponent<SineScaleCandyLossy>());
		FrameDriver.Frame();
		breathe.Play();
		float start = Time.time;
		Seconds(1f);
		// Here the phase counts from Play, hence start, and the breathing is read from the
		// transform's scale rather than from the mesh.
		Assert.Equal(1f - 0.1f * Mathf.Sin(1.5f * (Time.time - start)), breathe.transform.localScale.x, 3);
	}

	[Fact]
	public void SnoopySOSThrustsOutAndBack()
	{
		SnoopySOS sos = null;
		Scenes.Load(() => sos = Scenes.Quad("Snoopy", typeof(SnoopySOS)).GetComponent<SnoopySOS>());
		FrameDriver.Frame();
		sos.Play();
		float start = Time.time;
		Seconds(0.125f);
		// From −0.22 toward 0 at a steady rate over 0.25 s: halfway, at 0.125 s, x ≈ −0.11. By
		// 1.325 s it has come back to −0.22 and switched off.
		Assert.Equal(-0.22f + 0.22f * (Time.time - start) / 0.25f, sos.transform.localPosition.x, 3);
		Seconds(1.2f);
		Assert.False(sos.enabled);
		Assert.Equal(-0.22f, sos.transform.localPosition.x, 2);
	}

	[Fact]
	public void TranslateCandyFallsThroughItsWaypointsAndRests()
	{
		TranslateCandy candy = null;
		Scenes.Load(() =>
		{
			candy = Scenes.Quad("Candy", typeof(TranslateCandy)).GetComponent<TranslateCandy>();
			candy.transform.position = new Vector3(0f, 1f, 0f);
		});
		FrameDriver.Frame();
		// Two targets are queued, 0.5 then 0. At 0.2 s the candy is between start and end, and by
		// 3.2 s it rests at 0 and is off.
		candy.SetTargetPosition(new Vector3(0f, 0.5f, 0f));
		candy.SetTargetPosition(new Vector3(0f, 0f, 0f));
		Seconds(0.2f);
		Assert.InRange(candy.transform.position.y, 0.01f, 0.99f);
		Seconds(3f);
		Assert.Equal(0f, candy.transform.position.y, 2);
		Assert.False(candy.enabled);
	}

	[Fact]
	public void PolyTrailMoveToFliesToItsTargetWithItsTrail()
	{
		PolyTrailMoveTo fly = null;
		Scenes.Load(() =>
		{
			GameObject go = Scenes.Quad("Sparkle", typeof(TrailRenderer), typeof(PolyTrailMoveTo));
			go.GetComponent<TrailRenderer>().enabled = false;
			fly = go.GetComponent<PolyTrailMoveTo>();
			fly.lerp = true;
			fly.duration = 0.5f;
		});
		FrameDriver.Frame();
		// The behaviour waits switched off until SetTarget. With lerp over 0.5 s from now, at 0.6
		// s it stands on (1, 1) and has switched its trail on.
		Assert.False(fly.enabled);
		fly.SetTarget(new Vector3(1f, 1f, 0f), Time.time);
		Seconds(0.6f);
		Assert.True(fly.GetComponent<TrailRenderer>().enabled);
		Assert.Equal(1f, fly.transform.position.x, 3);
		Assert.Equal(1f, fly.transform.position.y, 3);
	}

	[Fact]
	public void ScoreBarBackgroundCutsTheBarAtItsFraction()
	{
		ScoreBarBackground bar = null;
		Scenes.Load(() =>
		{
			GameObject go = Scenes.Quad("ScoreBar");
			Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
			// Vertices 0 and 1 form the right end at x = 1, and 2 and 3 the left end at x = 0,
			// with u following x.
			mesh.vertices = new[] { new Vector3(1f, 0f, 0f), new Vector3(1f, 0.1f, 0f), new Vector3(0f, 0f, 0f), new Vector3(0f, 0.1f, 0f) };
			mesh.uv = new[] { new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 0f), new Vector2(0f, 1f) };
			bar = go.AddComponent<ScoreBarBackground>();
		});
		FrameDriver.Frame();
		bar.fac = 0.25f;
		bar.UpdateBar();
		Mesh shown = bar.GetComponent<MeshFilter>().mesh;
		// fac 0.25 pulls the right end in to 1 − 0.25 = 0.75 and leaves the left end alone. Its u
		// goes the other way, 1 + 0.25 = 1.25, so the texture slides rather than squeezes.
		Assert.Equal(0.75f, shown.vertices[0].x, 4);
		Assert.Equal(0.75f, shown.vertices[1].x, 4);
		Assert.Equal(0f, shown.vertices[2].x, 4);
		Assert.Equal(1.25f, shown.uv[0].x, 4);
	}

	[Fact]
	public void MaterialFlashPulsesItsOwnMaterial()
	{
		MaterialFlash flash = null;
		Material shared = null;
		Scenes.Load(() =>
		{
			flash = Scenes.Quad("Glow", typeof(MaterialFlash)).GetComponent<MaterialFlash>();
			shared = flash.renderer.sharedMaterial = new Material(Shader.Find("Particles/Additive"));
		});
		Seconds(0.2f);
		// The behaviour's clock is taken to start one frame after the load, so 0.2 s less one
		// frame delta before now. Since 1 − cos² is sin², the expected alpha is col.a ·
		// sin²(2.5π·t).
		float start = Time.time - 0.2f + Time.deltaTime;
		Color expected = flash.col * (1 - Mathf.Pow(Mathf.Cos((Time.time - start) * 2.5f * Mathf.PI), 2));
		Assert.Equal(expected.a, flash.renderer.material.GetColor("_TintColor").a, 3);
		// Reading renderer.material gives this renderer its own copy, so the pulse never touches
		// the shared material.
		Assert.NotSame(shared, flash.renderer.material);
	}

	[Fact]
	public void VertexColour2TintsTheListedVerticesWithGlow()
	{
		VertexColour2 colour = null;
		Scenes.Load(() =>
		{
			colour = Scenes.Quad("Tinted", typeof(VertexColour2)).GetComponent<VertexColour2>();
			colour.tint = new Color(1f, 0f, 0f, 1f);
			colour.glow = 0.5f;
			colour.vertices = new[] { 0, 1 };
			colour.tint2 = new Color(0.5f, 0.5f, 0.5f, 1f);
			colour.vertices2 = new[] { 1 };
		});
		FrameDriver.Frame();
		Color[] colours = colour.GetComponent<MeshFilter>().mesh.colors;
		// Red boosted by glow 0.5 gives (1, 0, 0, 1) · 1.5 = (1.5, 0, 0, 1.5). Vertex 1, in both
		// lists, is further multiplied by tint2, giving (0.75, 0, 0, 1.5), and vertex 2, in
		// neither list, stays white.
		Assert.Equal(new Color(1.5f, 0f, 0f, 1.5f), colours[0]);
		Assert.Equal(new Color(1.5f, 0f, 0f, 1.5f) * new Color(0.5f, 0.5f, 0.5f, 1f), colours[1]);
		Assert.Equal(Color.white, colours[2]);
	}

	[Fact]
	public void VertexColourExtraPaintsTheListedVertices()
	{
		GameObject go = null;
		Scenes.Load(() =>
		{
			go = Scenes.Quad("Painted", typeof(VertexColourExtra));
			var colour = go.GetComponent<VertexColourExtra>();
			colour.tint = Color.red;
			colour.vertices = new[] { 3 };
		});
		FrameDriver.Frame();
		Color[] colours = go.GetComponent<MeshFilter>().mesh.colors;
		// Only the listed vertex 3 takes the tint; the others keep white.
		Assert.Equal(Color.red, colours[3]);
		Assert.Equal(Color.white, colours[0]);
	}

	[Fact]
	public void ParallaxFollowsTheTilt()
	{
		Parallax layer = null;
		Scenes.Load(() =>
		{
			layer = Scenes.Quad("Background", typeof(Parallax)).GetComponent<Parallax>();
			layer.dummy = new GameObject("Dummy").transform;
		});
		Input.acceleration = new Vector3(0.2f, 0.5f, 0f);
		try
		{
			Seconds(2f);
		}
		finally
		{
			// Input.acceleration is shared by every test, so the tilt is put back to (0, −1, 0)
			// even if the run throws.
			Input.acceleration = new Vector3(0f, -1f, 0f);
		}
		// Expected x is −2 · 0.05 · 1.5 · 0.2 = −0.03 for the 0.2 sideways tilt, while the 0.5
		// tilt on y leaves y at 0.
		Assert.Equal(-2f * 0.05f * 1.5f * 0.2f, layer.transform.localPosition.x, 3);
		Assert.Equal(0f, layer.transform.localPosition.y, 3);
	}

	[Fact]
	public void WarpTextSplitsItsTextIntoBentLetters()
	{
		WarpText warp = null;
		Scenes.Load(() =>
		{
			var seed = FrameDriver.MakePrefab(Scenes.Quad("Letter"));
			var go = new GameObject("Title", typeof(MeshRenderer), typeof(TextMesh), typeof(WarpText));
			TextMesh text = go.GetComponent<TextMesh>();
			text.text = "AB";
			// A Font with no glyphs is a dynamic one, so each letter advances half of fontSize, 10
			// pixels.
			text.font = new Font();
			text.fontSize = 20;
			warp = go.GetComponent<WarpText>();
			warp.meshSeed = seed;
			warp.warp = new[] { new Warp { amplitude = 0.1f, wavelength = 0.1f, phase = 90f } };
		});
		FrameDriver.Frame();
		// The letters replace the text: its own renderer is off, there is one child per letter
		// with B to the right of A, and A's first two vertices sit at different heights.
		Assert.False(warp.renderer.enabled);
		Assert.Equal(2, warp.transform.childCount);
		Mesh a = warp.transform.GetChild(0).GetComponent<MeshFilter>().mesh;
		Mesh b = warp.transform.GetChild(1).GetComponent<MeshFilter>().mesh;
		Assert.True(b.vertices[0].x > a.vertices[0].x);
		Assert.NotEqual(0f, a.vertices[0].y - a.vertices[1].y, 3);
		// A text of the same length with its newline elsewhere rebuilds into its letters.
		TextMesh mesh = warp.GetComponent<TextMesh>();
		// "A\nB" and "AB\n" both have three characters; after rebuilding from each in turn,
		// exactly two letters must remain, so no stale child is left behind.
		mesh.text = "A\nB";
		warp.RebuildText();
		mesh.text = "AB\n";
		warp.RebuildText();
		FrameDriver.Frame();
		Assert.Equal(2, warp.transform.childCount);
	}
}
