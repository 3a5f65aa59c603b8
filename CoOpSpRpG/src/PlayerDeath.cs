/*
 * Declares an event-style callback taking a sender and System.EventArgs.
 */
using System;

namespace CoOpSpRpG
{
    public delegate void PlayerDeath(object sender, EventArgs e);
}
