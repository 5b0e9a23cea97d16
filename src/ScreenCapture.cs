using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuavoNor
{
    /// <summary>
    /// Writes the screen to a PNG under the temporary cache folder. Poll IsDone before reading the
    /// file.
    /// </summary>
    public class ScreenCapture : BaseBehaviour
    {
		public override void OnAwake()
        {
            texture = null;
            IsDone = false;
            fileName = string.Empty;
        }

        public bool IsDone { get; private set; }

        public Texture2D GetTexture() { return texture; }

        public void StartCapture(string name)
        {
            fileName = name;
            IsDone = false;
            StartCoroutine(startCapture());
        }

        public string GetPath()
        {
            return Application.temporaryCachePath + "/" + CaptureDirectory + fileName + ".png";
        }

        private IEnumerator startCapture()
        {
            // ReadPixels must run after rendering finishes, or it reads an incomplete frame.
            yield return new WaitForEndOfFrame();

            // Create a texture the size of the screen, RGB24 format
            Texture2D screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);

            // Read the pixels from our camera And Store them in a texture
            screenShot.ReadPixels(new Rect(0, 0, screenShot.width, screenShot.height), 0, 0);
            screenShot.Apply();
            // The previous capture's texture is released when this one replaces it.
            if (null != texture) { Destroy(texture); }
            texture = screenShot;

            yield return null;

            // GetPath is read after the yields, so calling StartCapture again before IsDone
            // changes where this capture is saved.
            string directory = System.IO.Path.GetDirectoryName(GetPath());

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Encode the texure into a PNG.
            byte[] bytes = screenShot.EncodeToPNG();
            File.WriteAllBytes(GetPath(), bytes);

            IsDone = true;
        }

		private Texture2D texture;
        private string fileName;
        private static readonly string CaptureDirectory = string.Empty;
	}
}
