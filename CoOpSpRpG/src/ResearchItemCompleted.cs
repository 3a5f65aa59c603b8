/*
 * Declares a callback signature that receives a ResearchProgress item.
 */
namespace CoOpSpRpG
{
    public delegate void ResearchItemCompleted(ResearchProgress item);
}
