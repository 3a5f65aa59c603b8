/*
 * Declares a parameterless callback signature returning nothing.
 */
namespace CoOpSpRpG
{
    public delegate void SimpleEvent();
}
