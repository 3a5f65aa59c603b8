/*
 * Provides the base for ship abilities that run as two halves, an exterior one next to the ship in
 * battle and an interior one next to its module, which exchange byte-array messages through two
 * concurrent queues. Subclasses override the empty hooks; sendToInterior routes a message either
 * to the session or to the local queue, while sendToExterior always queues locally and also
 * reports through the microcosm when it has a root.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class SystemSpell
    {
        public SpellTypeFlag typeFlag;

        /// <summary>
        /// Concurrent queues let one side enqueue while the other dequeues, even from different
        /// threads.
        /// </summary>
        public ConcurrentQueue<byte[]> toInterior= new ConcurrentQueue<byte[]>();
        public ConcurrentQueue<byte[]> toExterior= new ConcurrentQueue<byte[]>();

        public SystemSpell()
        {}

        /// <summary>
        /// The default status is 1.
        /// </summary>
        public virtual float statusOut()
        {   return 1f;  }

        protected void sendToInterior(byte[] data, Ship source, BattleSession session)
        {
            // An exact type comparison, so only a BattleSessionSC itself routes through the
            // session; then the message never reaches the local queue.
            if (session.GetType() == typeof(BattleSessionSC))
            {   session.reportSpellMessage(data, source, this);   }
            else
            {   toInterior.Enqueue(data);   }
        }
        protected void sendToExterior(byte[] data, MicroCosm cosm)
        {
            // The local enqueue below happens in both branches, unlike in sendToInterior.
            if (cosm.rootRef != null)
            {   cosm.reportSpellMessage(data, cosm.ship, this);   }
            toExterior.Enqueue(data);
        }

        public virtual void setKeyState(bool pressed)
        {}

        public virtual void setAltKeyState(bool pressed)
        {}

        public virtual void moduleBroken()
        {}

        public virtual void exteriorUpdate(float elapsed, BattleSession session, Ship source, Console console, byte context)
        {}

        public virtual void interiorUpdate(float elapsed, Module module)
        {}

        public virtual void iconDraw(SpriteBatch batch, Vector2 offset, Color color)
        {}

        public virtual void WorldGuiDraw()
        {}
    }
}
