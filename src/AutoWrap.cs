/*
 * Fits the text of a TextMesh or BitmapText on the same GameObject into the textRegion box by
 * adding line breaks and shrinking character size. Setup runs once: it captures the component, its
 * text and its starting size, and scales textRegion by UI.GetUIScale. Apply then re-reads the text
 * unless told to reuse it and chooses between wrapping and scaling. For TextMesh, WordWrap
 * estimates a per-line character budget and ScaleText shrinks the text until the renderer bounds
 * fit. For BitmapText, widths are measured by rebuilding the text. Each TextMesh in minimizeList
 * caps this text's final size.
 */
using UnityEngine;

public class AutoWrap : MonoBehaviour 
{
	
	private bool isTextMesh = false;
	private bool isBitmapText = false;
	
	private TextMesh textMesh;
	private BitmapText bitmapText;
	
	private string originalText;
	
	public Vector2 textRegion = new Vector2(500f, 250f);
	
	private float originalSize;
	
	private bool isSetup = false;
	
	private float lastReset = 0f;
	
	public bool alwaysWrap = true;
	[Range(0f, 1f)]
	public float wrapThreshold = 0.5f;

	private bool wordWrap = true;
		
	// Use this for initialization
	void Start () 
	{
		if(!isSetup)
			Setup();
	}
	
	private void Setup()
	{
		isSetup = true;
		
		// isSetup lets this run only once; a second run would scale the region again.
		textRegion *= UI.GetUIScale();
		
		if(gameObject.GetComponent<TextMesh>())
		{
			isTextMesh = true;
			textMesh = gameObject.GetComponent<TextMesh>();
			originalText = textMesh.text;
			originalSize = textMesh.characterSize;
			
			Apply();
		}
		else if(gameObject.GetComponent<BitmapText>())
		{
			isBitmapText = true;
			bitmapText = gameObject.GetComponent<BitmapText>();
			originalText = bitmapText.text;
			originalSize = bitmapText.characterSize;
		}
	}
	
	public void ResetSize()
	{
		// Calls within 0.01 s of the last reset, including the one Apply records, are ignored.
		// Only a TextMesh size is restored.
		if (Time.time > lastReset + 0.01f)
		{
			lastReset = Time.time;
			if (textMesh != null)
				textMesh.characterSize = originalSize;
		}
	}

	public TextMesh[] minimizeList;
	
	public void Apply(bool useOldText = false)
	{
		if(!isSetup)
			Setup();
		
		// Passing useOldText keeps the captured source, so text that already holds inserted
		// newlines is not taken as the new source.
		if (!useOldText)
		{
			if(isTextMesh)
				originalText = textMesh.text;
			else if(isBitmapText)
				originalText = bitmapText.text;
		}
		
		wordWrap = alwaysWrap;
		
		if(isTextMesh)
		{
			lastReset = Time.time;
			// Restoring the starting size means every Apply fits from the same size rather than
			// shrinking an already shrunk text further.
			textMesh.characterSize = originalSize;
			
			if (minimizeList != null && minimizeList.Length > 0)
			{
				for(int i = 0 ; i < minimizeList.Length ; i++)
				{
					// Linked AutoWraps go back to their starting size before ScaleText caps this
					// size at theirs.
					if (minimizeList[i].GetComponent<AutoWrap>())
						minimizeList[i].GetComponent<AutoWrap>().ResetSize();
				}
			}
			
			if(wordWrap)
				WordWrap();
			
			ScaleText();
		}
		else if(isBitmapText)
		{
			if(wordWrap)
				WordWrapBitmap();
			else
				ScaleTextBitmap(true);
			
		}
	}
	
	public void DelayApply()
	{
		Apply();
	}

	void WordWrap()
	{
		// Text that already contains explicit line breaks is left as is.
		if (!originalText.Contains("\n"))
		{
			string[] words = originalText.Split(' ');
			
			string newText = string.Empty;
			string oldText = string.Empty;
			
			int count = 0;
			
			// The line budget in characters compares region width with characterSize times
			// fontSize. For example, width 500 at scale 1, characterSize 0.1 and fontSize 45 gives
			// 500*45/4.5 = 5000.
			int maxChars = Mathf.RoundToInt(textRegion.x * UI.GetScale() * 45f / (textMesh.characterSize * textMesh.fontSize));
			
			for(int i = 0 ; i < words.Length ; i++)
			{
				if(i > 0)
				{
					count++;
					newText += " ";
				}
				
				// The count includes the separating space. After a break it restarts at the word's
				// own length.
				if(count + words[i].Length > maxChars)
				{
					newText += "\n" + words[i];
					count = words[i].Length;
				}
				else
				{
					newText += words[i];
					count += words[i].Length;
				}
			}

			textMesh.text = newText;	
		}
	}
	
	void WordWrapBitmap()
	{
		string[] words = originalText.Split(' ');
			
		string newText = string.Empty;
		string oldText = string.Empty;
		
		for(int i = 0 ; i < words.Length ; i++)
		{
			if(i > 0)
				newText += " ";
			
			newText += words[i];
			
			// Each growing prefix is rebuilt and measured. If adding a word overflows the scaled
			// width, that word starts a new line after the text kept so far.
			bitmapText.text = newText;
			
			//Check width
			
			bitmapText.RebuildText(true);
			
			if(bitmapText.GetExtents().x > UI.GetScale() * textRegion.x)
			{
					newText = oldText + "\n" + words[i];
			}
			
			oldText = newText;
		}
		
		bitmapText.text = newText;
		bitmapText.RebuildText(true);
	}
	
	void ScaleText()
	{	
		// Each step is 2.5% of the current size, or 1.5 times that when not wrapping. The
		// 1000-step cap bounds both loops.
		float amount = textMesh.characterSize * 0.025f;
		
	
		if(!wordWrap)
			amount *= 1.5f;
		
		int count = 0;
		
		if (wordWrap)
		{
			// Shrinking enlarges the line budget, so the text is rewrapped after every step until
			// its height fits.
			while(renderer.bounds.extents.y > UI.GetScale() * textRegion.y && count < 1000)
			{
				count++;
				
				textMesh.characterSize -= amount;
				
				WordWrap();
			}
		}
		else
		{
			while((renderer.bounds.extents.y > UI.GetScale() * textRegion.y || renderer.bounds.extents.x > UI.GetScale() * textRegion.x) && count < 1000)
			{
				count++;
				textMesh.characterSize -= amount;
			}
			
			// If unwrapped scaling drops below wrapThreshold of the start (for example 0.4 against
			// 0.5), the size is restored and the text is wrapped and scaled with wrapping instead.
			// wordWrap is then cleared again.
			if(textMesh.characterSize/originalSize < wrapThreshold)
			{
				wordWrap = true;
				
				textMesh.characterSize = originalSize;
				
				WordWrap();
				
				ScaleText();
				
				wordWrap = false;
			}
		}

		// The final size never exceeds that of any TextMesh in minimizeList.
		if (minimizeList != null)
		{
			for (int i = 0; i < minimizeList.Length; i++)
			{
				if (minimizeList[i].characterSize < textMesh.characterSize)
					textMesh.characterSize = minimizeList[i].characterSize;
			}
		}
	}
	
	void OnEnable()
	{
		// On the first enable, before Start has run Setup, both flags are false and nothing
		// happens.
		if(isTextMesh)
		{
			Apply(false);
		}
		else if(isBitmapText)
		{
			Invoke("DelayApply", 0.01f);
		}
	}
	
	void ScaleTextBitmap(bool canSplit = true)
	{
		Vector2 extents = bitmapText.GetExtents();
		
		// ratio is the measured width over the allowed width. With 1000 against 400, ratio is 2.5
		// and 1/2.5 = 0.4 < 0.5, so the text is split. Otherwise the size is divided by ratio and
		// clamped to 0..1.
		float ratio = (extents.x)/(UI.GetScale() * textRegion.x);
		
		if(1f/ratio < wrapThreshold && canSplit)
		{
			SplitOnce();
		}
		else
		{	
			bitmapText.characterSize = Mathf.Clamp01(bitmapText.characterSize/ratio);

			bitmapText.RebuildText(true);
		}
	}
	
	void SplitOnce()
	{
		// The break goes before the first word that takes the text past half its length. Rescaling
		// with canSplit false stops a second split.
		int length = (originalText.Length/2);
		
		string[] words = originalText.Split(' ');
			
		string newText = string.Empty;
		string oldText = string.Empty;
		
		bool didSplit = false;
		
		for(int i = 0 ; i < words.Length ; i++)
		{
			if(i > 0)
				newText += " ";
			
			newText += words[i];
			
			if(newText.Length > length && !didSplit)
			{
				didSplit = true;
				newText = oldText + "\n" + words[i];	
			}
	
			oldText = newText;
		}
		
		bitmapText.text = newText;
		
		bitmapText.RebuildText();
		
		ScaleTextBitmap(false);
	}
	
	public void Reset()
	{
		if(isTextMesh)
		{
			originalText = textMesh.text;
			textMesh.characterSize = originalSize;
		}
		else if(isBitmapText)
		{
			originalText = bitmapText.text;
			bitmapText.characterSize = originalSize;
			bitmapText.RebuildText();
		}
	}
}
