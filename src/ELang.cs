/// <summary>
/// Named indices of the texts in the language files, for Language.GetText.
/// </summary>
public static class ELang {
	public const int LEVEL = 8;
}
