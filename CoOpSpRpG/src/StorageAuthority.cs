/*
 * Lists storage access levels; both aliases full, so both share value 0.
 */
namespace CoOpSpRpG
{
    public enum StorageAuthority
    {
        full,
        readOnly,
        takeOnly,
        placeOnly,
        both = full,
    }
}
