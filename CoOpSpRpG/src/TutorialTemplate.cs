/*
 * Loads a tutorial from an XML document into per-page images and pre-wrapped colored text. For
 * each Page element it records an optional img path. CompileText turns the page body's inline
 * markup into color-tagged chunks. WrapFormatedText then lays those chunks out as positioned runs
 * at a fixed page width. LoadToScreen hands the finished template to the tutorial screen and then
 * shows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;
using System.Windows;

namespace CoOpSpRpG
{
    public class TutorialTemplate
    {
        /// <summary>
        /// Image paths keyed by page index; pages without an img have no entry.
        /// </summary>
        public Dictionary<int,string> images;
        public List<StylizedText>[] formatedTexts;
        /// <summary>
        /// Parallel with formatedTexts, one slot per Page; pages without a body stay null in both.
        /// </summary>
        public List<CompiledText>[] compiledText;

        Color defaultTextColor = new Color(118, 150, 153);
        Color defaultBindColor = Color.White;

        public string name;

        /// <summary>
        /// Text wraps to pageWidth minus both margins, 350 pixels by default. The width is applied
        /// once in the constructor, so later changes do not rewrap loaded pages.
        /// </summary>
        public int pageWidth = 360;
        public int pageMargin = 5;        

        public TutorialTemplate(XmlDocument document, string path)
        {
            images = new Dictionary<int, string>();            

            XmlNodeList nameNodes = document.GetElementsByTagName("Name");
            // The document must contain a Name element; the first one found is used.
            name = nameNodes[0].InnerText;

            XmlNodeList pages = document.GetElementsByTagName("Page");
            formatedTexts = new List<StylizedText>[pages.Count];
            compiledText = new List<CompiledText>[pages.Count];

            for (int i = 0; i < pages.Count; i++)
            {
                // SelectSingleNode looks only at direct img and body children of the page; an img
                // must carry a src attribute, which is resolved against path.
                XmlNode imgNode = pages[i].SelectSingleNode("img");
                if (imgNode != null)
                {
                    images.Add(i, Path.Combine(path, imgNode.Attributes["src"].Value));
                }
                XmlNode textNode = pages[i].SelectSingleNode("body");
                if (textNode != null)
                {
                    formatedTexts[i] = CompileText(textNode.InnerXml);
                    compiledText[i] = WrapFormatedText(formatedTexts[i], pageWidth - 2 * pageMargin, SCREEN_MANAGER.FF12);
                }
            }

        }
        public void LoadToScreen(GuiElement sender)
        {
            // The preload must come first so the screen already has this template when it is
            // pushed.
            TutorialScreen.PreLoad(this);
            SCREEN_MANAGER.push_screen("tutorial");
        }

        List<CompiledText> WrapFormatedText(List<StylizedText> textClusters, float maxWidth, SpriteFont font)
        {
            Vector2 wrapPos = Vector2.Zero;
            float lineHeight = font.LineSpacing;
            float spaceWidth = font.MeasureString(" ").X;

            List<CompiledText> compiledText = new List<CompiledText>();            

            foreach (StylizedText stylizedText in textClusters)
            {
                // Tabs and carriage returns are removed and the chunk is split on newlines; each
                // further line starts 1.8 line heights lower.
                String[] lines = new StringReader(Regex.Replace(stylizedText.text, @"\t|\r", "")).ReadToEnd().Split('\n');
                // Every chunk opens a new run at the current pen position, so a color change
                // mid-line continues where the previous chunk stopped.
                compiledText.Add(new CompiledText()); // add new
                CompiledText current = compiledText.Last(); // get active chunk
                current.color = stylizedText.color; // assign its color
                current.offset = wrapPos; // assign its offset
                for (int i = 0; i < lines.Count(); i++)
                {
                    if (i > 0)
                    {                        
                        wrapPos.X = 0;
                        wrapPos.Y += lineHeight * 1.8f; // create space between lines
                        compiledText.Add(new CompiledText());
                        current = compiledText.Last(); // get active chunk
                        current.color = stylizedText.color; // assign its color
                        current.offset = wrapPos; // assign its offset
                    }
                    String[] words = lines[i].Split(' ');
                    
                    for (int k = 0; k < words.Count(); k++)
                    {
                        Vector2 size = font.MeasureString(words[k]);
                        // A word fits if it ends before maxWidth or if the pen is at the start of
                        // a line, so a word wider than the page still gets a line of its own
                        // instead of wrapping forever.
                        if (wrapPos.X + size.X < maxWidth || wrapPos.X == 0)
                        {
                            current.text += words[k] + " ";
                            // Space width is added after every word except a line's last, so a
                            // following chunk starts directly after that word.
                            if (k != words.Count() - 1)
                            {
                                wrapPos.X += size.X + spaceWidth;
                            }
                            else
                            {
                                wrapPos.X += size.X;
                            }
                        }
                        else
                        {
                            // Overflow example: with maxWidth 350 and the pen at X 300, a 60-pixel
                            // word would end at 360. The pen moves to X 0, one line height down,
                            // and the word starts the new line, leaving X at 60 plus a space.
                            wrapPos.X = 0;
                            wrapPos.Y += lineHeight;
                            // A new run is opened only when the current one already holds text, so
                            // an empty run is reused at the new position.
                            if (!String.IsNullOrEmpty(current.text))
                            {
                                compiledText.Add(new CompiledText());
                                current = compiledText.Last(); // get active chunk
                            }
                            current.color = stylizedText.color; // assign its color
                            current.offset = wrapPos; // assign its offset
                            current.text += words[k] + " ";
                            if (k != words.Count() - 1)
                            {
                                wrapPos.X += size.X + spaceWidth;
                            }
                            else
                            {
                                wrapPos.X += size.X;
                            }
                        }
                    }
                }
                
            }

            return compiledText;

        }
        
        List<StylizedText> CompileText(string text)
        {            
            // With default reader settings the fragment needs a single root element, so a body is
            // expected to be wrapped in one text or font element.
            XmlReader xmlReader = XmlReader.Create(new StringReader(text));
            // Each open text or font element pushes its color, and the top of the stack colors the
            // text gathered so far. A text element holding A, then a colored font element holding
            // B, then C yields three chunks in default, font and default colors.
            Stack<Color> colorChain = new Stack<Color>();
            List<StylizedText> textChunks = new List<StylizedText>();
            String newChunk = "";

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element: // The node is an element.                        
                        switch (xmlReader.Name)
                        {
                            case "text":
                            case "font":
                                // Before a nested span opens, the text gathered so far is flushed
                                // in the enclosing color.
                                if (colorChain.Count != 0)
                                {
                                    textChunks.Add(new StylizedText(colorChain.Peek(), newChunk));
                                    newChunk = "";
                                }
                                Color col = defaultTextColor;
                                string colorCode = xmlReader.GetAttribute("color");
                                if (!String.IsNullOrEmpty(colorCode))
                                {
                                    // A missing or empty color attribute falls back to
                                    // defaultTextColor.
                                    col = colorCode.ParseColor();
                                }
                                colorChain.Push(col);
                                break;
                            case "keybind":
                                if (colorChain.Count != 0)
                                {
                                    textChunks.Add(new StylizedText(colorChain.Peek(), newChunk));
                                    newChunk = "";
                                }
                                string type = xmlReader.GetAttribute("type");
                                int result = 0;
                                if (!String.IsNullOrEmpty(type))
                                {                                    
                                    // A missing or non-numeric type leaves result at 0, so the
                                    // first key binding's tip is used.
                                    Int32.TryParse(type, out result);                                   
                                }
                                newChunk += CONFIG.keyBindings[result].tip;
                                // The binding tip becomes its own white chunk, separate from the
                                // surrounding colored text.
                                textChunks.Add(new StylizedText(defaultBindColor, newChunk));
                                newChunk = "";
                                break;
                            default: break;
                        }
                        break;
                    case XmlNodeType.Text:
                        // Runs that are only whitespace arrive as Whitespace nodes, not Text, so
                        // they are not added.
                        newChunk += xmlReader.Value;
                        break;
                    case XmlNodeType.EndElement:
                        switch (xmlReader.Name)
                        {
                            case "text":
                            case "font":if (colorChain.Count != 0)
                                {
                                    // Closing a span emits its text in the popped color, so colors
                                    // nest the same way the elements do.
                                    textChunks.Add(new StylizedText(colorChain.Pop(), newChunk));
                                    newChunk = "";
                                }
                                break;
                            default: break;
                        }
                        break;
                }
            }
            return textChunks;
        }

        /// <summary>
        /// Color and raw text of one span, passed from CompileText to WrapFormatedText.
        /// </summary>
        public struct StylizedText
        {
            public Color color;
            public String text;
            public StylizedText(Color col, String t)
            {
                color = col;
                text = t;
            }
        }
    }
}
