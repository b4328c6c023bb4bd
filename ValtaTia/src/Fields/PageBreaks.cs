/*
 * Replaces each occurrence of the page-break search text in the active document by driving Word's
 * selection with Find. Every match is deleted, and a real page break is inserted in its place for
 * every match except the first. The cursor starts and ends at the beginning of the document, and
 * nothing happens when there is no application or no active document.
 */
using Microsoft.Office.Interop.Word;
using System.Reflection;

namespace ValtaTia.Fields
{
    public class PageBreaks
    {
        public static void ReplacePageBreaks()
        {
            if (Utils.Settings.Instance.App == null || Utils.Settings.Instance.App.ActiveDocument == null) return;
            Utils.Settings.Instance.App.Selection.HomeKey(WdUnits.wdStory, Missing.Value);
            setupSearchParams();

            // cnt only tells the first match apart from the rest, so the first occurrence is
            // removed without any page break replacing it.
            ulong cnt = 0;
            while (Utils.Settings.Instance.App.Selection.Find.Execute(Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                                                      Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                                                      Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value))
            {
                Utils.Settings.Instance.App.Selection.Delete(WdUnits.wdCharacter, 1);
                if (cnt > 0)
                {
                    Utils.Settings.Instance.App.Selection.InsertBreak(WdBreakType.wdPageBreak);
                }

                // The search settings are applied again before the next Execute. Because wrapping
                // is wdFindContinue, the loop ends only when Find reports no further match.
                setupSearchParams();
                cnt++;
            }

            Utils.Settings.Instance.App.Selection.HomeKey(WdUnits.wdStory, Missing.Value);
        }

        private static void setupSearchParams()
        {
            Utils.Settings.Instance.App.Selection.Find.ClearFormatting();
            Utils.Settings.Instance.App.Selection.Find.Text = Utils.Constants.PAGEBREAK_CHARACTERS;
            Utils.Settings.Instance.App.Selection.Find.Forward = true;
            Utils.Settings.Instance.App.Selection.Find.Format = false;
            Utils.Settings.Instance.App.Selection.Find.Wrap = WdFindWrap.wdFindContinue;
        }
    }
}
