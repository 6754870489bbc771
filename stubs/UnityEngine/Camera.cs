// A plain stand-in for the Unity engine, not Unity itself: an orthographic camera, textures and what draws (nothing is drawn).
using StbImageSharp;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        const float screenWidth = 800, screenHeight = 600;

        public float orthographicSize = 5;    // half the view's height in world units

        public Camera() => main = this;

        public static Camera main { get; private set; }

        // The ray through the world point under the screen point, pointing into the screen.
        public Ray ScreenPointToRay(Vector3 p)
        {
            var c = transform.position;
            var k = 2 * orthographicSize / screenHeight;
            return new Ray(new Vector3(c.x + (p.x - screenWidth / 2) * k, c.y + (p.y - screenHeight / 2) * k, c.z), new Vector3(0, 0, 1));
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            var c = transform.position;
            var k = screenHeight / (2 * orthographicSize);
            return new Vector3((w.x - c.x) * k + screenWidth / 2, (w.y - c.y) * k + screenHeight / 2, w.z - c.z);
        }
    }

    public class Texture2D : Object
    {
        Color32[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public int width { get; private set; }
        public int height { get; private set; }

        // Row 0 is at the bottom, as Unity gives them.
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();

        internal void Load(ImageResult image)
        {
            width = image.Width;
            height = image.Height;
            pixels = new Color32[width * height];
            for (var j = 0; j < height; j++)
                for (var i = 0; i < width; i++)
                {
                    var k = ((height - 1 - j) * width + i) * 4;
                    pixels[i + j * width] = new Color32(image.Data[k], image.Data[k + 1], image.Data[k + 2], image.Data[k + 3]);
                }
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D texture, byte[] data)
        {
            texture.Load(ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha));
            return true;
        }
    }

    public class SpriteRenderer : Behaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }
}
