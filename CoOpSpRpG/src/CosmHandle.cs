namespace CoOpSpRpG
{
    /// <summary>
    /// Something outside a MicroCosm that reads it on the cosm's own thread: MicroCosm.addHandle
    /// registers it and the cosm's update calls process each step. A non-zero uniqueIdent keeps
    /// one handle per identity.
    /// </summary>
    public abstract class CosmHandle
    {
        public ulong uniqueIdent;

        public abstract void process(MicroCosm cosm, float elapsed);
    }
}
