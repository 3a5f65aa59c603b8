/*
 * Holds fifteen static lists of canned crew chatter, one per situation, fills them in Init, and
 * hands out one line per call from the matching getter. Init must run before any getter, because
 * the lists are null until then and indexing one would throw a NullReferenceException. Each getter
 * passes its own list's Count to RANDOM.Next and uses the result as the index, so the only state
 * is each list, shared between Init and its getter. Calling Init again builds new lists rather
 * than appending, so lines never pile up as duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoOpSpRpG
{
    /// <summary>
    /// Every list is static and shared by all callers, and nothing here removes or edits entries
    /// after Init, so the pool of lines for each situation is fixed once filled.
    /// </summary>
    public static class AiChatter
    {
        /// <summary>
        /// Each list feeds exactly one getter below; an empty list would make its getter throw,
        /// since any index into an empty list is out of range.
        /// </summary>
        static List<String> retreatMes;
        static List<String> attackMes;
        static List<String> chargeMes;
        static List<String> fallbackMes;
        static List<String> dockingMes;
        static List<String> hullbreachMes;
        static List<String> targetLost;
        static List<String> mining;
        static List<String> endMining;
        static List<String> cargoSpill;
        static List<String> repairCompleted;
        static List<String> repairNitpick;
        static List<String> alertFriendsTarget;
        static List<String> positiveAck;
        static List<String> onFire;

        /// <summary>
        /// Allocates all fifteen lists before adding any line; afterwards each holds between two
        /// (attackMes) and nine (alertFriendsTarget) entries, so no getter indexes an empty list
        /// once this has run.
        /// </summary>
        public static void Init()
        {
            retreatMes = new List<string>();
            attackMes = new List<string>();
            chargeMes = new List<string>();
            fallbackMes = new List<string>();
            dockingMes = new List<string>();
            hullbreachMes = new List<string>();
            targetLost = new List<string>();
            mining = new List<string>();
            endMining = new List<string>();
            cargoSpill = new List<string>();
            repairCompleted = new List<string>();
            repairNitpick = new List<string>();
            alertFriendsTarget = new List<string>();
            positiveAck = new List<string>();
            onFire = new List<string>();
            // Short acknowledgements that GetPositiveAcknowledgement draws from.
            positiveAck.Add("Rgr");
            positiveAck.Add("Rgr that");
            positiveAck.Add("I'm on it!");
            alertFriendsTarget.Add("Found them");
            alertFriendsTarget.Add("There they are");
            alertFriendsTarget.Add("They're over here!");
            alertFriendsTarget.Add("Gotcha!");
            alertFriendsTarget.Add("Target found");
            alertFriendsTarget.Add("Target locked");
            alertFriendsTarget.Add("We've got positive ID");
            alertFriendsTarget.Add("Bogey spotted");
            alertFriendsTarget.Add("Requesting support");
            repairNitpick.Add("You really should try to take better care of her");
            repairNitpick.Add("That will buff right out");
            repairNitpick.Add("Wow...how did you break this?");
            repairNitpick.Add("Ugh, it's full of holes");
            repairNitpick.Add("You really did a number on this one");
            repairNitpick.Add("That's the biggest hole I've seen this week");
            repairCompleted.Add("Thanks you, come again");
            repairCompleted.Add("Repairs completed");
            repairCompleted.Add("Thank you, have a nice day");
            repairCompleted.Add("Hull integrity reads 100% our work here is done");
            repairCompleted.Add("That should do it, you're ready to go");
            retreatMes.Add("We are getting out of here");
            retreatMes.Add("I am not paid enough for this");
            retreatMes.Add("Run away!");
            // "Target locked" also appears in alertFriendsTarget and chargeMes, and chargeMes
            // repeats both attack lines, so a charge call and an attack call can return the same
            // text.
            attackMes.Add("Target locked");
            attackMes.Add("Engaging target");
            chargeMes.Add("Get in the range!");
            chargeMes.Add("Don't let them escape");
            chargeMes.Add("Target locked");
            chargeMes.Add("Engaging target");
            fallbackMes.Add("Get out of their range");
            fallbackMes.Add("Avoiding close range weapons");
            fallbackMes.Add("Can't catch me!");
            dockingMes.Add("Preparing docking maneuver");
            dockingMes.Add("Docking with target");
            dockingMes.Add("Aligning for dock");
            hullbreachMes.Add("Hull breached!");
            hullbreachMes.Add("Deal with that hull breach");
            hullbreachMes.Add("We have a hull breach");
            hullbreachMes.Add("Fix that hull breach!");
            hullbreachMes.Add("Noooo! My beautiful air!");
            targetLost.Add("Where'd you go?");
            targetLost.Add("Signal went dark");
            targetLost.Add("Target tracking disrupted");
            targetLost.Add("I can't see them anymore!");
            mining.Add("Another day, another rock");
            mining.Add("Focus people, I am not getting any richer");
            mining.Add("That ore ain't gonna collect itself");
            mining.Add("I love me some space dirt");
            mining.Add("PEW PEW PEW");
            mining.Add("Did someone order some space dirt?");
            mining.Add("They call me the asteroid exterminator");
            endMining.Add("Time to go home boys");
            endMining.Add("This deposit is done");
            endMining.Add("Time to turn rocks into money");
            cargoSpill.Add("Why are my things floating outside of the ship?");
            cargoSpill.Add("Cargo holds breached!");
            cargoSpill.Add("That's fine, I didn't want that cargo anyways");
            cargoSpill.Add("We've lost loot containment!");
            cargoSpill.Add("Oh no, the treasure is escaping!");
            cargoSpill.Add("Is that my cargo floating outside?");
            cargoSpill.Add("Nooo! My beautiful things!");
            onFire.Add("Agh! it burns!");
            onFire.Add("Fire! We're on fire!");
            onFire.Add("Fire alert.");
        }

        /// <summary>
        /// With six nitpicks, the value RANDOM.Next returns must fall in 0 to 5 or the list indexer
        /// throws; every getter below follows the same pattern with its own list's Count.
        /// </summary>
        public static String RepairNitpickMessage()
        {
            return repairNitpick[RANDOM.Next(repairNitpick.Count)];
        }

        public static String RepairCompleteMessage()
        {
            return repairCompleted[RANDOM.Next(repairCompleted.Count)];
        }

        /// <summary>
        /// Draws from chargeMes, whose four lines include the two attack lines.
        /// </summary>
        public static String GetChargMessage()
        {
            return chargeMes[RANDOM.Next(chargeMes.Count)];
        }

        public static String GetAttackMessage()
        {
            return attackMes[RANDOM.Next(attackMes.Count)];
        }

        /// <summary>
        /// Draws from the nine target-sharing lines, the largest pool here.
        /// </summary>
        public static String GetTargetShareMessage()
        {
            return alertFriendsTarget[RANDOM.Next(alertFriendsTarget.Count)];
        }

        public static String GetPositiveAcknowledgement()
        {
            return positiveAck[RANDOM.Next(positiveAck.Count)];
        }

        public static String GetFallbackMessage()
        {
            return fallbackMes[RANDOM.Next(fallbackMes.Count)];
        }

        public static String GetRetreatMessage()
        {
            return retreatMes[RANDOM.Next(retreatMes.Count)];
        }

        public static String GetDockingMessage()
        {
            return dockingMes[RANDOM.Next(dockingMes.Count)];
        }

        public static String GetHullbreachMessage()
        {
            return hullbreachMes[RANDOM.Next(hullbreachMes.Count)];
        }

        public static String GetCargoSpillMessage()
        {
            return cargoSpill[RANDOM.Next(cargoSpill.Count)];
        }

        /// <summary>
        /// Draws from the three fire lines.
        /// </summary>
        public static String GetOnFire()
        {
            return onFire[RANDOM.Next(onFire.Count)];
        }

        public static String GetTargetLostMessage()
        {
            return targetLost[RANDOM.Next(targetLost.Count)];
        }

        public static String GetMiningMessage()
        {
            return mining[RANDOM.Next(mining.Count)];
        }

        public static String GetEndMiningMessage()
        {
            // Draws from the three end-of-mining lines.
            return endMining[RANDOM.Next(endMining.Count)];
        }
    }
}
