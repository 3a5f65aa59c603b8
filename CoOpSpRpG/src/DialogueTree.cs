/*
 * Builds one node of a branching dialogue. Its text and response labels are delegates that run
 * each time they are read. Responses are stored in three parallel arrays: label, condition and
 * target node. addBranch keeps the arrays the same length. The options property filters the arrays
 * through their conditions into a label-to-node map, and removeOption shrinks all three together.
 */
using System.Collections.Generic;
using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
	public class DialogueTree
	{
		public int opcode;

		public List<TriggerEvent> callbacks = null;

		/*
		 * Action to execute before running dialogue
		*/
		public ResponseImmediateAction action;

		public DialogueTextMaker _text;
		/// <summary>
		/// Each read runs the delegate again. The setter wraps the value in a delegate that returns
		/// it unchanged.
		/// </summary>
		public string text
		{
			get
			{
				if (_text == null)
				{
					return "";
				}
				return _text();
			}
			set
			{
				_text = () => { return value; };
			}
		}

		public void addCallback(TriggerEvent t)
		{
			if (callbacks == null)
			{
				callbacks = new List<TriggerEvent>();
			}
			callbacks.Add (t);
		}

		public DialogueTextMaker[] responseText;
		public DialogueConditions[] conditions;
		public DialogueTree[] branches;


		public void setDynamicText(DialogueTextMaker textDelegate)
		{
			_text = textDelegate;
		}
		/// <summary>
		/// The camera moves only when text is read, not when this is called, and it moves again on
		/// every read.
		/// </summary>
		public void setCameraPanText(string text, Vector3 spot)
		{
			_text = () => 
			{ 
				PLAYER.lookAt(spot);
				return text;
			};

		}
		public void setCameraPanText(string text, Vector2 spot)
		{
			_text = () => 
			{ 
				PLAYER.lookAt(spot);
				return text;
			};
		}
		public void resetCameraPanText(string text)
		{
			_text = () => 
			{ 
				PLAYER.resetLook();
				return text;
			};
		}
		/// <summary>
		/// Builds a new dictionary on each read. It returns null if no option exists and an empty
		/// map if every condition is false. Labels that produce the same string keep the later
		/// branch.
		/// </summary>
		public Dictionary<string,DialogueTree> options
		{
			get
			{
				if (responseText == null)
				{
					return null;
				}
				var options = new Dictionary<string, DialogueTree>();
				for (int i = 0; i < responseText.Length; i++)
				{
					if (conditions [i]())
					{
						options [responseText [i]()] = branches [i];
					}
				}
				return options;
			}
		}

		public DialogueTree( int responsCount)
		{}
		public DialogueTree()
		{}

		/// <summary>
		/// Grows all three arrays by one and leaves the new last slot null for the caller to fill.
		/// The copy loop uses responseText.Length for every array, so the arrays must stay equal in
		/// length.
		/// </summary>
		private void addBranch()
		{
			if (responseText == null)
			{
				responseText = new DialogueTextMaker[1];
				conditions = new DialogueConditions[1];
				branches = new DialogueTree[1];
			}
			else
			{
				DialogueTextMaker[] newText = new DialogueTextMaker[responseText.Length + 1];
				DialogueConditions[] newConditions = new DialogueConditions[responseText.Length + 1];
				DialogueTree[] newBranches = new DialogueTree[responseText.Length + 1];
				for (int i = 0; i < responseText.Length; i++)
				{
					newText[i] = responseText[i];
					newConditions[i] = conditions[i];
					newBranches[i] = branches[i];
				}
				responseText = newText;
				conditions = newConditions;
				branches = newBranches;
			}
		}
		/// <summary>
		/// Copies rather than swaps, so the old slot keeps its values until the caller overwrites
		/// it.
		/// </summary>
		private void moveOption(int index, int newSpot)
		{
			responseText [newSpot] = responseText [index];
			conditions [newSpot] = conditions [index];
			branches [newSpot] = branches [index];
		}

		/// <summary>
		/// Drops every entry whose branch is result, not only the first one. If none would remain,
		/// all three arrays become null, so options returns null.
		/// </summary>
		public void removeOption(DialogueTree result)
		{
			if (branches != null) {
				for (int i = 0; i < branches.Length; i++) {
					if (branches [i] == result) {
						int count = 0;
						for (int k = 0; k < branches.Length; k++)
						{
							if (branches [k] == result)
							{
								count++;
							}
						}
						if (responseText.Length > count)
						{
							DialogueTextMaker[] newText = new DialogueTextMaker[responseText.Length-count];
							DialogueConditions[] newConditions = new DialogueConditions[responseText.Length-count];
							DialogueTree[] newBranches = new DialogueTree[responseText.Length-count];
							int j = 0;
							for (int i2 = 0; i2 < branches.Length; i2++)
							{
								if (branches [i2] != result)
								{
									newText[j] = responseText[i2];
									newConditions[j] = conditions[i2];
									newBranches[j] = branches[i2];
									j++;
								}
							}
							responseText = newText;
							conditions = newConditions;
							branches = newBranches;
						} else {
							responseText = null;
							conditions = null;
							branches = null;
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// index is not passed on, so the option is appended at the end with an always-true
		/// condition.
		/// </summary>
		public void addOption(int index, string text, DialogueTree result)
		{
			addOption (text, result);
		}

		/// <summary>
		/// Inserts by moving the option already at index to the new last slot. For example, A,B,C
		/// with index 0 becomes New,B,C,A. index may range from 0 to the old count.
		/// </summary>
		public void addOption(int index, DialogueTextMaker text, DialogueTree result)
		{
			addBranch ();

			int newSpotFromEnd = responseText.Length - 1;
			moveOption (index, newSpotFromEnd);

			responseText [index] = text;
			conditions [index] = () => { return true; };
			branches [index] = result;
		}

		public void addOption(int index, string text, DialogueTree result, DialogueConditions condition)
		{
			addBranch ();

			int newSpotFromEnd = responseText.Length - 1;
			moveOption (index, newSpotFromEnd);

			responseText [index] = () => { return text; };
			conditions [index] = condition;
			branches [index] = result;
		}

		public void addOption(int index, DialogueTextMaker text, DialogueTree result, DialogueConditions condition)
		{
			addBranch ();

			int newSpotFromEnd = responseText.Length - 1;
			moveOption (index, newSpotFromEnd);

			responseText [index] = text;
			conditions [index] = condition;
			branches [index] = result;
		}

		/// <summary>
		/// The new option fills the last slot, and an overload without a condition gets one that
		/// always returns true.
		/// </summary>
		public void addOption(string text, DialogueTree result)
		{
			addBranch ();

			int index = responseText.Length - 1;
			responseText[index] = () => { return text; };
			conditions[index] = () => { return true; };
			branches[index] = result;
		}

		public void addOption(DialogueTextMaker text, DialogueTree result)
		{
			addBranch ();

			int index = responseText.Length - 1;
			responseText[index] = text;
			conditions[index] = () => { return true; };
			branches[index] = result;
		}

		public void addOption(string text, DialogueTree result, DialogueConditions condition)
		{
			addBranch ();

			int index = responseText.Length - 1;
			responseText[index] = () => { return text; };
			conditions[index] = condition;
			branches[index] = result;
		}

		public void addOption(DialogueTextMaker text, DialogueTree result, DialogueConditions condition)
		{
			addBranch ();

			int index = responseText.Length - 1;
			responseText[index] = text;
			conditions[index] = condition;
			branches[index] = result;
		}
	}
}
