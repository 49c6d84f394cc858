using SkiaSharp;

namespace Lorvomex.Detal.Server.Shared.Utilty;

/// <summary>Przetwarzanie zdjęć.</summary>
public static class Image
{
    private const int LowQualitySize = 150;
    private const int LowQualityJpeg = 50;

    /// <summary>Zmniejszona kopia zdjęcia w niskiej jakości (JPEG).</summary>
    public static byte[] LowQuality(byte[] photo)
    {
        using var bitmap = SKBitmap.Decode(photo);
        var scale = Math.Min(1f, (float)LowQualitySize / Math.Max(bitmap.Width, bitmap.Height));
        var info = new SKImageInfo(Math.Max(1, (int)(bitmap.Width * scale)), Math.Max(1, (int)(bitmap.Height * scale)));
        using var small = bitmap.Resize(info, new SKSamplingOptions(SKFilterMode.Linear));
        using var image = SKImage.FromBitmap(small);
        using var data = image.Encode(SKEncodedImageFormat.Jpeg, LowQualityJpeg);
        return data.ToArray();
    }
}
