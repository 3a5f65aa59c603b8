/*
 * Module tagged as a beam controller that carries a FireType; each constructor only sets the
 * module type.
 */
namespace CoOpSpRpG
{
    public class BeamController : Module
    {
        public FireType fireType;

        public BeamController(ModTile[] list)
            : base(list)
        {
            type = ModuleType.beam_controller;
        }

        public BeamController()
        {
            type = ModuleType.beam_controller;
        }
    }
}
