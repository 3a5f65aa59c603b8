/*
 * Declares a callback signature taking one untyped object target.
 */
namespace CoOpSpRpG
{
    public delegate void SimpleGameContextAction(object target);
}
