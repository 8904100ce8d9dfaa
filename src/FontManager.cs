/*
 * Keeps, per font name, the text formats read from the active language's Fonts.swf, and maps any
 * requested format to a stored or nearest one. LoadFontTextures preloads that SWF's textures and,
 * only while the table is empty, fills it from the text fields of its clip named text; later calls
 * preload again but leave the table as it is. Find matches a request against the table through
 * IsEqual and ColorCompare, so the table must be filled before Find is called.
 */
using UnityEngine;
using System.Collections.Generic;
using pumpkin.text;
using System;

public class FontManager  {

    #region SINGLTON
    private static FontManager _instance;

    /// <summary>
    /// Created on first access; every caller shares this one instance and its table.
    /// </summary>
    public static FontManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new FontManager();
            }
            return _instance;
        }
    }
    #endregion

    /// <summary>
    /// Maps a font name to every format seen for it, in child order; duplicate formats are kept.
    /// </summary>
    public Dictionary<string, List<TextFormat>> fontsAndFormates = new Dictionary<string, List<TextFormat>>();

    public void LoadFontTextures(Localization.LanguageInfo li)
    {
        pumpkin.swf.MovieClipPlayer.preloadSWFTextures(String.Format("Flash/Localization/{0}/Fonts.swf", Localization.activeLanguage.pathToFont));
        if (fontsAndFormates.Count == 0)
        {
            FillTextFormates(li);
        }
    }
    

    private void FillTextFormates(Localization.LanguageInfo li)
    {
        var mc = Utils.instance.MovieClips.GetMovieClip(String.Format("Flash/Localization/{0}/Fonts.swf", Localization.activeLanguage.pathToFont), "text", MovieClipUtils.ScaleType.None);
       
        for (int i = 0; i < mc.numChildren; i++)
        {
            if (mc.getChildAt(i) is TextField)
            {
                TextField tmp = mc.getChildAt<TextField>(i);


				if(tmp.textFormat.size == 250)
				{
					D.Log(tmp.textFormat.color);
				}

                    // The first format for a font creates its list, so every key holds at least
                    // one format.
                    if (fontsAndFormates.ContainsKey(tmp.textFormat.font))
                    {
                        fontsAndFormates[tmp.textFormat.font].Add(tmp.textFormat);
                    }
                    else
                    {
                        fontsAndFormates.Add(tmp.textFormat.font, new List<TextFormat>());
                        fontsAndFormates[tmp.textFormat.font].Add(tmp.textFormat);
                    }
                
            }
        }


    }

    /// <summary>
    /// An exact match on bold, color, italic and size wins. Otherwise a copy of the nearest size
    /// wins, e.g. a request for 20 among 18 and 24 picks 18, and ties keep the first seen. An
    /// unknown font searches all fonts. The searched set must hold at least one format.
    /// </summary>
    public pumpkin.text.TextFormat Find(pumpkin.text.TextFormat tf)
    {
        float tmp = 9999;
        TextFormat t = null;
        TextFormat res = null;
        Color c = tf.color;
        // Without the font as a key, the formats of all fonts compete, each list taken in the
        // dictionary's key order.
        if (fontsAndFormates.ContainsKey(tf.font))
        {
            foreach (TextFormat item in fontsAndFormates[tf.font])
            {
                // A later exact match replaces an earlier one, so the last exact match is
                // returned; exact matches never take part in the nearest-size race.
                if (IsEqual(item, tf))
                {
                    res = item;
                    res.align = tf.align;
                }
                else if (Mathf.Abs(tf.size - item.size) < tmp)
                {
                    // Strict less-than keeps the first of equal distances: with 18 and 22 for a
                    // request of 20, 18 stays.
                    tmp = Mathf.Abs(tf.size - item.size);
                    t = item;
                }
            }
        }
        else
        {
            foreach (var font in fontsAndFormates.Keys)
            {
                foreach (TextFormat item in fontsAndFormates[font])
                {
                    if (IsEqual(item, tf))
                    {
                        res = item;
                        res.align = tf.align;
                    }
                    else if (Mathf.Abs(tf.size - item.size) < tmp)
                    {
                        tmp = Mathf.Abs(tf.size - item.size);
                        t = item;
                    }
                }
            }
        }
        if (res == null)
        {
            // The nearest format is copied, so the request's color does not change the stored one.
            res = new TextFormat();
            res.font = t.font;
            res.size = t.size;
            res.bold = t.bold;
            res.italic = t.italic;
            res.align = tf.align;
        }
        // The result always carries the request's color, whichever branch produced it.
        res.color = c;
        return res;
    }


    /// <summary>
    /// Alignment and font are not compared; the font is matched by the dictionary lookup, or not at
    /// all when every font is searched.
    /// </summary>
    private bool IsEqual(TextFormat x, TextFormat y)
    {
        if (x.bold == y.bold)
        {
            if (x.color == y.color || ColorCompare(x.color, y.color))
            {
                if (x.italic == y.italic)
                {
                    if (x.size == y.size)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    private bool ColorCompare(Color x, Color y)
    {
        bool res = false;
        // Each channel is rounded to two places, so 0.504 and 0.496 both become 0.5 and match,
        // while 0.506 and 0.494 become 0.51 and 0.49 and do not.
        if (System.Math.Round(x.r, 2) == System.Math.Round(y.r, 2) && System.Math.Round(x.g, 2) == System.Math.Round(y.g, 2) && System.Math.Round(x.b, 2) == System.Math.Round(y.b, 2) && System.Math.Round(x.a, 2) == System.Math.Round(y.a, 2))
        {
            res = true;
        }
        return res;
    }    
}
