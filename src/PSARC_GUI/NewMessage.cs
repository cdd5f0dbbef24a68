namespace PSARC_GUI
{
    /// <summary>
    /// Handles a message for the user
    /// </summary>
    /// <param name="message">Message to show</param>
    delegate void NewMessage(string message);
}
