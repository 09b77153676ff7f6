/*
 * Holds a page's title, its normal and selected icon paths, and the page object.
 */
namespace TeltaDex.Modules.MainWindow.Models
{
    public class FunctionPage
    {
        public string Title { get; internal set; }

        public string IconPath { get; internal set; }

        public string IconPathSelect { get; internal set; }

        public object Page { get; internal set; }
    }
}
