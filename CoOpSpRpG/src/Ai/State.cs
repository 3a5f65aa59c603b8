/*
 * Holds a detail level and a list of arbitrary contained objects.
 */
using System;
using System.Collections.Generic;

namespace CoOpSpRpG.Ai {
    public class State {
	public int detail;
	public List<object> contents;
	public void contains (Object thing) {
    }
}
}
