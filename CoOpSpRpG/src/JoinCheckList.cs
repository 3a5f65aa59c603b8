using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    //class used for joining games that are already in session, to check and make sure they have all the right modules
    public class JoinCheckList
    {
        /// <summary>
        /// IDs you need to send to the other way
        /// </summary>
        public List<UInt16> outgoing;
        /// <summary>
        /// IDs you need to be given
        /// </summary>
        public List<UInt16> incoming;

        public JoinCheckList()
        {
            outgoing = new List<UInt16>();
            incoming = new List<UInt16>();
        }

        /// <summary>
        /// Both lists get the same id, so one call adds a module that has to travel in each
        /// direction.
        /// </summary>
        public void addOther(UInt16 id)
        {
            outgoing.Add(id);
            incoming.Add(id);
        }

        /// <summary>
        /// The checklist is only finished once both lists are empty; a list drained on one side
        /// alone keeps it open.
        /// </summary>
        public bool finished()
        {
            if (outgoing.Count() == 0 && incoming.Count() == 0)
            {
                return true;
            }

            return false;
        }
    }
}
