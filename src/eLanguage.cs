/*
 * Lists two language codes, NL first at zero and EN at one.
 */
namespace AlvoVio
{
    public enum eLanguage { NL, EN }
}
