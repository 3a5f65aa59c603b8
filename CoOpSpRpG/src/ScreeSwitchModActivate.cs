/*
 * Declares a callback signature that receives a single string name.
 */
namespace CoOpSpRpG
{
    public delegate void ScreeSwitchModActivate(string name);
}
