/*
 * Boxes one value of type T so several holders can share and replace it.
 */
namespace CoOpSpRpG
{
    public class MyRef<T>
    {
        public T Ref { get; set; }
    }
}
