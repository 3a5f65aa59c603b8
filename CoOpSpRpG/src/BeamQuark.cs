using Microsoft.Xna.Framework;

namespace CoOpSpRpG {
    /// <summary>
    /// Quark beam renderer (template slot 5). It keeps the base charge, hit and muzzle behaviour
    /// and picks its own beam texture and the volatile effect.
    /// </summary>
    public class BeamQuark : BeamRenderTemplate {

        public BeamQuark()
        {
            primTexID = 1;
            effect = BeamEffect.volatil;
            flashScale = 0.255f;
            beamType = 0;
        }
    }
}
