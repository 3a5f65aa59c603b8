/*
 * Module holding a console group byte (0 navigation, 1 gunnery); its tryAttach override and
 * connectThings are empty, so it links to no module.
 */
namespace CoOpSpRpG
{
    public class ConsoleConnect : Module
    {
        public byte group = 0;//0 for navi, 1 for gunnery
        public ConsoleConnect(ModTile[] list)
            : base(list)
        {
            type = ModuleType.Console_Connect;
        }
        public ConsoleConnect()
        {
            type = ModuleType.Console_Connect;
        }

        public override void tryAttach(Module mod)
        {
        }

        public void connectThings()
        {
        }
    }
}
