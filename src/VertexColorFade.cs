/*
 * Fades the alpha of the vertex colours of its object's mesh (darkening planes, countdown digits).
 * The mesh's alpha when first seen is the shown level (1 if it has none). FadeIn fades up to it from
 * where it is (from 0 if the renderer was off) and turns the renderer on; FadeOut fades down to 0 and
 * turns the renderer off at the end; FadeIn(false) is FadeOut. FadeOut2 starts again from fully shown.
 * FadeIn and FadeOut take no arguments so Invoke can call them.
 */
using UnityEngine;

public class VertexColorFade : MonoBehaviour {
	private float fadeTime = 0.25f;
	
	private bool isReady;
	private float shownAlpha = 1.0f;
	private float alpha;
	private float targetAlpha;
	
	void Awake () {
		Ready();
	}
	
	void Ready()
	{
		if(isReady)
		{
			return;
		}
		isReady = true;
		
		MeshFilter filter = GetComponent<MeshFilter>();
		float maxAlpha = 0.0f;
		if(filter != null && filter.sharedMesh != null)
		{
			Color[] colours = filter.sharedMesh.colors;
			for(int i = 0; i<colours.Length; i++)
			{
				maxAlpha = Mathf.Max(maxAlpha, colours[i].a);
			}
		}
		
		shownAlpha = maxAlpha > 0.0f ? maxAlpha : 1.0f;
		alpha = (renderer != null && !renderer.enabled) ? 0.0f : shownAlpha;
		targetAlpha = alpha;
	}
	
	public void FadeIn()
	{
		Ready();
		if(renderer != null && !renderer.enabled)
		{
			alpha = 0.0f;
			SetAlpha(alpha);
			renderer.enabled = true;
		}
		targetAlpha = shownAlpha;
	}
	
	public void FadeIn(bool show)
	{
		if(show)
		{
			FadeIn();
		}
		else
		{
			FadeOut();
		}
	}
	
	public void FadeOut()
	{
		Ready();
		targetAlpha = 0.0f;
		if(alpha <= 0.0f && renderer != null)
		{
			renderer.enabled = false;
		}
	}
	
	public void FadeOut2()
	{
		Ready();
		alpha = shownAlpha;
		SetAlpha(alpha);
		targetAlpha = 0.0f;
	}
	
	void Update () {
		if(alpha == targetAlpha)
		{
			return;
		}
		
		alpha = Mathf.MoveTowards(alpha, targetAlpha, shownAlpha/fadeTime*Time.deltaTime);
		SetAlpha(alpha);
		
		if(alpha <= 0.0f && renderer != null)
		{
			renderer.enabled = false;
		}
	}
	
	void SetAlpha(float a)
	{
		MeshFilter filter = GetComponent<MeshFilter>();
		if(filter == null)
		{
			return;
		}
		
		Mesh mesh = filter.mesh;
		Color[] colours = mesh.colors;
		if(colours.Length != mesh.vertexCount)
		{
			colours = new Color[mesh.vertexCount];
			for(int i = 0; i<colours.Length; i++)
			{
				colours[i] = Color.white;
			}
		}
		
		for(int i = 0; i<colours.Length; i++)
		{
			colours[i].a = a;
		}
		mesh.colors = colours;
	}
}
