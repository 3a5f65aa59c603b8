/*
 * Declares a callback receiving a StatManager and the string key of a field.
 */
namespace CoOpSpRpG
{
    public delegate void StatFieldUpdatedDelegate(StatManager Manager, string FieldKey);
}
