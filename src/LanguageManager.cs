/*
 * Singleton that loads a JSON table mapping each lowercase id to locale-to-text entries and
 * resolves ids against the locale saved under "settings_language". Awake keeps the first instance
 * and parses the file, SetLanguage asks every GameObject to run Localize, and GetLocalizedString
 * falls back to "en", then to an "<id-locale>" placeholder.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public class LanguageManager : MonoBehaviour
{

    [HideInInspector]
    public static LanguageManager Instance = null;
    
	[Header("Language data")]
    public TextAsset languageFile;
	
	[Header("Font data")]
    public Font standardFont;
    public Font unicodeFont;
    public Material fontMaterial;

    /// <summary>
    /// Static, so it outlives the first instance's scene; any later LanguageManager destroys itself
    /// in Awake.
    /// </summary>
    private static bool _instantiated = false;
    [HideInInspector]
    public string locale;
    private string currentLocale = "en";
    private Hashtable langs = new Hashtable();

    void Awake()
    {
        if (_instantiated)
        {
            Destroy(gameObject);
            return;
        }
        
        _instantiated = true;
        Instance = this;
		
        // Without a file, langs stays empty and every lookup returns the placeholder.
        if (languageFile)
            langs = (Hashtable) JSON.JsonDecode(languageFile.text);
    }

    public void SetLanguage()
    {
        currentLocale = ObscuredPrefs.GetString("settings_language");

        GameObject[] allObjects = (GameObject[])FindObjectsOfType(typeof(GameObject));
        foreach (GameObject go in allObjects)
        {
            // DontRequireReceiver lets objects with no Localize method be skipped without an
            // error.
            go.SendMessage("Localize", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void SetFont(ref Text text)
    {
    }

    public string GetLocalizedStringTemp(string id)
    {
        return id;
    }

    public string GetLocalizedString(string id)
    {
        Hashtable translations = new Hashtable();
        locale = ObscuredPrefs.GetString("settings_language");
        try
        {
            // A Hashtable returns null for a missing key, so an unknown id leaves translations
            // null and the lookup below throws into its catch; this catch fires when the entry is
            // not a Hashtable.
            translations = (Hashtable) langs[id.ToLower()];
        }
        catch
        {
            GameManager.Instance.Log("Cannot find id '" + id.ToLower() + "'.");
            return "<" + id.ToLower() + "-" + locale + ">";
        }
        
        try
        {
            string translated = (string) translations[locale];
            
            if ( String.IsNullOrEmpty(translated) )
            {
                GameManager.Instance.Log("Missing '" + locale + "' translation for id '" + id.ToLower() + "'. Falling back to 'en'...");
                translated = (string) translations["en"];
            }
			
            return translated;
        }
        catch
        {
            GameManager.Instance.Log("Cannot find language '" + locale + "' for id '" + id.ToLower() + "'.");
            return "<" + id.ToLower() + "-" + locale + ">";
        }
    }
}
