/*
 * Classifies the screen into one of five aspect ratios by dividing the long side by the short
 * side, so portrait and landscape give the same result.
 */
using UnityEngine;
using System;

public class ScreenUtils 
{
	[Serializable]
	public enum AspectRatio {
		RATIO_4_3, // 576 / 432
		RATIO_3_2, // 480 / 320
		RATIO_16_10, // 1280 / 800
		RATIO_15_9, // 960 / 540
		RATIO_16_9 // 1280 / 720
	}
	
	[Serializable]
	public class BaseResolution {
		public AspectRatio m_aspectRatio;
		public int m_width;
		public int m_height;
	}
	
	public static AspectRatio GetAspectRatio ()
	{
		AspectRatio aspectRatio = AspectRatio.RATIO_3_2;

		float currentWidth = Screen.width;
		float currentHeight = Screen.height;
		//en android la orientacion detecta diferente en los emuladores, de eso encima los moviles que he probado no tienen el tamaño correcto
		if (currentWidth > currentHeight) {
		
			// Swaps so width is the short side: 1280 x 720 becomes 720 wide and 1280 high.
			currentWidth = Screen.height;
			currentHeight = Screen.width;
		}
				
		// The ratio is at least 1: 1024 x 768 gives 1.33 (4:3), exactly 1.5 reaches the final else
		// (3:2), and 1280 x 720 gives 1.78 (16:9).
		float ratio = currentHeight / currentWidth;
		
		if (ratio < 1.5f)
		{
			aspectRatio = AspectRatio.RATIO_4_3;
		}
		else if (ratio > 1.5f)
		{
			// Only exactly 1.6f maps to 16:10; any other value above 1.5 and under 1.71, such as
			// 1280 x 768 at 1.67, maps to 15:9.
			if (ratio == 1.6f)
			{
				aspectRatio = AspectRatio.RATIO_16_10;
			}
  			else if (ratio < 1.71f)
			{
				aspectRatio = AspectRatio.RATIO_15_9;
			}
			else
			{
				aspectRatio = AspectRatio.RATIO_16_9;
			}
		}
		else
		{
			aspectRatio = AspectRatio.RATIO_3_2;
		}
		
		return aspectRatio;
	}
}
