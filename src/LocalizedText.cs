/*
 * Swaps the string and font shown by one uGUI Text, TextMeshPro or TextMeshProUGUI component to
 * match a game-wide language. A grid parsed once from a resource into a static field holds one
 * entry per string, with its key in field 0 and one field per language after it, and static
 * GetText overloads read it by number or key for any caller. The language is a static index into
 * languageOrder, set from the system language or stepped by CycleLanguage; RefreshText applies it
 * by choosing a font first, which also decides upper-casing, then the string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameSparks;
using GameSparks.Core;
using GameSparks.Api;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using TMPro;
using UnityEngine.UI;

public class LocalizedText : MonoBehaviour{

    //gameObjects that need to be localized will have a visible text Component
    //The game detects the text Component (uGUI component) and dynamically swaps out the text based on what
    //the current language is. Each component will have a script attached to it.
    // The column is what column position in the .csv file we are accessing
    [UnityEngine.HideInInspector()]
    public Font currentFont; //set to the language specific font
    [UnityEngine.HideInInspector()]
    public TMP_FontAsset currentTMPFont;
    public int column;
    /// <summary>
    /// font2, font3 and noto only replace font slot 0; if several are set, noto wins over font3,
    /// which wins over font2.
    /// </summary>
    public bool font2;
    public bool font3;
    /// <summary>
    /// bubble, cork and titleBubble pick the font list; titleBubble wins, then bubble, then cork,
    /// and with none set fontList is used.
    /// </summary>
    public bool bubble;
    public bool cork;
    public bool titleBubble;
    public bool noto;
    int currentFontIndex = -1;
    TextMeshProUGUI tmprougui;
    TextMeshPro tmpro;
    Text text;
    public bool doNotAutoSet;
    /// <summary>
    /// Each value plus one is the localizedText field for that language, e.g. German (5) reads
    /// field 6; this order differs from languageOrder.
    /// </summary>
    public enum Language
    {
        English,
        ChineseS,
        PortugeseB,
        Russian,
        French,
        German,
        Japanese,
        Italian,
        Spanish,
        Polish,
        Korean,
        Turkish,
        Greek,
        ChineseT

    }
	// Use this for initialization
	void Start () {
        //language stuff only works with Microsoft Excel exports
        //for Unity: "Save As csv" then Save As another format where Unicode is saved properly with | delimiters (not commas);
        //import settings: FileType: TXT, separator: | Text Delimiter: " Encoding: UTF-8
        if (localizedText == null) {
            TextAsset asset = Resources.Load("Localized_Text_UTF8") as TextAsset;
            localizedText = CSVReader.SplitCsvGrid(asset.text);
            CSVReader.DebugOutputGrid(localizedText);
        }

        tmprougui = GetComponent<TextMeshProUGUI>();
        tmpro = GetComponent<TextMeshPro>();
        text = GetComponent<Text>();

        RefreshText();

	}

    //sets the index into languageOrder
    public static void SetLanguageToSystemLanguage() {

        SystemLanguage l = Application.systemLanguage;

        // Maps each handled system language to its languageOrder position, e.g. Portuguese gives
        // 5, which is PortugeseB there; plain Chinese uses traditional at 11 and anything else
        // English at 0.
        switch (l) {
            case SystemLanguage.Korean:
                currentLanguageIndex = 12;
                break;
            case SystemLanguage.French:
                currentLanguageIndex = 2;
                break;
            case SystemLanguage.Italian:
                currentLanguageIndex = 3;
                break;
            case SystemLanguage.German:
                currentLanguageIndex = 4;
                break;
            case SystemLanguage.Spanish:
                currentLanguageIndex = 1;
                break;
            case SystemLanguage.Portuguese:
                currentLanguageIndex = 5;
                break;
            case SystemLanguage.Russian:
                currentLanguageIndex = 6;
                break;
            case SystemLanguage.Polish:
                currentLanguageIndex = 8;
                break;
            case SystemLanguage.Turkish:
                currentLanguageIndex = 9;
                break;
            case SystemLanguage.Japanese:
                currentLanguageIndex = 13;
                break;
            case SystemLanguage.Greek:
                currentLanguageIndex = 7;
                break;
            case SystemLanguage.ChineseSimplified:
                currentLanguageIndex = 10;
                break;
            case SystemLanguage.ChineseTraditional:
                currentLanguageIndex = 11;
                break;
            default:
                if (l == SystemLanguage.English)
                    currentLanguageIndex = 0;
                else if (l == SystemLanguage.Chinese)
                    currentLanguageIndex = 11;
                else
                    currentLanguageIndex = 0;
                break;
        }

        GameManager.AnalyticsEvent("StartupLanguage", new Dictionary<string, object>{
                { "language", Application.systemLanguage.ToString() }
            });
    }

    //refresh text if object is enabled after the fact
    void OnEnable() {
        // On first activation Unity runs this before Start, so the component references are still
        // null and the lookup yields empty, writing nothing; later enables pick up a language
        // change made while the object was inactive.
        RefreshText();
    }

    public void SetColumn(int x) {
        if (column != x) {
            column = x;
            RefreshText();
        }
    }

    void SetCurrentFont(int x) {
        int index = x;

        if (x == 0) {
            if (font2) {
                index = 5;
            }
            if (font3) {
                // toUpper is static, so this turns upper-casing off for every later GetText call
                // until another refresh sets it again.
                toUpper = false;
                index = 6;
            }
            if (noto) {
                index = 2;
            }
        }

        // Loads only when the resolved slot changes; TMP assets use the font name plus a trailing
        // SDF, e.g. slot 4 in fontList loads Fonts/NotoSansCJKsc-Bold SDF.
        if (currentFontIndex != index) {
            if (!bubble && !cork && !titleBubble) {
                currentTMPFont = Resources.Load("Fonts/" + fontList[index] + " SDF") as TMP_FontAsset;
                currentFont = Resources.Load("Fonts/" + fontList[index]) as Font;
            }
            else if (titleBubble) {
                currentTMPFont = Resources.Load("Fonts/" + titlefontList[index] + " SDF") as TMP_FontAsset;
                currentFont = Resources.Load("Fonts/" + titlefontList[index]) as Font;
            }
            else if (bubble) {
                currentTMPFont = Resources.Load("Fonts/" + bubbleFontList[index] + " SDF") as TMP_FontAsset;
            }
            else if (cork) {
                currentTMPFont = Resources.Load("Fonts/" + corkFontList[index] + " SDF") as TMP_FontAsset;
            }
        }

        currentFontIndex = index;
    }

    void SetTextFont() {
        // Slots per language: 1 Japanese; 2 Greek, Russian, Polish and Turkish, the only group
        // that keeps its stored case; 3 traditional Chinese and Korean; 4 simplified Chinese; 0
        // for all others.
        Language l = GetCurrentLanguage();
        if (l == Language.Japanese) {
            SetCurrentFont(1);
            toUpper = true;
        }
        else if(l == Language.Greek || l == Language.Russian || l == Language.Polish || l == Language.Turkish) {
            SetCurrentFont(2);
            toUpper = false;
        }
        else if (l == Language.ChineseT || l == Language.Korean) {
            SetCurrentFont(3);
            toUpper = true;
        }
        else if (l == Language.ChineseS) {
            SetCurrentFont(4);
            toUpper = true;
        }
        else {
            // Set before the call so a font3 object can still turn it off inside SetCurrentFont.
            toUpper = true;
            SetCurrentFont(0);
        }

        if (tmprougui) {
            tmprougui.font = currentTMPFont;
        }
        else if (tmpro) {
            tmpro.font = currentTMPFont;
        }
        else if (text) {
            text.font = currentFont;
        }
    }

    public void RefreshText() {
        SetTextFont();

        if (!doNotAutoSet) {
            string newText = getText();
            // An empty result, from a failed lookup or an empty field, keeps the current text
            // instead of blanking it.
            if (!newText.Equals(string.Empty)) {
                if (tmprougui) {
                    tmprougui.text = newText;
                }
                else if (tmpro) {
                    tmpro.text = newText;
                }
                else if (text) {
                    text.text = newText;
                }
            }
        }
    }

    public static string[,] localizedText = null;
	string getText()
	{
		return GetText(column);
    }

    /// <summary>
    /// Index into languageOrder, not a Language value, shared by every instance.
    /// </summary>
    public static int currentLanguageIndex = 0;

    public static Language[] languageOrder = { Language.English, Language.Spanish, Language.French, Language.Italian, Language.German, Language.PortugeseB, Language.Russian, Language.Greek, Language.Polish, Language.Turkish, Language.ChineseS, Language.ChineseT, Language.Korean, Language.Japanese };

    public static Language GetCurrentLanguage() {
        return languageOrder[currentLanguageIndex];
    }

    static bool toUpper = true;

    public static string GetText(int column, bool lower = false) {
        
        try {
            // lower keeps the stored casing; otherwise toUpper decides. E.g. Japanese (6) with
            // column 12 reads localizedText[12, 7]. Any exception, such as a null grid or an index
            // past its bounds, returns an empty string.
            if (toUpper && !lower)
                return localizedText[column, (int)GetCurrentLanguage() + 1].ToUpper();
            else
                return localizedText[column, (int)GetCurrentLanguage() + 1];
        }
        catch {
            return string.Empty;
        }
    }

    /// <summary>
    /// Rows of Resources/Localized_Text_UTF8 read by code through a name instead of a number.
    /// </summary>
    public enum Column { DROP_IN = 377, CONFIRM = 378, READY = 379 }

    /// <summary>
    /// The row whose first field is key (e.g. "MatchEndingIn"); an unknown key yields an empty string.
    /// </summary>
    public static string GetText(string key) {
        // Linear scan of field 0 for an exact match; the first hit goes through GetText(int), so
        // upper-casing still applies.
        for (int row = 0; localizedText != null && row < localizedText.GetLength(0); row++)
            if (localizedText[row, 0] == key) return GetText(row);
        return string.Empty;
    }

    public static string GetTextLower(int column) {
        return GetText(column, true);
    }
    public static void CycleLanguage() {
        // Wraps from 13 back to 0 and refreshes nothing, so visible text changes only when
        // RefreshText next runs on each object.
        int index = currentLanguageIndex + 1;
        if (index > 13)
            index = 0;

        currentLanguageIndex = index;

        Debug.Log(GetCurrentLanguage().ToString());
    }

    /// <summary>
    /// All four lists share the slots SetCurrentFont resolves, 0 to 6: 5 and 6 serve font2 and
    /// font3, and 2 also serves noto.
    /// </summary>
    public static string[] fontList = new string[] {
        "Righteous-Regular", "Boku2-Bold", "NotoSans-ExtraBold", "NotoSansCJKtc-Bold", "NotoSansCJKsc-Bold", "Dosis-SemiBold", "Abel-Regular"
    };

    public static string[] titlefontList = new string[] {
        "Righteous-Outline", "Boku2-Bold", "NotoSans-ExtraBold", "NotoSansCJKtc-Bold", "NotoSansCJKsc-Bold", "Dosis-SemiBold", "Abel-Regular"
    };

    public static string[] bubbleFontList = new string[] {
        "CoreSansMSC75", "BubbleNotoTraditional", "BubbleNotoEuro", "BubbleNotoTraditional", "BubbleNoto", "BubbleNoto", "BubbleNoto"
    };

    public static string[] corkFontList = new string[] {
        "CorkEng", "Cork", "CorkEuro", "Cork", "Cork", "Cork", "Cork"
    };
}
