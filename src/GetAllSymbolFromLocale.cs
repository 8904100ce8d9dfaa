/*
 * Logs once, at start, every distinct character used by the active language's text strings, in
 * first-seen order: strings "ab" and "bca" give "abc". Other string types and empty texts are
 * skipped.
 */
using UnityEngine;

public class GetAllSymbolFromLocale : MonoBehaviour {
    public string locale;
    private string res = string.Empty;
	// Use this for initialization
	void Start () {
        foreach (string curKey in Localization.activeLanguage.strings.Keys)
        {
            Localization.LocalString value = Localization.activeLanguage.strings[curKey];
            if (value.type == Localization.LocalStringType.text)
            {
                string txt = value.text;
                if (!string.IsNullOrEmpty(txt))
                {
                    foreach (var item in txt.ToCharArray())
                    {
                        if (res.IndexOf(item) == -1)
                        {
                            res += item;
                        }
                    }
                }
            }
        }
        Debug.Log(res);
	}	
}
