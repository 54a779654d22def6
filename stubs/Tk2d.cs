// Stand-in for 2D Toolkit (tk2d), the sprite kit: sprites that keep their colour and scale, the
// animator, and sprites made from a texture.
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
    public Color color = Color.white;
    public Vector3 scale = Vector3.one;
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSpriteAnimator : MonoBehaviour
{
    public float playedFrom = -1f;

    // The sprite on the animator's own object.
    public tk2dBaseSprite Sprite => GetComponent<tk2dBaseSprite>();

    public void PlayFrom(float clipStartTime)
    {
        playedFrom = clipStartTime;
    }
}

public class tk2dSpriteCollectionSize
{
    internal float pixelsPerMeter;

    public static tk2dSpriteCollectionSize PixelsPerMeter(float pixelsPerMeter)
    {
        return new tk2dSpriteCollectionSize { pixelsPerMeter = pixelsPerMeter };
    }
}

public class tk2dSpriteFromTexture : MonoBehaviour
{
    public Texture2D texture;
    // The sprite's size in world units: the texture's pixels over the pixels per meter.
    public Vector2 size;

    public void Create(tk2dSpriteCollectionSize spriteCollectionSize, Texture2D texture)
    {
        this.texture = texture;
        size = new Vector2(texture.width / spriteCollectionSize.pixelsPerMeter, texture.height / spriteCollectionSize.pixelsPerMeter);
    }
}
