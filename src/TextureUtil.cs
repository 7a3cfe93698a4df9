using UnityEngine;
using UnityEngine.UI;

public class TextureUtil : MonoBehaviour
{
    public enum ImageFilterMode : int
    {
        Nearest = 0,
        Biliner = 1,
        Average = 2
    }

    /// <summary>
    /// Reads mip 0 of pSource, so the source texture must be readable. Builds an RGBA32 result with
    /// no mipmaps. Width and height are truncated to int.
    /// </summary>
    public static Texture2D ResizeTexture(Texture2D pSource, ImageFilterMode pFilterMode, float xWidth, float xHeight)
    {
        int i;

        Color[] aSourceColor = pSource.GetPixels(0);
        Vector2 vSourceSize = new Vector2(pSource.width, pSource.height);

        Texture2D oResult = new Texture2D((int)xWidth, (int)xHeight, TextureFormat.RGBA32, false);
        int xLength = (int)xWidth * (int)xHeight;

        Color[] aColor = new Color[xLength];

        // Source pixels per output pixel. For example, shrinking 256 wide to 64 wide gives 4.0.
        Vector2 vPixelSize = new Vector2(vSourceSize.x / xWidth, vSourceSize.y / xHeight);

        //수식 단순화를 위하여 while문 대신 for문 사용
        Vector2 vResultReltivePos;
        for (i = 0; i < xLength; i++)
        {
            // Splits the flat index row by row. With a width of 64, i = 130 gives x 2 and y 2.
            float mX = i % (int)xWidth;
            float mY = i / (int)xWidth;

            // Maps the output pixel into source space. Output x 2 of 64 on a 256-wide source gives
            // 8.0.
            vResultReltivePos.x = mX / xWidth * vSourceSize.x;  //Relative Pivot
            vResultReltivePos.y = mY / xHeight * vSourceSize.y; //Relative Pivot

            if (pFilterMode == ImageFilterMode.Nearest)
            {
                vResultReltivePos.x = Mathf.Min(Mathf.Round(vResultReltivePos.x), vSourceSize.x - 1);
                vResultReltivePos.y = Mathf.Min(Mathf.Round(vResultReltivePos.y), vSourceSize.y - 1);

                int xSourceIndex = (int)(vResultReltivePos.y * vSourceSize.x + vResultReltivePos.x);

                aColor[i] = aSourceColor[xSourceIndex];
            }
            else if (pFilterMode == ImageFilterMode.Biliner)
            {
                // Fractional weights. A position of 8.25 gives ru 0.25, which blends 75% of the
                // floor pixel with 25% of the ceil pixel.
                float ru = vResultReltivePos.x - Mathf.Floor(vResultReltivePos.x);
                float rv = vResultReltivePos.y - Mathf.Floor(vResultReltivePos.y);

                // These are the four neighbours. On a whole-number position, floor equals ceil, so
                // all four are the same pixel.
                int P1 = (int)(Mathf.Floor(vResultReltivePos.y) * vSourceSize.x + Mathf.Floor(vResultReltivePos.x));
                int P2 = (int)(Mathf.Floor(vResultReltivePos.y) * vSourceSize.x + Mathf.Min(Mathf.Ceil(vResultReltivePos.x), vSourceSize.x - 1));
                int P3 = (int)(Mathf.Min(Mathf.Ceil(vResultReltivePos.y), vSourceSize.y - 1) * vSourceSize.x + Mathf.Floor(vResultReltivePos.x));
                int P4 = (int)(Mathf.Min(Mathf.Ceil(vResultReltivePos.y), vSourceSize.y - 1) * vSourceSize.x + Mathf.Min(Mathf.Ceil(vResultReltivePos.x), vSourceSize.x - 1));

                aColor[i] = Color.Lerp(Color.Lerp(aSourceColor[P1], aSourceColor[P2], ru), Color.Lerp(aSourceColor[P3], aSourceColor[P4], ru), rv);
            }
            else if (pFilterMode == ImageFilterMode.Average)
            {
                // The box covers one output pixel's footprint around the position, clamped to the
                // source. Position 8 with a pixel size of 4 spans x 6 up to 10, exclusive.
                int minX = (int)Mathf.Max(Mathf.Floor(vResultReltivePos.x - vPixelSize.x * 0.5f), 0);
                int maxX = (int)Mathf.Min(Mathf.Ceil(vResultReltivePos.x + vPixelSize.x * 0.5f), vSourceSize.x);
                int minY = (int)Mathf.Max(Mathf.Floor(vResultReltivePos.y - vPixelSize.y * 0.5f), 0);
                int maxY = (int)Mathf.Min(Mathf.Ceil(vResultReltivePos.y + vPixelSize.y * 0.5f), vSourceSize.y);

                Color aColorTemp = new Color();
                float iColorCount = 0;

                for (int y = minY; y < maxY; y++)
                {
                    for (int x = minX; x < maxX; x++)
                    {
                        aColorTemp += aSourceColor[(int)(y * vSourceSize.x + x)];
                        iColorCount += 1;
                    }
                }

                aColor[i] = aColorTemp / iColorCount;
            }
        }

        // Apply uploads the pixels; without it the new pixels are not used for rendering.
        oResult.SetPixels(aColor);
        oResult.Apply();

        return oResult;
    }

    public static Sprite GetSpriteFromByte(byte[] data)
    {
        // LoadImage resizes the texture to the decoded image, so the 0x0 size is replaced.
        Texture2D texture = new Texture2D(0, 0);
        if (!texture.LoadImage(data))
        {
            return null;
        }
        Rect rect = new Rect(0, 0, texture.width, texture.height);
        // The sprite covers the whole image, with a centred pivot and 100 pixels per unit.
        return Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), 100f);
    }
}
