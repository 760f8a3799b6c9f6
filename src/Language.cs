/*
 * Chooses a language name from the system language (German, Japanese, otherwise English), loads
 * the Languages resource of that name and stores each text element's content, in document order,
 * into a 60-slot array. GetText and GetLanguage call Init on first use, so callers need no setup.
 */
using UnityEngine;
using System.IO;
using System.Xml;

public static class Language{

    private static string[] text = new string[60];
    private static string language;
    private static bool isReady = false;

	public static void Init(){
		switch (Application.systemLanguage) {

		case SystemLanguage.German:
			language = "german";
			break;
        case SystemLanguage.Japanese:
                language = "japanese";
                break;
            default:
                language = "english";
                break;
		}
		string path = "Languages/" + language;
		Debug.Log ("Reading language file: " + path);
		TextAsset textAsset = Resources.Load(path) as TextAsset;
		int i = 0;
		// If the resource is missing, nothing is read but isReady still becomes true, so GetText
		// then returns null for every index.
		if (textAsset != null) {
			XmlTextReader reader = new XmlTextReader (new StringReader (textAsset.text));
			reader.XmlResolver = null;
			while (reader.Read ()) {
				if (reader.Name == "text") {
					text [i++] = reader.ReadString ();
				} 
			} //while
		} //if
		isReady = true;
	}

	public static string GetText(int index){
		if (!isReady)
			Init ();
		return text [index];
	}

	public static string GetLanguage(){
		if (!isReady)
			Init ();
		return language;
	}
}
