/*
 * Runs a looping joke conversation in which a robot bartender never serves a drink. Accepting
 * leads to a drink menu, every order gets a random error line, and the reply options step through
 * a fixed list of player remarks. The index into that list, sassCounter, is saved by writeData and
 * restored by the reader constructor, so progress through the remarks carries over between saves.
 * loopCounter is reset at each startConvo. One DialogueTextMaker supplies the reply text on two
 * branches, so both branches advance the same counters.
 */
using System;
using System.IO;

namespace CoOpSpRpG
{
    public class RobotBarkeep : NPCAgent
    {
        /// <summary>
        /// Bartender error replies; one is picked at random each time the mock-order node's text is
        /// built.
        /// </summary>
        static string[] errDB = new string[]{ "I'M SORRY, OUR INVENTORY OF ERROR: Object reference not set to an instance of an object IS DEPLETED. IS THERE SOMETHING ELSE I CAN GET YOU?",
            "ERROR: Conversation dialogue response 'Mock_drink_selection' is invalid or missing.",
"I'M SORRY, I DIDN'T UNDERSTAND YOUR ORDER.",
"OOPS! IT LOOKS LIKE YOU ARE TRYING TO ORDER SOMETHING THAT IS NOT ON THE MENU.",
"THAT ITEM DOES NOT EXIST.",
"PLEASE PLACE ALL ORDERS IN [HUMAN] [EARTH] [ENGLISH]",
"IT APPEARS ALL OF OUR INVENTORY IS DEPLETED, PLEASE RETURN ANOTHER TIME.",
"AN EXCELLENT CHOICE. REGRETTABLY IT IS NOT AVAILABLE.",
"I'M SORRY BUT I CAN NOT SERVE THAT TO A MINOR.",
"YOUR FEEDBACK IS APPRECIATED.",
"YOUR ORDER IS ALREADY PROCESSING, PLEASE ALLOW THE NEXT CUSTOMER TO PLACE THEIR ORDER.",
"ORDER CAN NOT BE PROCESSED AS STATED.",
"PLEASE DO NOT PLACE YOUR ORDER IN THE FORM OF A QUESTION.",
"UNDERSTOOD, I WILL RETURN WHEN YOU ARE READY TO PLACE AN ORDER.",
"THANK YOU, WOULD YOU LIKE TO FILL OUT A CUSTOMER SATISFACTION SURVEY?",
"MAY I SUGGEST \"Oh great a robo barkeep 890, these things are useless\" INSTEAD? IT IS OUR MOST POPULAR ITEM.",
"I'M SORRY, OUR FRIEND THE <drink_repository> DOES NOT RECOGNIZE YOUR SELECTION.",
"I AM UNFAMILIAR WITH THAT BEVERAGE.",
"CAN NOT COMPLETE ORDER AS ENTERED."};
        /// <summary>
        /// Player remarks shown in order, one per advance of sassCounter; the last entry also
        /// drives the alternate greeting in startConvo.
        /// </summary>
        static string[] sassDB = new string[]{"Okay what CAN I order?", "Is this thing broken?","Hey stupid robot...wake up!","DAMNIT MAKE ME A DRINK.",
            "Great, this thing is completely useless", "Why are you even on if you can't do anything?", "There has got to be something you can make...", "Okay, I give up",
            "Screw you robot bartender", "Why do I even try?", "Please understand how badly I want a drink right now...", "AAGGHHH!!", "Robot. Please show me your inventory.", "ROBOT. SHOW INVENTORY.", "SHOW INVENTORY.", "I N V E N T O R Y.","I hate you",
            "Stupid useless technology", "Look at me, I'm a broken robot 'boop boop beep!'", "This is what my life has become...", "So barkeep, how's life these days?",
            "I talked to a door once, dreadful conversation that was.", "Hey, you should ask me if I would like a drink.", "You know robo barkeep, you're alright.",
        "'robo barkeep890' is a crummy name, I think I'll call you Fred.", "You know Fred, you're alright.","I know just how you feel.","Good old Fred, always knows just what to say.",
        "Hey Fred, lets play a game.","You win this round Fred.","Maybe I should stop talking to you.","It's your dry wit. That's why I'm still talking to you.", "I just never know what you're going to say.","Our conversations just seem to go nowhere.","I feel like my time could be spent better doing something else.", "You wanna go on a space adventure Fred?", "Oh hell maybe I'll try one more time.","That's ok, I'm just here for the conversation.","You and me, Fred, buddies for life.","I love you Fred."};
        int sassCounter;
        public RobotBarkeep()
            : base()
        {
            this.name = "Robo barkeep 890";
            this.portraitSmall = "RoboBartender";
            this.portraitLarge = "RoboBartenderL";
        }
        public RobotBarkeep(BinaryReader r)
            : base()
        {
            this.name = "Robo barkeep 890";
            this.portraitSmall = "RoboBartender";
            this.portraitLarge = "RoboBartenderL";
            // Reads only the Int32 that writeData writes after the name, so r must already be past
            // that name string.
            sassCounter = r.ReadInt32();
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write("Robo barkeep 890");
            w.Write(sassCounter);
        }
        /// <summary>
        /// Counts reply-text builds within one conversation and decides how many plain "..."
        /// replies appear between remarks.
        /// </summary>
        int loopCounter;
        public override void startConvo()
        {
            loopCounter = 0;
            DialogueTree t = new DialogueTree(CID.SHIP_IS_READY);
            // The alternate greeting appears only while sassCounter equals sassDB.Length - 1, that
            // is, after every remark but the final one has been shown. Once the final remark has
            // been shown, the normal greeting returns.
            t.setDynamicText(new DialogueTextMaker(() => { return sassCounter != sassDB.Length - 1 ? "WOULD YOU LIKE A DRINK?" : "I LOVE YOU TOO ERROR: Object reference not set to an instance of an object. WOULD YOU LIKE A DRINK?"; }));
            DialogueTree d1 = new DialogueTree(CID.DRINK_SELECT);
            d1.text = "WHAT WOULD YOU LIKE?";
            DialogueTree d2 = new DialogueTree(CID.MOCK_DRINK_SELECT);
            d2.setDynamicText(new DialogueTextMaker(() => { return errDB[RANDOM.Next(errDB.Length)]; }));
            DialogueTree d3 = new DialogueTree(CID.THANKS_FOR_DRINK);
            d3.text = "THANK YOU FRIEND";
            DialogueTree d4 = new DialogueTree(CID.DECLINE_DRINK);
            t.addOption(COID.ACCEPT_DRINK, "Yes", d1);//goes to first choice
            t.addOption(COID.DECLINE_DRINK, "No", d4);
            d1.addOption(COID.ORDER_ITEM_1, "Beer", d2);
            d1.addOption(COID.ORDER_ITEM_2, "Wine", d2);
            d1.addOption(COID.ORDER_ITEM_3, "Liquor", d2);
            d1.addOption(COID.ORDER_ITEM_4, "I don't know, something fuity and colorful", d2);
            d1.addOption(COID.ORDER_ITEM_5, "Tea", d2);
            d1.addOption(COID.ORDER_ITEM_6, "Coffee", d2);
            d1.addOption(COID.ORDER_ITEM_7, "Nevermind (leave conversation)", d4);

            // Example: loopCounter goes 1, 2, 3, giving "...". At 4 it exceeds 3, so it is reset
            // to a value from 0 to 2, sassDB[sassCounter] is returned and the counter advances. A
            // reset to 2 brings the next remark two builds later, and a reset to 0 brings it four
            // builds later. Once sassCounter reaches sassDB.Length, only "..." is returned.
            DialogueTextMaker t1 = new DialogueTextMaker(() => { loopCounter++; if (loopCounter > 3)
                { loopCounter = RANDOM.Next(3); if (sassCounter < sassDB.Length) { string ret = sassDB[sassCounter]; sassCounter++; return ret; } } return "..."; });
            d2.addOption(COID.CONFIRM_MECHANIC, t1, d3);
            d2.addOption(COID.REJECT_MECHANIC, "(leave conversation)", d4);

            // Ordering more returns to the root tree t, which closes the loop; reusing t1 here
            // keeps the remark sequence continuous across both branches.
            d3.addOption(COID.ORDER_MORE, t1, t);
            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, t);
        }
    }
}
