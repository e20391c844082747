namespace CIGEnums
{
    public enum ELanguage
    {
    }
}
