using System;
using CIGEnums;

/// <summary>
/// One of the game's languages; its name is the language's column in the localization texts.
/// </summary>
public class Language
{
    public ELanguage Identifier { get; private set; }

    public Language(ELanguage identifier)
    {
        Identifier = identifier;
    }

    public string FlagSprite
    {
        get { return "flag_" + Identifier.ToString().ToLowerInvariant(); }
    }

    /// <summary>
    /// The language the texts show now; null when it is none of the game's languages.
    /// </summary>
    public static Language Current
    {
        get
        {
            ELanguage identifier;
            return Enum.TryParse(Localization.language, out identifier) ? new Language(identifier) : null;
        }
    }
}
