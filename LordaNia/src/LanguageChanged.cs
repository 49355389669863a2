/*
 * Signature for handlers that receive a language, given as a LanguageMeta.
 */
using LordaNia.Model;

namespace LordaNia
{
    public delegate void LanguageChanged(LanguageMeta newLanguage);
}
