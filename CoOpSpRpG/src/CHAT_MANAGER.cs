/*
 * Keeps a reusable pool of chat bubbles so they are not reallocated each time one is shown.
 * GetBubble takes a bubble from the idle queue when one is waiting, or creates one otherwise, and
 * in both cases adds it to the active list. Recycle puts a bubble back in the queue and takes it
 * off the active list. Update and Draw walk only the active list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public static class CHAT_MANAGER
    {
        static List<ChatBubble> activePool = new List<ChatBubble>();
        static Queue<ChatBubble> availablePool = new Queue<ChatBubble>();

        public static ChatBubble GetBubble()
        {
            ChatBubble result;
            if (availablePool.Count > 0)
            {
                result = availablePool.Dequeue();
                activePool.Add(result);
            }
            else
            {
                result = new ChatBubble();
                activePool.Add(result);
            }

            return result;
        }

        public static void Recycle(ChatBubble bubble)
        {
            availablePool.Enqueue(bubble);
            // Clears the actor's link so the actor no longer points at a bubble that may be handed
            // out again to someone else.
            if (bubble.sourceActor != null)
                bubble.sourceActor.chatBubble = null;

            activePool.Remove(bubble);
        }

        public static void Update(float elapsed)
        {
            for (int n = 0; n < activePool.Count(); n++)
            {
                activePool[n].Update(elapsed);
            }
        }

        public static void Draw(SpriteBatch spriteBatch)
        { 
            for (int n = 0; n < activePool.Count(); n++)
            {
                activePool[n].Draw(spriteBatch);
            }
        }
    }
}
