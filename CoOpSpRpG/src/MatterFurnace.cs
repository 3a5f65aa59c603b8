namespace CoOpSpRpG
{
    /// <summary>
    /// Furnace module holding the matter put into it; each placed furnace gets its own Storage of
    /// the template's size.
    /// </summary>
    public class MatterFurnace : Module
    {
        public Storage storage;

        public MatterFurnace(ModTile[] list)
            : base(list)
        {
            type = ModuleType.matter_furnace;
        }

        public MatterFurnace()
        {
            type = ModuleType.matter_furnace;
        }
    }
}
