/*
 * Measures a UI Text's preferred size with one shared TextGenerator, and sets a RectTransform's
 * size delta when it isn't null.
 */
using UnityEngine.UI;
using UnityEngine;

namespace UtilExtend
{
	public static class TextPanelExtend
	{
		/// <summary>
		/// Both measuring methods reuse this one generator instead of making a new one per call.
		/// </summary>
		private static TextGenerator generator = new TextGenerator();
		
		public static float GetPreferredHeight(this Text text)
		{
			// Measures at the text's current rect width, so line wrapping matches its layout.
			var settings = text.GetGenerationSettings(new Vector2(text.rectTransform.rect.width, 1000));
			
			return generator.GetPreferredHeight(text.text, settings);
		}
		
		public static float GetPreferredWidth(this Text text)
		{
			var settings = text.GetGenerationSettings(new Vector2(1000, 1000));
			return generator.GetPreferredWidth(text.text, settings);
		}
	}
	
	public static class RecTransformPanelExtend
	{
		public static void setContentSize(this RectTransform rtf, Vector2 size) 
		{
			if (rtf != null) {
				rtf.sizeDelta = size;
			}
		}
	}
	
	
}
