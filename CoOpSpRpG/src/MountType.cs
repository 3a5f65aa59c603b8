/*
 * Lists mount types as ushort values 0 to 10 in declaration order.
 */
namespace CoOpSpRpG
{
    public enum MountType : ushort
    {
        t_e,
        s_e,
        f_b,
        t_b,
        s_b,
        m_b,
        l_b,
        h_b,
        m_e,
        l_e,
        h_e
    }
}
