/*
 * Lets a player upload a folder of mod files to the Steam Workshop from inside the game, either
 * creating a new workshop item or updating an existing one whose numeric id is typed in. The
 * constructor lays out text fields, tag check boxes and buttons at fixed pixel positions, and Init
 * resets their contents and registers the Steamworks call-result handlers each time the screen
 * opens. Update works out whether Upload may be shown, handles clicks, opens native folder and
 * file pickers on blocking STA threads, and polls upload progress. Steam callbacks and progress
 * checks push text into a concurrent queue that Update drains into a fixed-length message log,
 * which Draw renders with fading transparency.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Steamworks;
using System.Collections.Concurrent;
using System.Windows.Forms;
using System.Threading;

using Keys = Microsoft.Xna.Framework.Input.Keys;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;

namespace CoOpSpRpG
{
    /// <summary>
    /// Drives the Steamworks UGC sequence: CreateItem for new items only, then StartItemUpdate, the
    /// SetItem* calls on the returned handle, and SubmitItemUpdate, with results arriving through
    /// the two CallResult fields.
    /// </summary>
    public class ModUploadScreen : Screen
    {
        /// <summary>
        /// Previous frame's keyboard and mouse states. Escape and clicks act on release, found by
        /// comparing these with the current frame.
        /// </summary>
        KeyboardState oldState;
        MouseState oldMouse;

        /// <summary>
        /// Message log with the newest entry at index 0. Update shifts entries down as new ones
        /// arrive, and whatever was at the last index is dropped.
        /// </summary>
        string[] messages;
        /// <summary>
        /// Filled by doUpload, stateProgress and both Steam result handlers, and drained only in
        /// Update, which keeps writes to the messages array in one place.
        /// </summary>
        ConcurrentQueue<string> messageQueue;

        /// <summary>
        /// Top-left corner of the message log. Each non-null entry is drawn 20 pixels below the one
        /// before it.
        /// </summary>
        Vector2 homespot = new Vector2(500, 550);

        /// <summary>
        /// Created in Init. Set binds each one to a specific SteamAPICall_t, and the matching
        /// handler runs when Steamworks delivers that call's result.
        /// </summary>
        protected CallResult<CreateItemResult_t> m_itemCreated;
        protected CallResult<SubmitItemUpdateResult_t> m_itemSubmitted;

        /// <summary>
        /// Stays Invalid until an update handle is started. While it is valid, Update polls upload
        /// progress every frame, and it returns to Invalid only after a submit result arrives.
        /// </summary>
        UGCUpdateHandle_t currentHandle = UGCUpdateHandle_t.Invalid;

        /// <summary>
        /// Last upload status that was reported. Only a change from this value produces a log
        /// message, so a status that persists over many frames is logged once.
        /// </summary>
        Steamworks.EItemUpdateStatus lastStatus;

        string warn = "This process requires that your account has accepted the steam workshop terms of service.";
        string secondwarn = "Leave this field blank if you want to create a new workshop item.";

        /// <summary>
        /// Filled in Init, wrapped to 800 pixels with the medium font.
        /// </summary>
        string explanation;

        /// <summary>
        /// When it holds typed text rather than its placeholder, doUpload updates the item with
        /// that id instead of creating a new one.
        /// </summary>
        TextInput idOverride;
        TextInput pathEditor;

        /// <summary>
        /// Listing built by selectFolder. Draw shows it in blue when validDir is true and in red
        /// otherwise.
        /// </summary>
        private string foundFiles = "";
        /// <summary>
        /// Published file id shown in the overlay page after a successful submit. It comes from the
        /// typed id or from the id returned by CreateItem.
        /// </summary>
        private string currentFileSubmitIdString = "";
        Vector2 foundFilesSpot;
        Vector2 explainSpot;
        Vector2 warnSpot;
        Vector2 warnSpot2;
        Vector2 previewSpot;
        Vector2 chooseTagsText;

        TextInput nameEditor;
        TextInput descEditor;


        CheckBox tagTier1;
        CheckBox tagTier2;
        CheckBox tagOtherTech;
        CheckBox tagFreelancer;
        CheckBox tagSSC;
        CheckBox tagPirate;
        CheckBox tagDerelict;
        CheckBox tagCustomSpawn;

        CheckBox tagCustomArt;
        CheckBox tagStandardArt;


        /// <summary>
        /// A box's glow flag means it is selected. The text of each glowing box becomes one
        /// workshop tag, in this list's order.
        /// </summary>
        List<CheckBox> chosenTags;

        AnimatedButton submit;
        AnimatedButton pickFolder;

        AnimatedButton veiwAgreement;

        AnimatedButton cancel;

        /// <summary>
        /// Every control that gets hover, update and draw each frame, including the text inputs and
        /// check boxes. fields holds only the four text inputs, which take typed characters and
        /// share exclusive focus.
        /// </summary>
        List<Clickable> buttons;
        List<TextInput> fields;

        /// <summary>
        /// Written by the dialog thread and read only after that thread has ended. Null means the
        /// dialog was cancelled.
        /// </summary>
        private string dialogueSelectionPathOut;
        private string dataDir;

        /// <summary>
        /// True only when the chosen folder is not the Data folder, holds at least one file, and
        /// every file has an accepted extension. Upload stays hidden while it is false.
        /// </summary>
        bool validDir;

        /// <summary>
        /// The 200x200 area where the preview is drawn. It also acts as the click target for
        /// choosing the preview image.
        /// </summary>
        Rectangle previewImageSpot;

        Texture2D previewImage;

        /// <summary>
        /// Set only when a chosen PNG loads into a texture, then passed to SetItemPreview.
        /// </summary>
        string previewImagePath;

        /// <summary>
        /// Length of the message log. Draw's fade divides by 20.0, which matches this value.
        /// </summary>
        const int messageCount = 20;

        /// <summary>
        /// Passed as the AppId_t for both CreateItem and StartItemUpdate.
        /// </summary>
        const uint steamAppId = 0;



        /// <summary>
        /// Lays out controls from top to bottom using a running y coordinate, index. Traced: index
        /// 10 gives the explanation row, 110 gives idOverride at (20,110), and 160 gives View
        /// Agreement at (20,160) with the preview box at (920,160). The tag rows fall at y 375 and
        /// 405, Upload and Cancel at 435, and the file listing at 485.
        /// </summary>
        public ModUploadScreen(GraphicsDevice device, string name) : base(device, name)
        {
            // Path with a trailing separator. selectFolder trims trailing separators on both
            // sides before comparing, so the folder with or without one counts as the same.
            dataDir = Path.Combine(Directory.GetCurrentDirectory(), "Data") + Path.DirectorySeparatorChar;
            var index = 10;
            int start = 20;
            explainSpot = new Vector2(200, index);

            index = index + 100;
            idOverride = new TextInput(new Vector2(start, index), 400);
            warnSpot2 = new Vector2(start + 420, index);
            index = index + 50;
            warnSpot = new Vector2(start + 210, index + 10);
            veiwAgreement = new AnimatedButton("View Agreement", new Vector2(start, index));

            previewSpot = new Vector2(start + 900, index);
            previewImageSpot = new Rectangle(start + 900, index, 200, 200);
            index = index + 50;
            pickFolder = new AnimatedButton("Choose Directory", new Vector2(start, index));

            pathEditor = new TextInput(new Vector2(start + 220, index + 10), 600);
            index = index + 50;
            nameEditor = new TextInput(new Vector2(start, index + 10), 400);
            index = index + 50;
            descEditor = new TextInput(new Vector2(start, index), 850);
            index = index + 20;
            chooseTagsText = new Vector2(start + 50, index);
            index = index + 45;

            chosenTags = new List<CheckBox>();

            // Each check box in a row sits 160 pixels right of the previous one, so the first
            // row's boxes land at x 20, 180, 340, 500 and 660.
            var offset = 0;
            int increment = 160;

            tagTier1 = new CheckBox(false, "Tier1");
            tagTier1.position = new Vector2(start + offset, index);
            offset += increment;

            tagTier2 = new CheckBox(false, "Tier2");
            tagTier2.position = new Vector2(start + offset, index);
            offset += increment;

            tagOtherTech = new CheckBox(false, "OtherTech");
            tagOtherTech.position = new Vector2(start + offset, index);
            offset += increment;

            tagCustomArt = new CheckBox(false, "CustomArt");
            tagCustomArt.position = new Vector2(start + offset, index);
            offset += increment;

            tagStandardArt = new CheckBox(false, "StandardArt");
            tagStandardArt.position = new Vector2(start + offset, index);

            // The second tag row starts 30 pixels lower, with offset reset to 0.
            index = index + 30;

            offset = 0;

            tagCustomSpawn = new CheckBox(false, "CustomSpawn");
            tagCustomSpawn.position = new Vector2(start + offset, index);
            offset += increment;

            tagFreelancer = new CheckBox(false, "Freelancer");
            tagFreelancer.position = new Vector2(start + offset, index);
            offset += increment;

            tagPirate = new CheckBox(false, "Pirate");
            tagPirate.position = new Vector2(start + offset, index);
            offset += increment;

            tagSSC = new CheckBox(false, "SSC");
            tagSSC.position = new Vector2(start + offset, index);
            offset += increment;

            tagDerelict = new CheckBox(false, "Derelict");
            tagDerelict.position = new Vector2(start + offset, index);
            offset += increment;

            index = index + 30;

            submit = new AnimatedButton("Upload", new Vector2(start, index));
            cancel = new AnimatedButton("Cancel/Exit", new Vector2(start+ 500, index));

            index += 50;

            foundFilesSpot = new Vector2(start, index);
 


            // The order here is the order of hover, update and draw. Text inputs and check boxes
            // go in as Clickable too.
            buttons = new List<Clickable>();
            fields = new List<TextInput>();

            buttons.Add(veiwAgreement);
            buttons.Add(pickFolder);
            buttons.Add(submit);
            buttons.Add(pathEditor);
            buttons.Add(nameEditor);
            buttons.Add(descEditor);
            buttons.Add(idOverride);
            buttons.Add(cancel);

            fields.Add(pathEditor);
            fields.Add(nameEditor);
            fields.Add(descEditor);
            fields.Add(idOverride);
 
            buttons.Add(tagTier1);
            buttons.Add(tagTier2);
            buttons.Add(tagOtherTech);
            buttons.Add(tagCustomArt);
            buttons.Add(tagStandardArt);
            buttons.Add(tagCustomSpawn);
            buttons.Add(tagFreelancer);
            buttons.Add(tagPirate);
            buttons.Add(tagSSC);
            buttons.Add(tagDerelict);

            // Tag order sent to Steam follows this list.
            chosenTags.Add(tagTier1);
            chosenTags.Add(tagTier2);
            chosenTags.Add(tagOtherTech);
            chosenTags.Add(tagCustomArt);
            chosenTags.Add(tagStandardArt);
            chosenTags.Add(tagCustomSpawn);
            chosenTags.Add(tagFreelancer);
            chosenTags.Add(tagPirate);
            chosenTags.Add(tagSSC);
            chosenTags.Add(tagDerelict);




        }

        /// <summary>
        /// Runs each time the screen opens and resets the inputs. hasPreviewText marks placeholder
        /// text, so the readiness check in Update treats these fields as empty until the user
        /// types.
        /// </summary>
        public override bool Init()
        {
            explanation = SCREEN_MANAGER.wrapText(SCREEN_MANAGER.FFMed, "This script allows you to upload a directory containing mod files to the steam workshop. Please make certain the directory contains ONLY your mod files, as the script will attempt to upload the entire directory. Upload option is locked until all fields are filled.", 800);
            foundFiles = "";
            pathEditor.text = "";
            validDir = false;

            nameEditor.text = "Enter a name for your item.";
            nameEditor.hasPreviewText = true;

            descEditor.text = "Enter a description for your item.";
            descEditor.hasPreviewText = true;

            idOverride.text = "Id of existing workshop item";
            idOverride.hasPreviewText = true;

            // A fresh array and queue, which clears the log from any earlier visit.
            messages = new string[messageCount];
            messageQueue = new ConcurrentQueue<string>();


            m_itemCreated = CallResult<CreateItemResult_t>.Create(OnItemCreated);
            m_itemSubmitted = CallResult<SubmitItemUpdateResult_t>.Create(OnItemSubmitted);


            // Clears tag selections left from a previous visit.
            foreach (var v in chosenTags) { v.glow = false; }

            // Typed characters come from the window TextInput event, not from polling the
            // keyboard. Shutdown must unsubscribe, or earlier instances of this screen would keep
            // receiving keys.
            SCREEN_MANAGER.game.winForm.TextInput += Window_TextInput;

            return base.Init();
        }

        /// <summary>
        /// Forwards characters from the window event to the focused fields.
        /// </summary>
        void Window_TextInput(object sender, TextInputEventArgs e)
        {
            keyboardCharacterEntered(e.Character);
        }

        /// <summary>
        /// Character 27 is the ASCII escape and leaves the screen. Any other character goes to
        /// every field with focus; clicks give focus to one field at a time.
        /// </summary>
        private void keyboardCharacterEntered(char character)
        {
            if (character == 27)
            {
                SCREEN_MANAGER.pop_screen("menu");
                return;
            }


            foreach (var v in fields)
            {
                if (v.hasFocus)
                    v.CharacterEntered(character);
            }
        }

        /// <summary>
        /// Detaches the key handler and releases the preview texture. Any exception from Dispose is
        /// swallowed, and the reference and path are cleared either way.
        /// </summary>
        public override void Shutdown()
        {
            SCREEN_MANAGER.game.winForm.TextInput -= Window_TextInput;

            if (previewImage != null)
            {
                try
                {
                    previewImage.Dispose();
                }
                catch { }
                previewImage = null;
            }
            previewImagePath = null;


        }


        /// <summary>
        /// Runs only when validDir is true. With a typed id, it parses the id and configures an
        /// update directly. Without one, it starts CreateItem, and OnItemCreated carries on once
        /// Steam answers. If the id doesn't parse as an unsigned 64-bit number (for example
        /// "12abc"), only the first message is queued and nothing is sent.
        /// </summary>
        private void doUpload()
        {
            if (validDir)
            {
                if (!idOverride.hasPreviewText && idOverride.text != "")
                {
                    messageQueue.Enqueue("Attempting to upload contents of an existing item.");
                    currentFileSubmitIdString = idOverride.text;
  
                    UInt64 val;
                    if (UInt64.TryParse(idOverride.text, out val))
                    {
                        PublishedFileId_t pfs = new PublishedFileId_t(val);
                        // Storing the handle makes Update start polling its progress.
                        var handle = SteamUGC.StartItemUpdate(new AppId_t(steamAppId), pfs);
                        currentHandle = handle;


                        // These calls only record changes on the handle. Nothing is uploaded until
                        // SubmitItemUpdate.
                        SteamUGC.SetItemTitle(handle, nameEditor.text);
                        SteamUGC.SetItemDescription(handle, descEditor.text);
                        SteamUGC.SetItemVisibility(handle, ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic);
                        // The folder path itself is the content, so everything in that folder is
                        // uploaded.
                        SteamUGC.SetItemContent(handle, pathEditor.text);
                        SteamUGC.SetItemPreview(handle, previewImagePath);
                        SteamUGC.SetItemMetadata(handle, "flotilla_firstmodtype");

                        var tags = new List<string>();
                        foreach(var v in chosenTags)
                        {
                            if(v.glow)
                                tags.Add(v.text);
                        }

                        SteamUGC.SetItemTags(handle, tags);
                        messageQueue.Enqueue("Uploading item.");
                        // The second argument is the change note. The returned call is bound to
                        // m_itemSubmitted so OnItemSubmitted gets the result.
                        var submit = SteamUGC.SubmitItemUpdate(handle, "Created this junk");
                        m_itemSubmitted.Set(submit);
          
                        return;

                    }

                }
                else
                {

                    
                    // Asynchronous: the new item's id arrives later in OnItemCreated.
                    SteamAPICall_t item = SteamUGC.CreateItem(new AppId_t(steamAppId), EWorkshopFileType.k_EWorkshopFileTypeCommunity);
                    m_itemCreated.Set(item);
                    // Clearing validDir keeps Upload hidden, because Update recomputes visibility
                    // from it each frame. It stays hidden until a folder is chosen again.
                    validDir = false;
                    submit.visible = false;

                    return;

                }
            }
        }


        /// <summary>
        /// Runs on its own STA thread. The dialog starts in the Dumps folder, and it leaves the
        /// chosen path, or null on cancel, in dialogueSelectionPathOut.
        /// </summary>
        void folderSelectDialogueBox()
        {
            using (var fbd = new FolderBrowserDialog())
            {
                fbd.SelectedPath = Path.Combine(Directory.GetCurrentDirectory(), "Dumps") + Path.DirectorySeparatorChar;
                DialogResult result = fbd.ShowDialog();

                if (result == DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                {
                    dialogueSelectionPathOut = fbd.SelectedPath;
                    return;

                }
                else
                {
                    dialogueSelectionPathOut = null;
                }
            }
        }

        /// <summary>
        /// Same pattern for the preview image: a single PNG, starting in the Profiles folder, with
        /// null on cancel.
        /// </summary>
        void fileSelectDialogueBox()
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            openFileDialog1.Filter = "PNG files|*.png";
            openFileDialog1.Title = "Select a preview image";
            openFileDialog1.Multiselect = false;
            openFileDialog1.InitialDirectory = Path.Combine(Directory.GetCurrentDirectory(), "Profiles") + Path.DirectorySeparatorChar;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                dialogueSelectionPathOut = openFileDialog1.FileName;
            }
            else
            {
                dialogueSelectionPathOut = null;
            }
        }



        /// <summary>
        /// Windows Forms dialogs need an STA thread, so the dialog runs on a new one. The game
        /// thread sleeps in 100 ms steps until that thread ends, which means no Update or Draw runs
        /// while the dialog is open.
        /// </summary>
        void selectFolder()
        {
            Thread oThread = new Thread(new ThreadStart(folderSelectDialogueBox));
            oThread.SetApartmentState(ApartmentState.STA);

            // Start the thread
            oThread.Start();

            while (oThread.IsAlive)
            {
                Thread.Sleep(100);
            }

            // Null means the dialog was cancelled, and the folder is marked invalid.
            if (dialogueSelectionPathOut != null)
            {
                // Refuses the game's own Data folder. The comparison ignores case and trailing
                // separators.
                if (string.Equals(dialogueSelectionPathOut.TrimEnd(Path.DirectorySeparatorChar), dataDir.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                {
                    // On rejection the path field and file listing keep their earlier contents,
                    // but validDir is cleared.
                    SCREEN_MANAGER.alerts.Enqueue("Please don't upload the data directory");

                    validDir = false;

                    return;
                }

                pathEditor.text = dialogueSelectionPathOut;

                // Only files directly inside the folder are listed and checked; subfolders are
                // neither listed nor validated.
                var files = Directory.GetFiles(dialogueSelectionPathOut);

                // An empty folder is invalid.
                validDir = (files.Length != 0);

                foundFiles = "Files in selected directory:" + '\n';
                foreach(var v in files)
                {
                    var t = Path.GetFileName(v);
                    foundFiles += t;
                    // Every file name is listed, and each one that fails is marked. EndsWith here
                    // is case-sensitive, so "ship.flt" passes while "ship.FLT" or "readme.txt"
                    // marks the folder invalid.
                    if(!t.EndsWith(".flt") && !t.EndsWith(".bdm") && !t.EndsWith(".tdb"))
                    {
                        foundFiles += " (invalid file type)";
                        validDir = false;
                    }
                    foundFiles += '\n';
                }

            }
            else
            {
                validDir = false;
            }
        }

        /// <summary>
        /// Uses the same blocking STA-thread pattern as selectFolder. A cancelled dialog keeps the
        /// current preview. Otherwise the old texture is disposed first, and if the new PNG fails
        /// to load, previewImage ends up null, which hides Upload.
        /// </summary>
        void selectPreviewImage()
        {
            Thread oThread = new Thread(new ThreadStart(fileSelectDialogueBox));
            oThread.SetApartmentState(ApartmentState.STA);

            // Start the thread
            oThread.Start();

            while (oThread.IsAlive)
            {
                Thread.Sleep(100);
            }

            if (dialogueSelectionPathOut != null)
            {
                if (previewImage != null) {
                    previewImage.Dispose();
                }
                previewImage = SCREEN_MANAGER.readTexFromPng(dialogueSelectionPathOut);
                if (previewImage != null)
                {
                    previewImagePath = dialogueSelectionPathOut;
                }

            }
        }

        /// <summary>
        /// Called each frame. Upload is shown only when the folder is valid, the name and
        /// description hold typed non-empty text, and a preview image is loaded. The id field is
        /// optional.
        /// </summary>
        public override void Update(float elapsed)
        {
            var ks = Keyboard.GetState();
            var ms = Mouse.GetState();

            // A 1x1 rectangle at the cursor, used for every hit test.
            var clicker = new Rectangle(ms.X, ms.Y, 1, 1);



            var ready = true;

            if (!validDir)
            {
                ready = false;
            }

            if (nameEditor.hasPreviewText || nameEditor.text == "")
            {
                ready = false;
            }

            if (descEditor.hasPreviewText || descEditor.text == "")
            {
                ready = false;
            }


            if(previewImage == null)
            {
                ready = false;
            }

            // Recomputed every frame, so it overrides the visibility set in doUpload.
            submit.visible = ready;


            foreach (Clickable c in buttons)
            {
                c.hover(clicker);
                c.update(elapsed);
            }

            // Acts on Escape release, comparing against last frame's state. Window TextInput can
            // also pop the screen on the same key.
            if (!ks.IsKeyDown(Keys.Escape) && oldState.IsKeyDown(Keys.Escape))
            {
                SCREEN_MANAGER.pop_screen("menu");
            }

            // Polls only while an update handle is active.
            if (currentHandle != UGCUpdateHandle_t.Invalid)
            {
               
                stateProgress(currentHandle);

            }

            string newMessage;

            // Each message pushes the log down one slot. If three arrive in one frame, the last
            // one dequeued ends at index 0 and the first at index 2.
            while (messageQueue.TryDequeue(out newMessage))
            {
                for(var i = messageCount-1; i > 0; i--)
                {
                    messages[i] = messages[i - 1];
                }
                messages[0] = newMessage;
            }


            // A click is a release after a press, detected the same way as Escape.
            if (ms.LeftButton == ButtonState.Released && oldMouse.LeftButton == ButtonState.Pressed)
            {
                if (clicker.Intersects(veiwAgreement.region))
                {
                    SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/workshop/workshoplegalagreement/");
                }

                if (clicker.Intersects(cancel.region))
                {
                    SCREEN_MANAGER.pop_screen("menu");
                }


                if (clicker.Intersects(pickFolder.region))
                {
                    selectFolder();

                }

                if (clicker.Intersects(previewImageSpot))
                {
                    selectPreviewImage();

                }

                // Clicking a field moves focus to it alone. Clicking elsewhere leaves focus
                // unchanged.
                foreach(var v in fields)
                {
                    if (clicker.Intersects(v.region))
                    {
                        foreach(var k in fields)
                        {
                            k.hasFocus = false;
                        }
                        v.hasFocus = true;
                    }
                }

                // Each click on a tag toggles its selection.
                foreach (var v in chosenTags)
                {
                    if (clicker.Intersects(v.region))
                    {
                        v.glow = !v.glow;
                    }
                }

                // The visibility check is needed because a hidden button still has a region that
                // can be clicked.
                if (submit.visible && clicker.Intersects(submit.region))
                {
                    doUpload();
                }

            }

            // Saved here so the next frame can detect releases.
            oldState = ks;
            oldMouse = ms;
        }

        /// <summary>
        /// GetItemUpdateProgress returns a status and fills in the total and processed byte counts,
        /// which go unused here. Statuses with no case in the switch log nothing but are still
        /// remembered.
        /// </summary>
        void stateProgress(UGCUpdateHandle_t handle)
        {
            
            ulong targ, done;

            var progress = SteamUGC.GetItemUpdateProgress(handle, out targ, out done);

            if (progress != lastStatus)
            {
                switch (progress)
                {
                    case EItemUpdateStatus.k_EItemUpdateStatusCommittingChanges:
                        messageQueue.Enqueue("Committing changes...");
                        break;
                    case EItemUpdateStatus.k_EItemUpdateStatusInvalid:
                        messageQueue.Enqueue("Item invalid ... dunno why! :(");
                        break;
                    case EItemUpdateStatus.k_EItemUpdateStatusUploadingPreviewFile:
                        messageQueue.Enqueue("Uploading preview image...");
                        break;
                    case EItemUpdateStatus.k_EItemUpdateStatusUploadingContent:
                        messageQueue.Enqueue("Uploading content...");
                        break;
                    case EItemUpdateStatus.k_EItemUpdateStatusPreparingConfig:
                        messageQueue.Enqueue("Preparing configuration...");
                        break;
                    case EItemUpdateStatus.k_EItemUpdateStatusPreparingContent:
                        messageQueue.Enqueue("Preparing content...");
                        break;
                }
                lastStatus = progress;
            }
        }


        /// <summary>
        /// On an I/O failure it logs and stops. Four failure codes get their own messages, and any
        /// other non-OK result logs nothing. On success it configures and submits the new item just
        /// as doUpload does for an existing id, so a change to one path usually has to be made in
        /// the other too.
        /// </summary>
        void OnItemCreated(CreateItemResult_t callback, bool ioFailure)
        {
            if (ioFailure)
            {
                messageQueue.Enqueue("I/O Failure getting new item.");
                return;
            }
            switch (callback.m_eResult)
            {
                case EResult.k_EResultAccessDenied:
                    messageQueue.Enqueue("Access denied.");
                    messageQueue.Enqueue("Why was it denied?");
                    messageQueue.Enqueue("Nobody knows.");
                    messageQueue.Enqueue("I just send messages to the steam server and relay the response.");
                    messageQueue.Enqueue("It could be your internet sucks.");
                    break;
                case EResult.k_EResultBanned:
                    messageQueue.Enqueue("I can't upload this because of account permission issues, but the only reason for that is...");
                    messageQueue.Enqueue("Wow.");
                    messageQueue.Enqueue("It says here you're banned.");
                    messageQueue.Enqueue("You managed to get banned from workshop participation.");
                    messageQueue.Enqueue("What did you do?");
                    messageQueue.Enqueue("Actually nevermind, I don't even care. I'm just a simple script that uploads things.");
                    break;
                case EResult.k_EResultTimeout:
                    messageQueue.Enqueue("Timeout.");
                    break;
                case EResult.k_EResultNotLoggedOn:
                    messageQueue.Enqueue("Not logged in.");
                    break;
            }
            if (callback.m_eResult == EResult.k_EResultOK)
            {
                messageQueue.Enqueue("Item created.");
                messageQueue.Enqueue("Configuring item.");
                // Kept for the page opened after the submit succeeds.
                currentFileSubmitIdString = callback.m_nPublishedFileId.ToString();
                var handle = SteamUGC.StartItemUpdate(new AppId_t(steamAppId), callback.m_nPublishedFileId);
                currentHandle = handle;


                SteamUGC.SetItemTitle(handle, nameEditor.text);
                SteamUGC.SetItemDescription(handle, descEditor.text);
                SteamUGC.SetItemVisibility(handle, ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic);
                SteamUGC.SetItemContent(handle, pathEditor.text);
                SteamUGC.SetItemPreview(handle, previewImagePath);
                SteamUGC.SetItemMetadata(handle, "flotilla_firstmodtype");

                var tags = new List<string>();
                foreach (var v in chosenTags)
                {
                    if (v.glow)
                        tags.Add(v.text);
                }
                SteamUGC.SetItemTags(handle, tags);
                messageQueue.Enqueue("Uploading item.");
                var submit = SteamUGC.SubmitItemUpdate(handle, "Created this junk");
                m_itemSubmitted.Set(submit);

            }

        }

        /// <summary>
        /// Ends the upload flow. On success it opens the item's page in the Steam overlay using the
        /// stored id, and it clears the handle so progress polling stops.
        /// </summary>
        void OnItemSubmitted(SubmitItemUpdateResult_t callback, bool ioFailure)
        {
            if (ioFailure)
            {
                messageQueue.Enqueue("I/O Failure submitting item.");
                return;
            }
            // On failure the result is reported and progress polling stops.
            if (callback.m_eResult == EResult.k_EResultOK)
            {
                messageQueue.Enqueue("item submitted. Holy cow did it work? What now?");
                messageQueue.Enqueue("opening workshop browser.");
                SteamFriends.ActivateGameOverlayToWebPage("http://steamcommunity.com/sharedfiles/filedetails/?id=" + this.currentFileSubmitIdString);
                currentHandle = UGCUpdateHandle_t.Invalid;
            }
            else
            {
                messageQueue.Enqueue("Item submit failed: " + callback.m_eResult);
                currentHandle = UGCUpdateHandle_t.Invalid;
            }
        }

        /// <summary>
        /// Clears the screen to black and draws everything in one batch: the preview or a dark-red
        /// placeholder, the labels, the file listing, all controls, and the fading message log.
        /// </summary>
        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            SCREEN_MANAGER.Device.Clear(Color.Black);

            batch.Begin(SpriteSortMode.FrontToBack, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);

            if(previewImage != null)
            {
                batch.Draw(previewImage, previewImageSpot, Color.White);
            }
            else
            {
                batch.Draw(SCREEN_MANAGER.white, previewImageSpot, Color.DarkRed);
                batch.DrawString(SCREEN_MANAGER.FFMed, "Select Preview\nImage", previewSpot, CONFIG.textColor);
            }

            batch.DrawString(SCREEN_MANAGER.FFMed, "---- Select applicable tags ----", chooseTagsText, CONFIG.textColor);
            


            // DrawString throws on characters the font can't render. The catch keeps a file name
            // containing such characters from breaking the frame.
            if (foundFiles != null)
            {
                try
                {
                    if (validDir)
                    {
                        batch.DrawString(SCREEN_MANAGER.FFTiny, foundFiles, foundFilesSpot, CONFIG.textColorBlue);

                    }
                    else
                    {

                        batch.DrawString(SCREEN_MANAGER.FFTiny, foundFiles, foundFilesSpot, Color.Red);
                    }
                }
                catch { }
            }

            batch.DrawString(SCREEN_MANAGER.FFMed, explanation, explainSpot, CONFIG.textColor);
            batch.DrawString(SCREEN_MANAGER.FFSmall, warn, warnSpot,  CONFIG.textColorBlue);
            batch.DrawString(SCREEN_MANAGER.FFSmall, secondwarn, warnSpot2, CONFIG.textColorBlue);

            foreach (Clickable c in buttons)
            {

                c.Draw(batch);
            }

            Vector2 spot = homespot;
            

            var dif =  Color.Orange;

            

            // Messages fill from index 0, so any null slots sit at the end of the log.
            for (int i = 0; i < messageCount; i++)
            {

                if (messages[i] != null)
                {
                    // Alpha fades with age: index 0 gives 255, index 10 gives 127.5 truncated to
                    // 127, and index 19 gives 12.75 truncated to 12.
                    dif.A = (byte)(255 - 255 * (i / 20.0f));
                    try
                    {
                        batch.DrawString(SCREEN_MANAGER.FFSmall, messages[i], spot, dif);
                    }
                    catch
                    {

                    }

                    // Only drawn messages move the position down, so empty slots leave no gaps.
                    spot.Y += 20;
                }


            }


          



            batch.End();

            // Called after End, so anything the base class draws uses its own batch.
            base.Draw(gameTime, batch);
        }



    }
}
