/// <summary>
/// Wraps a flat color array with its width and height so single pixels can be read by coordinate.
/// The array is indexed row by row, and out-of-range coordinates are clamped to the nearest edge.
/// For example, with width 4 and height 3, getPixelColor(5, -1) reads (3, 0), which is index 3.
/// </summary>
public class BitmapData
{
    public int height;

    private UnityEngine.Color[] pixels;

    public int width;

    public BitmapData(UnityEngine.Color[] _pixels, int _width, int _height)
    {
        this.height = _height;
        this.width = _width;
        this.pixels = _pixels;
    }

    public BitmapData(UnityEngine.Texture2D texture)
    {
        this.height = texture.height;
        this.width = texture.width;
        this.pixels = texture.GetPixels();
    }

    public UnityEngine.Color getPixelColor(int x, int y)
    {
        if (x >= this.width)
        {
            x = this.width - 1;
        }
        if (y >= this.height)
        {
            y = this.height - 1;
        }
        if (x < 0)
        {
            x = 0;
        }
        if (y < 0)
        {
            y = 0;
        }
        return this.pixels[(y * this.width) + x];
    }
}
