using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// A step in a chained quest, with an optional green arrow target. The base test never
    /// completes.
    /// </summary>
    public class QuestStage
    {
        public uint stage;
        public QuestStage nextStage;
        public ToolTip tip;
        public bool hasGreenArrow;
        public Point arrowGrid;//arrow target grid
        public Vector2 arrowLocation;//arrow target location in the world screen

        public virtual bool test(float elapsed)
        {
            return false;
        }
    }
}
