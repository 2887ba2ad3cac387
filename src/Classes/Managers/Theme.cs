/*
 * Loads a theme's sprites in two batches and assigns them to the public sprite fields once a batch
 * is done. Init queues the thumbnail and thumbshot, and Apply queues both templates and both
 * backgrounds and stores a callback. Each request either reuses a non-null sprite cached in
 * m_arrSprites or downloads one, and then decrements the shared m_nExpected counter. When the
 * counter reaches zero, every cached sprite is copied into its field and the stored callback runs.
 * Because Init and Apply share that counter, calls whose requests overlap complete together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Theme
{
    public string Id;

    public string Name;

    public string Tag;

    public string Description;

    public Color[] TextColors;

    public Color[] Colors;

    public Color[] BackgroundColors;

    public Color[] AlternativeColors;

    public Sprite LeftTemplate;

    public Sprite RightTemplate;

    public Sprite Background;

    public Sprite Thumbnail;

    public Sprite ThumbShot;

    public Sprite GameplayBackground;

    public int Price;

    public bool Bought;

    public bool NewTheme;

    /// <summary>
    /// Cache keyed by fixed names such as "template_left"; a non-null entry lets later calls skip
    /// the download.
    /// </summary>
    public Dictionary<string, Sprite> m_arrSprites;

    public Theme(string templateString, string tagString, string backgroundString, string gameplayString, string thumbnailString, string thumbShotString)
    {
        m_strTemplate = templateString;
        Tag = tagString;
        m_strBackground = backgroundString;

        m_strThumbnail = thumbnailString;
        m_strThumbShot = thumbShotString;
        m_strGameplay = gameplayString;
        m_arrSprites = new Dictionary<string, Sprite>();
    }

    public void Init()
    {
        // Requests are counted before they start, so a cached hit that completes at once cannot
        // bring the counter to zero while other requests are still queued.
        m_nExpected += 2;

        // Try to download it
        TryDownloadTexture("thumbnail", "thumbnails/" + m_strThumbnail);
        TryDownloadTexture("thumbshot", "thumbshots/" + m_strThumbShot);
    }

    public void Apply(Util.GenericCallback callback)
    {
        m_nExpected += 4;
        // The callback is stored before any request starts because cached requests finish inline
        // and may reach zero right away.
        m_callback = callback;

        // Try to download it
        TryDownloadTexture("template_left", "shapes/" + m_strTemplate + "_left");
        TryDownloadTexture("template_right", "shapes/" + m_strTemplate + "_right");
        TryDownloadTexture("background", "backgrounds/" + m_strBackground);
        TryDownloadTexture("gameplayBackground", "backgrounds/" + m_strGameplay);
    }

    private void TryDownloadTexture(string key, string path)
    {
            if (m_arrSprites.ContainsKey(key) && m_arrSprites[key] != null)
            {
                IncreaseDownloads();
            }
            else
            {
                ConnectionManager.GetInstance().GetTextureWithStorage("https://themes.example/config/training/themes", string.Empty, path, ".png",
                (obj) =>
                {
                    if(obj != null)
                    {
                        Texture2D texture = obj as Texture2D;

                        // Uses the whole texture as the sprite rect, with the pivot at its centre.
                        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * .5f);

                        if (m_arrSprites.ContainsKey(key))
                        {
                            m_arrSprites[key] = sprite;
                        }
                        else
                        {
                            m_arrSprites.Add(key, sprite);
                        }
                    }

                    // Runs even when obj is null, so a failed download still lets the batch
                    // finish; that key keeps any earlier sprite or stays absent.
                    IncreaseDownloads();
                });
            }
    }

    private void IncreaseDownloads()
    {
        m_nExpected--;

        // Example: Init and then Apply before anything returns gives 2 + 4 = 6, so the callback
        // runs only after the sixth completion.
        if (m_nExpected == 0)
        {
            string[] arrKeys = new string[m_arrSprites.Count];
            m_arrSprites.Keys.CopyTo(arrKeys, 0);

            if (m_arrSprites.ContainsKey("thumbnail"))
            {
                Thumbnail = m_arrSprites["thumbnail"];
            }

            if (m_arrSprites.ContainsKey("thumbshot"))
            {
                ThumbShot = m_arrSprites["thumbshot"];
            }

            if (m_arrSprites.ContainsKey("template_left"))
            {
                LeftTemplate = m_arrSprites["template_left"];
            }

            if (m_arrSprites.ContainsKey("template_right"))
            {
                RightTemplate = m_arrSprites["template_right"];
            }

            if (m_arrSprites.ContainsKey("background"))
            {
                Background = m_arrSprites["background"];
            }

            if (m_arrSprites.ContainsKey("gameplayBackground"))
            {
                GameplayBackground = m_arrSprites["gameplayBackground"];
            }

            // m_callback is never cleared, so a later Init batch that reaches zero runs it again.
            if (m_callback != null)
            {
                m_callback();
            }
        }
    }

    public override string ToString()
    {
        return "THEME(" + Id + ", " + Name + ", " + Price + ", " + Bought + ")";
    }

    int m_nExpected = 0;

    Util.GenericCallback m_callback;

    string m_strTemplate;

    string m_strBackground;

    string m_strThumbnail;

    string m_strThumbShot;

    string m_strGameplay;
}
