namespace CoOpSpRpG
{
    /// <summary>
    /// A backdrop lightning flash that fades out a little on every update.
    /// </summary>
    public class LightningBolt
    {
        public float Alpha = 1f;
        public float FadeOutRate = 0.03f;

        public bool IsComplete
        {
            get { return Alpha <= 0; }
        }

        public void Update()
        {
            Alpha -= FadeOutRate;
        }
    }
}
