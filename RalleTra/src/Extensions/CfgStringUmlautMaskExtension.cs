/*
 * Swaps German umlauts and ß for '$$' plus a base letter and back, so "Größe" masks to
 * "Gr$$o$$se". string.Replace treats '$$' literally. Null or empty input is returned unchanged,
 * and text already containing such a sequence unmasks to an umlaut.
 */
namespace RalleTra.Extensions
{
    public static class CfgStringUmlautMaskExtension
    {
        public static string MaskUmlaut(this string maskstring)
        {
            if (string.IsNullOrEmpty(maskstring))
                return maskstring;
            else
                return maskstring.Replace("ä", "$$a").Replace("ö", "$$o").Replace("ü", "$$u").Replace("Ä", "$$A").Replace("Ö", "$$O").Replace("Ü", "$$U").Replace("ß", "$$s");
        }

        public static string UnmaskUmlaut(this string unmaskstring)
        {
            if (string.IsNullOrEmpty(unmaskstring))
                return unmaskstring;
            else
                return unmaskstring.Replace("$$a", "ä").Replace("$$o", "ö").Replace("$$u", "ü").Replace("$$A", "Ä").Replace("$$O", "Ö").Replace("$$U", "Ü").Replace("$$s", "ß");
        }
    }
}
