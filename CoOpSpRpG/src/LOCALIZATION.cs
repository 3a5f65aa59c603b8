/*
 * Holds string arrays keyed by language, plus a default-language setup method with an empty body.
 */
using System.Collections.Generic;
namespace CoOpSpRpG
{
    public static class LOCALIZATION
    {
        public static Dictionary<HumanLanguage, string[]> allStrings;

        public static void prepareDefaultLanguage()
        {
        }
    }
}
