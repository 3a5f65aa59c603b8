/*
 * Runs the in-game chat panel: a row of channel tabs, a scrolling message list and a one-line
 * input. Characters typed in the game window reach the input field through the TextInput handler
 * while it has focus. CreateMessage sends the finished line to the battle session as a command,
 * whisper or channel chat, or else shows it locally. Messages from any thread are queued per
 * channel with AddMessage and become list entries only when Update drains the queues on the thread
 * that calls it, reusing a fixed pool of entries. While unfocused, the whole panel fades out.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CoOpSpRpG
{
    public class WidgetChat
    {
        List<GuiElement> baseCanvas;
        GuiElement baseUnderlay;

        ScrollCanvas textScroll;
        List<ChatEntry> pooledEntries;

        InputField inputField;
        /// <summary>
        /// Panel-level focus, kept in step with inputField.hasFocus by Focus, Unfocus and
        /// CreateMessage; Update uses it to drive the fade.
        /// </summary>
        public bool hasFocus = false;
        /// <summary>
        /// Channel that CreateMessage sends to; it starts as Global, matching selector tab 0.
        /// </summary>
        public MessageTarget channelTarget;
        public bool overrideType;
        MessageTarget overrideTarget;

        /// <summary>
        /// Seconds spent unfocused, capped at fadeDuration and reset to 0 while the panel has
        /// focus.
        /// </summary>
        float fadeTimer = 0;
        float alphaMultiplier = 1;
        float fadeDuration = 1;
        SelectorCanvas selectorCanvas;

        /// <summary>
        /// -1 means there is no whisper partner; CreateMessage whispers only when this is 0 or
        /// more, and then casts it to ushort.
        /// </summary>
        public int currentWhispId = -1;
        public int lastWhispId = -1;

        public WidgetChat()
        {
            baseCanvas = new List<GuiElement>();
            CreateElemenets();
            // Every character typed into the game window reaches keyboardCharacterEntered through
            // this handler.
            SCREEN_MANAGER.game.winForm.TextInput += Window_TextInput;

            // One queue per channel. AddMessage indexes this dictionary by channel, so a channel
            // not added here makes it throw KeyNotFoundException. The dictionary already exists
            // here because field initializers run before the constructor body.
            messageQueues.Add(MessageTarget.Ship, new ConcurrentQueue<string>());
            messageQueues.Add(MessageTarget.Whisper, new ConcurrentQueue<string>());
            messageQueues.Add(MessageTarget.GameMessage, new ConcurrentQueue<string>());
            messageQueues.Add(MessageTarget.Party, new ConcurrentQueue<string>());
            messageQueues.Add(MessageTarget.Local, new ConcurrentQueue<string>());
            messageQueues.Add(MessageTarget.Global, new ConcurrentQueue<string>());
        }

        /// <summary>
        /// Keeps the panel anchored to the bottom-left corner: with a 720-pixel viewport the top
        /// edge lands at 720 - 253 - 4 = 463. The 253 must match contentHeight in CreateElemenets.
        /// </summary>
        public void Resize()
        {
            int contentHeight = 253;
            int xWrap = 0;
            int yWrap = SCREEN_MANAGER.Device.Viewport.Height - contentHeight - 4;
            baseUnderlay.reposition(xWrap, yWrap, false);
        }

        /// <summary>
        /// Builds the element tree once. The underlay stacks a 22-pixel tab row, the message area
        /// and a 25-pixel input row vertically. The message area is 253 - 25 - 22 = 206 pixels
        /// high, and the scroll inside it is 2 pixels shorter to allow for its 2-pixel offset.
        /// </summary>
        private void CreateElemenets()
        {
            int contentWidth = 438;
            int contentHeight = 253;
            int height = 22;

            int xWrap = 0;
            int yWrap = SCREEN_MANAGER.Device.Viewport.Height - contentHeight - 4;

            Color transparentWhite = new Color(196, 250, 255, 210);

            baseCanvas.Add(new Canvas("underlay", SCREEN_MANAGER.GameArt[171], xWrap, yWrap, 0, 0, contentWidth, contentHeight, SortType.vertical, Color.White));
            baseUnderlay = baseCanvas.Last();

            GuiElement settingsUnderlay = baseUnderlay.AddCanvas("Settings underlay", SCREEN_MANAGER.white, 0, 0, contentWidth, height, SortType.vertical, CONFIG.transparentBlack);

            selectorCanvas = (SelectorCanvas)settingsUnderlay.AddSelectorCanvas("Selector wrap",SCREEN_MANAGER.white, 0, 0, contentWidth - 35, height, SortType.horizontal);
            selectorCanvas.renderBrackets = false;
            selectorCanvas.baseColor = CONFIG.transparentBlack;

            // Tab indices follow creation order: Global 0, Local 1, Group 2, Ship 3.
            // SwitchByCommand relies on this order.
            CheckBoxAdv selectorA = (CheckBoxAdv)selectorCanvas.AddCheckBoxAdv("Global", SCREEN_MANAGER.GameArt[172], 0, 0, 100, height,
                new CheckBoxAdv.ClickEvent(SwitchToGlobal), SCREEN_MANAGER.FF12, transparentWhite);
            selectorA.baseColor = Color.White;
            selectorA.highAlpha = 230;
            selectorA.lowAlpha = 190;
            CheckBoxAdv selectorB = (CheckBoxAdv)selectorCanvas.AddCheckBoxAdv("Local", SCREEN_MANAGER.GameArt[172], 1, 0, 100, height,
                new CheckBoxAdv.ClickEvent(SwitchToLocal), SCREEN_MANAGER.FF12, transparentWhite);
            selectorB.baseColor = Color.White;
            selectorB.highAlpha = 230;
            selectorB.lowAlpha = 190;
            CheckBoxAdv selectorC = (CheckBoxAdv)selectorCanvas.AddCheckBoxAdv("Group", SCREEN_MANAGER.GameArt[172], 1, 0, 100, height,
                new CheckBoxAdv.ClickEvent(SwitchToParty), SCREEN_MANAGER.FF12, transparentWhite);
            selectorC.baseColor = Color.White;
            selectorC.highAlpha = 230;
            selectorC.lowAlpha = 190;
            CheckBoxAdv selectorD = (CheckBoxAdv)selectorCanvas.AddCheckBoxAdv("Ship", SCREEN_MANAGER.GameArt[172], 1, 0, 100, height,
                 new CheckBoxAdv.ClickEvent(SwitchToShip), SCREEN_MANAGER.FF12, transparentWhite);
            selectorD.baseColor = Color.White;
            selectorD.highAlpha = 230;
            selectorD.lowAlpha = 190;

            BasicButton minimizeButton = (BasicButton)settingsUnderlay.AddButton("minimalize", SCREEN_MANAGER.GameArt[173], 1, 0, 34, height,
                new BasicButton.ClickEvent(PlaceholderFunction));
            minimizeButton.highAlpha = 230;
            minimizeButton.lowAlpha = 190;

            // Tab 0 and the Global channel are set together, so the highlighted tab matches where
            // messages go.
            selectorCanvas.selectorID = 0;
            channelTarget = MessageTarget.Global;

            GuiElement textWrap = baseUnderlay.AddCanvas("Wrap inner", SCREEN_MANAGER.white, 0, 0, contentWidth, contentHeight - 25 - height,
                SortType.vertical, CONFIG.transparentBlack);

            textScroll = (ScrollCanvas)textWrap.AddScrollCanvas("Textbox scroll", SCREEN_MANAGER.white, 0, 2, contentWidth, contentHeight - 25 - height -2,  SortType.vertical);
            textScroll.baseColor = new Color(0, 0, 0, 20);
            textScroll.SetSlider(6, 6);

            textWrap = baseUnderlay.AddCanvas("Wrap sending", SCREEN_MANAGER.white, 0, 2, contentWidth, 25,
                SortType.vertical, CONFIG.transparentBlack);

            inputField = (InputField)textWrap.AddInputField("", SCREEN_MANAGER.white, 0, 0, contentWidth, 25, null, SCREEN_MANAGER.FF12, CONFIG.textBrightColor, TextInputType.textFull);
            inputField.highAlpha = 20;
            inputField.lowAlpha = 0;
            textWrap.baseColor = new Color(0, 0, 0, 20);

            pooledEntries = new List<ChatEntry>();

            // Preallocates CONFIG.maxMessages entries. Recycle takes entries from this pool until
            // it is empty and then rewrites entries already shown, so the list never holds more
            // than this many messages.
            for (int i = 0; i < CONFIG.maxMessages; i++)
            {
                pooledEntries.Add(new ChatEntry("m", SCREEN_MANAGER.white, 0, 0, 0, 0, 270, 16, SortType.vertical, new ChatEntry.ClickChatEvent(PlaceholderFunction)));
            }
        }

        public void Focus()
        {
            hasFocus = true;
            inputField.hasFocus = true;
        }

        public void Unfocus()
        {
            hasFocus = false;
            inputField.hasFocus = false;
        }

        public void PlaceholderFunction(GuiElement sender)
        {

        }

        /// <summary>
        /// Selects a channel from code and moves the highlighted tab with it. Only Global, Local
        /// and Party are handled; any other target leaves both the tab and channelTarget unchanged.
        /// </summary>
        public void SwitchByCommand(MessageTarget target)
        {
            switch (target)
            {
                default:
                    break;
                case MessageTarget.Global:
                    selectorCanvas.SetSelectorTo(0);
                    SwitchToGlobal(null);
                    break;
                case MessageTarget.Local:
                    selectorCanvas.SetSelectorTo(1);
                    SwitchToLocal(null);
                    break;
                case MessageTarget.Party:
                    selectorCanvas.SetSelectorTo(2);
                    SwitchToParty(null);
                    break;
            }
        }

        /// <summary>
        /// Each SwitchTo handler clears overrideType and sets the channel. As tab click handlers
        /// they ignore sender, and SwitchByCommand passes null.
        /// </summary>
        public void SwitchToShip(GuiElement sender)
        {
            overrideType = false;
            channelTarget = MessageTarget.Ship;
        }

        public void SwitchToGlobal(GuiElement sender)
        {
            overrideType = false;
            channelTarget = MessageTarget.Global;
        }

        public void SwitchToLocal(GuiElement sender)
        {
            overrideType = false;
            channelTarget = MessageTarget.Local;
        }

        public void SwitchToParty(GuiElement sender)
        {
            overrideType = false;
            channelTarget = MessageTarget.Party;
        }

        /// <summary>
        /// Characters are accepted only while the game window is active and the input field has
        /// focus, so ordinary play input does not fill the chat line.
        /// </summary>
        public void InputChar(char character)
        {
            if (Game1.instance.IsActive && inputField.hasFocus)
            {
                inputField.InputCharacter(character);
            }
        }

        /// <summary>
        /// Carriage return is dropped so that pressing Enter does not add a character to the line.
        /// </summary>
        void keyboardCharacterEntered(char character)
        {
            if (character != '\r')
                InputChar(character);
        }

        /// <summary>
        /// Sends the current input, then always clears it and drops focus, even when the line was
        /// empty. In a BattleSessionSC, a line starting with '/' goes to commandSubmitted as words,
        /// e.g. "/w 5 hi" becomes ["w", "5", "hi"], and a bare "/" is discarded. In the whisper
        /// channel with a partner set, the line goes to WhisperById; otherwise it goes to
        /// chatSubmitted. Outside a battle session it is only shown locally under the profile name.
        /// </summary>
        public void CreateMessage(GuiElement sender = null)
        {
            if (inputField.inputFieldValue != "")
            {
                //CHECK IF COMMAND
                if (PLAYER.currentSession != null && PLAYER.currentSession.GetType() == typeof(BattleSessionSC)) //Check if we're in battle
                {
                    BattleSessionSC session = PLAYER.currentSession as BattleSessionSC;

                    if (inputField.inputFieldValue.StartsWith("/"))
                    {
                        if (inputField.inputFieldValue != "/")
                            session.commandSubmitted(inputField.inputFieldValue.TrimStart('/').Split(' '), channelTarget);
                    }
                    else if (channelTarget == MessageTarget.Whisper && currentWhispId >= 0)
                    {
                        session.WhisperById(inputField.inputFieldValue, (ushort)currentWhispId);
                    }
                    else
                    {
                        session.chatSubmitted(inputField.inputFieldValue, channelTarget, 0);
                    }
                }
                else
                    AddMessage(PLAYER.profile.name, inputField.inputFieldValue, channelTarget);
            }
            inputField.inputFieldValue = "";
            hasFocus = false;
            inputField.hasFocus = false;
        }

        /// <summary>
        /// Each frame runs in this order: element input and animation, then queued messages are
        /// turned into entries, then the fade alpha is applied to the whole underlay.
        /// </summary>
        public void Update(float elapsed, MouseAction clickState, Rectangle mousePos)
        {
            foreach (GuiElement element in baseCanvas)
            {
                // Mouse hits are tested only while the game window is active, but animation still
                // advances.
                if (Game1.instance.IsActive)
                    element.mouseCheck(mousePos, clickState);
                element.update(elapsed, mousePos, clickState);
            }

            foreach (MessageTarget target in messageQueues.Keys)
            {
                string result;
                ConcurrentQueue<string> queue = messageQueues[target];

                // Each queue is drained completely, so every message added since the last frame
                // appears in this frame.
                while (queue.TryDequeue(out result))
                {
                    Recycle(result, target);
                }
            }

            if (hasFocus)
            {
                fadeTimer = 0;
                alphaMultiplier = 1;
            }
            else
            {
                fadeTimer += elapsed;
                if (fadeTimer > fadeDuration)
                    fadeTimer = fadeDuration;

                // Opacity stays at 1 for the first half of fadeDuration and then falls linearly.
                // With fadeDuration 1, t = 0.25 gives (1 - 0.25) * 2 = 1.5, clamped to 1; t = 0.75
                // gives 0.5; t = 1 gives 0.
                alphaMultiplier = 1 - (fadeTimer / fadeDuration);
                alphaMultiplier *= 2f;
                alphaMultiplier = MathHelper.Clamp(alphaMultiplier, 0f, 1f);
            }
            baseUnderlay.alphaMultiplier = alphaMultiplier;
        }
        void Window_TextInput(object sender, TextInputEventArgs e)
        {
            keyboardCharacterEntered(e.Character);
        }

        /// <summary>
        /// Switches the input to whisper mode for the given id; the selector tab is not moved.
        /// </summary>
        public void EstabilishWhisper(ushort id)
        {
            currentWhispId = id;
            channelTarget = MessageTarget.Whisper;
        }

        public void AddMessage(string name, string message, MessageTarget messageType)
        {
            // Formats the time in 12-hour style without AM/PM, e.g. "3:07:09 [Pilot]: hello". This
            // only queues the text; the entry is built later in Update.
            messageQueues[messageType].Enqueue(DateTime.Now.ToString("h:mm:ss") + " [" + name + "]: " + message);
        }

        /// <summary>
        /// Unformatted variant: the text is shown exactly as given, with no time or name.
        /// </summary>
        public void AddMessage(string message, MessageTarget messageType)
        {
            messageQueues[messageType].Enqueue(message);
        }

        /// <summary>
        /// Stores the id only; it does not change the channel or currentWhispId.
        /// </summary>
        public void ResolveNewWhisper(ushort chatID)
        {
            lastWhispId = chatID;
        }

        /// <summary>
        /// Turns one message into a shown entry. While the pool lasts, a fresh entry is filled and
        /// inserted. After that, an entry already in the list is rewritten and is scheduled for
        /// removal and re-adding. Indexing by toRemove.Count steps past entries already scheduled
        /// for deletion, so each further message in the same frame takes a different entry.
        /// </summary>
        void Recycle(string message, MessageTarget messageType)
        {
            ChatEntry entry;

            if (pooledEntries.Count > 0)
            {
                entry = pooledEntries[0];
                entry.SetEntry(message,messageType);

                textScroll.InsertEntry(entry);
                pooledEntries.RemoveAt(0);
            }
            else
            {
                entry = (ChatEntry)textScroll.elementList[textScroll.toRemove.Count];
                entry.SetEntry(message, messageType);
                textScroll.scheduleDelete(entry);
                textScroll.scheduleAdd(entry);
            }

            // Scrolls to the end after every message so the newest line stays in view.
            textScroll.repositionEnd(false);
        }


        /// <summary>
        /// Update walks every key of this dictionary, so any channel added to it is drained as
        /// well.
        /// </summary>
        public Dictionary<MessageTarget, ConcurrentQueue<string>> messageQueues = new Dictionary<MessageTarget, ConcurrentQueue<string>>();

        

        public void AddPlayer(string name, string id)
        {
        }

        public void RemovePlayer(string id)
        {
        }

        public void UpdatePlayer(string id, int newReleation)
        {
        }

        /// <summary>
        /// The fade is not applied here; it reaches every element through the underlay's
        /// alphaMultiplier, which Update sets.
        /// </summary>
        public void Draw(SpriteBatch batch)
        {
            foreach (GuiElement element in baseCanvas)
                element.Draw(batch);
        }

    }
}
