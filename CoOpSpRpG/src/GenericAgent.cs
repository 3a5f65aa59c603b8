/*
 * Agent with a caller-supplied name and fixed generic portraits.
 */
namespace CoOpSpRpG
{
	public class GenericAgent : NPCAgent
	{
		public GenericAgent(string n)
		{
			name = n;
			portraitSmall = "Gene";
			portraitLarge = "GeneL";
		}
	}
}
