namespace Spacewar
{
    /// <summary>
    /// An option of a menu page: the text shown and the dialog it opens.
    /// </summary>
    public class DialogOption
    {
        public string text;
        public Dialogs dialog;

        public DialogOption(string text, Dialogs dialog)
        {
            this.text = text;
            this.dialog = dialog;
        }
    }
}
