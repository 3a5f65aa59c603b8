using System.Collections.Generic;

namespace CoOpSpRpG
{
    /// <summary>
    /// The backdrop's set of lightning flashes: update fades each one and drops those that are
    /// gone.
    /// </summary>
    public class LightningSystem
    {
        public List<LightningBolt> bolts = new List<LightningBolt>();

        public void update(float elapsed)
        {
            foreach (LightningBolt bolt in bolts)
            {
                bolt.Update();
            }
            bolts.RemoveAll(b => b.IsComplete);
        }
    }
}
