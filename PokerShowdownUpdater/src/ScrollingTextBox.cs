using System.Windows.Controls;

namespace PokerShowdownUpdater
{
    /// <summary>
    /// A TextBox that keeps its newest line in view as text is added.
    /// </summary>
    public class ScrollingTextBox : TextBox
    {
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            CaretIndex = Text.Length;
            ScrollToEnd();
        }
    }
}
