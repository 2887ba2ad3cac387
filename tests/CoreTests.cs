/*
 * Exercises standalone pieces without a running game: the byte format of multiplayer messages, the
 * PlayerPrefs object serializer, and the texture helpers' posterize and resize.
 */
using System;
using UnityEngine;
using Xunit;

public class CoreTests
{
    [Fact]
    public void MultiplayerMessageRoundTripsAndRejectsBadLengths()
    {
        var init = new MultiplayerMessage("Ann", new[] { 1, 2, 3 }, new[] { 4 });
        var back = new MultiplayerMessage(init.ToByteArray());
        // The Init parsed from bytes must equal the one built from fields, so every field has to
        // survive the round trip.
        Assert.Equal(init, back);
        Assert.Equal(MultiplayerMessage.MessageType.Init, back.Type);

        byte[] bytes = new MultiplayerMessage("Bob", 7, PowerupManager.PowerupType.Slow).ToByteArray();
        BitConverter.GetBytes(1000).CopyTo(bytes, 4);   // name length past the end
        // Assert.Throws accepts only this exact exception type, so a parse that fails with any
        // other type fails here.
        Assert.Throws<ArgumentOutOfRangeException>(() => new MultiplayerMessage(bytes));
    }

    public class Saved { public int Score; public string Name; }

    [Fact]
    public void PlayerPrefsSerializerKeepsAnObject()
    {
        Play.Start();
        PlayerPrefsSerializer.SetObject("SAVED", new Saved { Score = 12, Name = "Ann" });
        var back = PlayerPrefsSerializer.GetObject<Saved>("SAVED");
        Assert.Equal(12, back.Score);
        Assert.Equal("Ann", back.Name);
        // A key that was never written gives null rather than an exception.
        Assert.Null(PlayerPrefsSerializer.GetObject<Saved>("MISSING"));
    }

    [Fact]
    public void ImageProcessorPosterizesAndResizes()
    {
        var tex = new Texture2D(8, 8);
        for (int x = 0; x < 8; x++)
            for (int y = 0; y < 8; y++)
                tex.SetPixel(x, y, new Color(x / 8f, y / 8f, 0.5f, 1));
        Texture2D poster = ImageProcessor.Posterize(tex, 2, false);
        foreach (Color c in poster.GetPixels())
            Assert.Contains(Mathf.Round(c.r * 100) / 100, new[] { 0f, 0.65f });
        Texture2D small = ImageProcessor.ResizeTexture(tex, ImageProcessor.ImageFilterMode.Nearest, 4, 2);
        Assert.Equal(4, small.width);
        Assert.Equal(2, small.height);
        // a wide picture keeps its circle in the middle; upscaling reaches the last pixel
        Color[] wide = ImageProcessor.Posterize(new Texture2D(8, 2)).GetPixels();
        Assert.Equal(new[] { 0f, 1f }, new[] { wide[0].a, wide[4].a });
        foreach (var mode in new[] { ImageProcessor.ImageFilterMode.Nearest, ImageProcessor.ImageFilterMode.Biliner })
            Assert.Equal(tex.GetPixels()[63], ImageProcessor.ResizeTexture(tex, mode, 32, 32).GetPixels()[32 * 32 - 1]);
    }
}
