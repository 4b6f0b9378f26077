namespace Welteria.LandaTor.MVC
{
    /// <summary>
    /// The MVC classes' name for the program's UserMessage.
    /// </summary>
    public static class UserMessage
    {
        public static System.Windows.Forms.DialogResult Show(string message)
        {
            return global::UserMessage.Show(message);
        }
    }
}
