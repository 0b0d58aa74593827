/*
 * Plain pair of a language name and its text, with no logic.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public class LanguageText
    {
        public string Language { get; set; }
        public string Text { get; set; }
    }
}
