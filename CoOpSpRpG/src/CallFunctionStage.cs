/*
 * A quest stage whose test hands control to a caller-supplied function, passing the stage itself
 * so the function can change its fields, and returns that function's result.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class CallFunctionStage : QuestStage
    {
        public delegate bool CallFunctionStageFunction(CallFunctionStage stage, float elapsed);
        public CallFunctionStageFunction function;
        public CallFunctionStage(CallFunctionStageFunction f)
        {
            function = f;
        }
        public override bool test(float elapsed)
        {
            return function(this, elapsed);
        }
    }
}
