using SolbeRia.Annotations.Utils;

namespace SolbeRia.Annotations.Tools
{
    /// <summary>
    /// A labelled action button: its name, its icon glyph and its command.
    /// </summary>
    public class AnnotationActionViewModel : AnnotationItemViewModel<string>
    {
        public string Icon { get; }

        public AnnotationActionViewModel(string name, string icon, MutexCommand command) : base(name, command)
        {
            Icon = icon;
        }
    }
}
