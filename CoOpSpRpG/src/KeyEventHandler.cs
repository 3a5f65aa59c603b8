/*
 * Declares the handler signature for key events: a sender object plus KeyEventArgs.
 */
namespace CoOpSpRpG
{
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
}
