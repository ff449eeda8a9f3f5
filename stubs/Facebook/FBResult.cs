// Stands in for the Facebook Unity SDK's FBResult: the answer to a call, with the response text (JSON), the error
// (null on success) and, for a picture, the texture.
using UnityEngine;

namespace Facebook
{
	public class FBResult
	{
		readonly string text;
		readonly string error;
		readonly Texture2D texture;

		internal FBResult(string text, string error = null, Texture2D texture = null)
		{
			this.text = text;
			this.error = error;
			this.texture = texture;
		}

		public string Text
		{
			get { return text; }
		}

		public string Error
		{
			get { return error; }
		}

		public Texture2D Texture
		{
			get { return texture; }
		}
	}
}
