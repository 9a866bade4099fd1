// Stand-in for Unity's UnityEngine.Sprite: a rectangle of a texture with a pivot; a blank 100x100 placeholder when made without one.
namespace UnityEngine
{
    /// <summary>
    /// Unity's Sprite has no public constructor; its sprites come only from assets or from
    /// Sprite.Create.
    /// </summary>
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }   // in pixels from the rect's bottom-left corner, as in Unity
        public float pixelsPerUnit { get; private set; } = 100f;

        // Placeholder for a sprite asset that is not in the project.
        public Sprite()
        {
            texture = new Texture2D();
            rect = new Rect(0f, 0f, texture.width, texture.height);
            pivot = rect.size * 0.5f;
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }
    }
}
