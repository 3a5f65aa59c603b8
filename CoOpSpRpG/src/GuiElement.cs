/*
 * Serves as the common base for GUI widgets: it holds the layout, visibility and animation state
 * the widgets share, and declares virtual hooks for updating, hit-testing, drawing, repositioning
 * and adding child widgets. The base versions of the Add methods do nothing and return the element
 * itself, so calls can be chained, and the remaining virtual hooks are empty here. Two timed
 * animations are implemented in this class: moveRegion slides region from originRegion to
 * targetRegion, and interpolateAlpha fades alphaMultiplier up to 1. Both are driven by elapsed
 * time passed in by the caller and both are paced by regionMoveDuration. setPosition lays out
 * elementList recursively, stacking children along one axis according to sortType.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WaywardExtensions;

namespace CoOpSpRpG {
	public class GuiElement {
		public float currentValue = 50f;
		public float currentValueB = 70f;

		/// <summary>
		/// Opacity factor for drawing. interpolateAlpha keeps it between 0 and 1 and finishes at 1,
		/// and Label.Draw scales its text colour's alpha by it whenever it is below 1.
		/// </summary>
		public float alphaMultiplier = 1f;
		public bool symmetryMode = true;

		/// <summary>
		/// posX and posY record the last requested position, while region holds the rectangle
		/// actually used, which can lag behind while a move animates.
		/// </summary>
		public int width, height, posX, posY;
		public bool mouseOver, mouseOverB;
		/// <summary>
		/// originRegion and targetRegion are the start and end of a move animation. While
		/// animateRegion is set, every moveRegion call recomputes region from them, so a direct
		/// change to region during a move is overwritten.
		/// </summary>
		public Rectangle region, targetRegion, originRegion;
		public bool animateRegion;
		/// <summary>
		/// Duration of both the region move and the alpha fade, in the same units as the elapsed
		/// values passed to moveRegion and interpolateAlpha. It is read from CONFIG when the
		/// element is created, so later changes there do not reach existing elements.
		/// </summary>
		public float regionMoveDuration = CONFIG.guiMoveDuration;
		public Texture2D textureBase;
		public Texture2D texturePreview;
		public bool isVisible = true;
		public bool isPreviewing = false;
		public bool state;
		/// <summary>
		/// Time accumulated into the current move and its progress as a fraction of
		/// regionMoveDuration. elapsedRegion is reset to 0 when a move finishes, so the next move
		/// starts from zero.
		/// </summary>
		public float elapsedRegion, phaseRegion;
		public float elapsedAlpha;
		public int prevTextureId;
		public bool animateAlpha = false;
		public string name;
		public Texture2D heightTexture1D;
		public bool hasFocus;
		/// <summary>
		/// Running offset along the layout axis while setPosition places the children. It is reset
		/// to 0 at the start of each layout pass.
		/// </summary>
		public int headPosition;
		/// <summary>
		/// Chooses how setPosition arranges elementList: stacked vertically, stacked horizontally,
		/// or each child placed by its own offset only.
		/// </summary>
		public SortType sortType;

		public Color baseColor;
		/// <summary>
		/// Offset of this element from its parent's position, applied when the parent's setPosition
		/// places it.
		/// </summary>
		public int offsetX, offsetY;
		/// <summary>
		/// Child elements laid out by setPosition. It may be null, in which case layout stops at
		/// this element.
		/// </summary>
		public List<GuiElement> elementList;

		public virtual string inputFieldValue {
			get;
			set;
		}


		/// <summary>
		/// Every Add method in this class ignores its arguments and returns this element. A chain
		/// of Add calls on an element that does not override them therefore adds nothing and does
		/// not fail.
		/// </summary>
		public virtual GuiElement AddButton(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, BasicButton.ClickEvent method = null) {
			return this;
		}
		public virtual GuiElement AddHighlightButton(string name, Texture2D textureBase, int offsetX, int offsetY, int width, int height, HighlightButton.ClickEvent method, Rectangle highlightSource, Rectangle iconSource, Rectangle underlaySource, Color highlightColor, Color progressColor) {
			return this;
		}
		public virtual GuiElement AddKeybindEntry(string name, Texture2D textureBase, int offsetX, int offsetY, int width, int height, KeyBindEntry.ClickEvent bind1, SpriteFont font, Color fontColor, Color fontColor2, KeyBind keybind, int index) {
			return this;
		}
		public virtual GuiElement AddImage(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, Color baseColor) {
			return this;
		}
		public virtual GuiElement AddMapCanvas(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, Color baseColor) {
			return this;
		}
		public virtual GuiElement AddProgressBar(string name, int offsetX, int offsetY, int bwidth, int bheight, SpriteFont font, int max, Color baseColor) {
			return this;
		}
		public virtual GuiElement AddIconAnimated(string name, Texture2D texture, Texture2D frame, int offsetX, int offsetY, int bwidth, int bheight, Color baseColor, int row, int columns, float duration, int frames) {
			return this;
		}
		public virtual GuiElement AddButton(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, BasicButton.ClickEvent method, Color baseColor) {
			return this;
		}
		public virtual GuiElement AddButton(string name, Texture2D texture, Texture2D texture2, int offsetX, int offsetY, int bwidth, int bheight, BasicButton.ClickEvent method, Color baseColor) {
			return this;
		}
		public virtual GuiElement AddButton(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, BasicButton.ClickEvent method, SpriteFont font, Color fontColor) {
			return this;
		}
		public virtual GuiElement AddButton(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, BasicButton.ClickEvent method, BasicButton.MouseOverEvent mouseOver, SpriteFont font, Color fontColor) {
			return this;
		}
		public virtual GuiElement AddCheckBoxAdv(string name, Texture2D baseTexture, Texture2D fillTexture, int offsetX, int offsetY, int bwidth, int bheight, CheckBoxAdv.ClickEvent method, SpriteFont font, Color fontColor) {
			return this;
		}
		public virtual GuiElement AddCheckBoxAdv(string name, Texture2D baseTexture, int offsetX, int offsetY, int bwidth, int bheight, CheckBoxAdv.ClickEvent method, Color color) {
			return this;
		}
		public virtual GuiElement AddCheckBoxAdv(string name, Texture2D baseTexture, int offsetX, int offsetY, int bwidth, int bheight, CheckBoxAdv.ClickEvent method, Color color, Rectangle sourceRectangle) {
			return this;
		}
		public virtual GuiElement AddCheckBoxAdv(string name, string name2, Texture2D baseTexture, Texture2D fillTexture, int offsetX, int offsetY, int bwidth, int bheight, CheckBoxAdv.ClickEvent method, SpriteFont font, Color fontColor) {
			return this;
		}
		public virtual GuiElement AddCheckBoxAdv(string name, Texture2D baseTexture, int offsetX, int offsetY, int bwidth, int bheight, CheckBoxAdv.ClickEvent method, SpriteFont font, Color fontColor) {
			return this;
		}
		public virtual GuiElement AddInputField(string name, Texture2D textureBase, int offsetX, int offsetY, int width, int height, InputField.ClickEvent method, SpriteFont font, Color fontColor, TextInputType inputType) {
			return this;
		}
		public virtual GuiElement AddCheckBox(string name, Texture2D baseTexture, Texture2D checkTexture, int offsetX, int offsetY, int bwidth, int bheight, CheckBoxR2.ClickEvent method) {
			return this;
		}
		public virtual GuiElement AddAdvancedButton(string name, Texture2D textureBase, Texture2D textureImage, Rectangle imageSource, int offsetX, int offsetY, int width, int height, AdvancedButton.MouseOverEvent method, SpriteFont font) {
			return this;
		}

		public virtual GuiElement AddAdvancedButton(string name, Texture2D textureBase, Rectangle imageSource, Rectangle overlaySource, int offsetX, int offsetY, int width, int height, AdvancedButton.ClickEvent method, SpriteFont font, Color fontColor) {
			return this;
		}
		public virtual GuiElement AddAdvancedButton(string name, Texture2D textureBase, Rectangle imageSource, Rectangle imageSourceOn, Rectangle overlaySource, int offsetX, int offsetY, int width, int height, AdvancedButton.ClickEvent method, bool state = false) {
			return this;
		}
		public virtual GuiElement AddCheckBox(string name, Texture2D baseTexture, Texture2D checkTexture, int offsetX, int offsetY, int bwidth, int bheight, CheckBoxR2.ClickEvent method, SpriteFont font, Color fontColor) {
			return this;
		}
		public virtual GuiElement AddCanvas(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sortType = SortType.none) {
			return this;
		}
		public virtual GuiElement AddJournalEntry(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sortType, JournalEntry.ClickJournalEvent method, JournalEntry.ClickJournalMapEvent mapMethod) {
			return this;
		}
		public virtual GuiElement AddProfileEntry(string name, int offsetX, int offsetY, int bwidth, int bheight, ProfileEntry.ClickProfileEvent method, ProfileEntry.ClickProfileDelEvent delMethod) {
			return this;
		}
		public virtual GuiElement AddResearchEntry(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sortType, ResearchEntry.ClickEntry method, ResearchEntry.ClickButton mapMethod, ScrollCanvas parent) {
			return this;
		}
		public virtual GuiElement AddSaveEntry(string name, string date, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sortType, SaveEntry.ClickJournalEvent method, SaveEntry.ClickJournalMapEvent mapMethod = null) {
			return this;
		}
		public virtual GuiElement AddPartyEntry(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sortType, PartyEntry.ClickPartyEvent method) {
			return this;
		}
		public virtual GuiElement AddPlayerEntry(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sortType, PlayerEntry.ClickEvent method) {
			return this;
		}
		public virtual GuiElement AddChatEntry(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sortType, ChatEntry.ClickChatEvent method) {
			return this;
		}
		public virtual GuiElement AddSelectorCanvas(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sortType) {
			return this;
		}
		public virtual GuiElement AddScrollCanvas(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sortType) {
			return this;
		}
		public virtual GuiElement AddCanvas(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sortType, Color color) {
			return this;
		}
		public virtual GuiElement AddMiniTier(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, int max, Color color) {
			return this;
		}
		public virtual GuiElement AddCanvas(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sortType, Color color, Rectangle sourceRectangle) {
			return this;
		}

		/// <summary>
		/// addLabel and the addSlider overloads return void, so unlike the Add methods they cannot
		/// be chained.
		/// </summary>
		public virtual void addLabel(string name, SpriteFont font, int offsetX, int offsetY, int bwidth, int bheight, Color color) {
			
		}
		public virtual GuiElement AddLabel(string name,SpriteFont font, int offsetX, int offsetY, int bwidth, int bheight, Color color, VerticalAlignment verticalAlignment = VerticalAlignment.center, int verticalOffset = 0) {
			return this;
		}
		public virtual GuiElement AddIcon(string name, Texture2D texture, SpriteFont font, int offsetX, int offsetY, int bwidth, int bheight, Color color) {
			return this;
		}
		public virtual GuiElement AddIcon(string name, Texture2D texture, Rectangle sourceRectangle, int offsetX, int offsetY, int bwidth, int bheight, Color color) {
			return this;
		}
		public virtual GuiElement AddLabel(string name,SpriteFont font, int offsetX, int offsetY, int bwidth, int bheight, Color color, VerticalAlignment verticalAlignment, int verticalOffset, HorizontalAlignment horizontalAlignment, int horizontalOffset = 0) {
			return this;
		}
		public virtual GuiElement AddTextBox(string name, SpriteFont font, int offsetX, int offsetY, int bwidth, int bheight, Color color, VerticalAlignment verticalAlignment, int verticalOffset, float lineTimer, float innerBorder, float lineDuration) {
			return this;
		}
		public virtual GuiElement AddTextBoxStatic(string name, SpriteFont font, int offsetX, int offsetY, int bwidth, int bheight, Color color, VerticalAlignment verticalAlignment, int verticalOffset, float innerBorder) {
			return this;
		}
		public virtual GuiElement AddRichTextBox(string name, List<CompiledText> compiledText, int offsetX, int offsetY, int bwidth, int bheight, Vector2 textOffset) {
			return this;
		}
		public virtual void addSlider(string name, Texture2D textureBase, Texture2D textureSlider, int offsetX, int offsetY, int width, int height, float minValue, float maxValue, Slider.ClickEvent method, SpriteFont font) {
			
		}
		public virtual GuiElement AddResearchBar(string name, Texture2D textureBase, Texture2D textureSlider, int offsetX, int offsetY, int width, int height, SpriteFont font, ResearchProgress research) {
			return this;
		}
		public virtual GuiElement AddTierBar(string name, Texture2D textureBase, Texture2D textureSlider, int offsetX, int offsetY, int width, int height, SpriteFont font, int max) {
			return this;
		}
		public virtual void addSlider(string name, Texture2D textureBase, Texture2D textureSlider, int offsetX, int offsetY, int width, int height, float minValue, float maxValue, Slider.ClickEvent method, SpriteFont font, float initialValue) {
			
		}
		public virtual void addSlider(string name, Texture2D textureBase, Texture2D textureSlider, int offsetX, int offsetY, int width, int height, float minValue, float maxValue, Slider.ClickEvent method, SpriteFont font, float initialValue, float recommendedMinValue) {
			
		}
		public virtual void update(float elapsed, Rectangle mousePos, MouseAction mouseState) {
			
		}
		public virtual void mouseCheck(Rectangle mousePos, MouseAction mouseClick) {
			
		}
		public virtual GuiElement AddStackCanvas(string name, Texture2D texture, int offsetX, int offsetY, int bwidth, int bheight, SortType sortType) {
			return this;
		}

		public virtual GuiElement AddShipEntry(string name, int offsetX, int offsetY, int width, int height, Color color) {
			return this;
		}

		public virtual GuiElement AddResourceEntry(string name, Texture2D texture, int offsetX, int offsetY, int width, int height) {
			return this;
		}

		public virtual GuiElement AddStationWidgetEntry(string name, Texture2D texture, Rectangle iconSource, Color iconColor, GuiMapIcon guiMapIcon, int offsetX, int offsetY, int width, int height) {
			return this;
		}

		public virtual void Draw(SpriteBatch spriteBatch) {
			
		}

		public virtual void click() {

		}
		public virtual void repositionInstant() {
			
		}
		public virtual void setVisibilityInstant(int elementId, bool visibility) {
			
		}
		public virtual void reposition(bool autoscale) {
			
		}
		public virtual void reposition(int posX, int posY, bool autoscale) {
			
		}
		/// <summary>
		/// Moves the element without autoscaling.
		/// </summary>
		public void reposition(int posX, int posY) {
			// Forwards to the virtual three-argument overload, so an override in a subclass, such
			// as Label's animated move, handles the request.
			reposition(posX, posY, false);
		}
		public virtual void reposition(int posX, int posY, int width, int height) {

		}
		public virtual void repositionFade(bool visibility) {
			
		}
		public virtual void fade(bool visibility) {
			
		}
		public virtual void setVisibility(int elementId, bool visibility) {
			
		}
		public virtual void setVisibilityFade(int elementId, bool visibility) {
			
		}
		public virtual void setVisibilityFadeSelf(bool visibility) {
			
		}
		public virtual void setVisibility(int elementId) {
			
		}

		/// <summary>
		/// Advances a move that was started by setting originRegion, targetRegion and
		/// animateRegion. Example: with regionMoveDuration 0.5 and elapsed 0.1 per call, the third
		/// call gives phaseRegion 0.6 and passes 0.6 to ToolBox.lerpRectangle.
		/// </summary>
		public virtual void moveRegion(float elapsed) {
			if(animateRegion) {
				elapsedRegion += elapsed;
				phaseRegion = elapsedRegion / regionMoveDuration;

				region = ToolBox.lerpRectangle(originRegion, targetRegion, phaseRegion);

				// On the call that reaches or passes the duration, region snaps exactly to
				// targetRegion, which replaces any result from a phase above 1. The timer is then
				// reset for the next move.
				if(elapsedRegion >= regionMoveDuration) {
					animateRegion = false;
					region = targetRegion;
					elapsedRegion = 0f;
				}
			}
		}

		/// <summary>
		/// Fades alphaMultiplier in from 0 to 1 over regionMoveDuration while animateAlpha is set;
		/// there is no fade-out path. Squaring the linear progress makes the start slow: with
		/// duration 0.4 and elapsedAlpha 0.2, the linear value 0.5 becomes 0.25.
		/// </summary>
		public virtual void interpolateAlpha(float elapsed) {
			if(animateAlpha) {
				elapsedAlpha += elapsed;
				alphaMultiplier = elapsedAlpha / regionMoveDuration;
				alphaMultiplier = alphaMultiplier * alphaMultiplier;
				// Clamping keeps the value within 0 to 1 on a final call whose elapsed time
				// overshoots the duration, before the finish check below sets it to exactly 1.
				alphaMultiplier = MathHelper.Clamp(alphaMultiplier, 0f, 1f);

				if(elapsedAlpha >= regionMoveDuration) {
					animateAlpha = false;
					alphaMultiplier = 1f;
					elapsedAlpha = 0f;
				}
			}
		}


		/// <summary>
		/// Moves this element instantly, without animation, and lays out its children recursively;
		/// width and height stay as they are. If a move animation is still running, it overwrites
		/// region on its next moveRegion call.
		/// </summary>
		public void setPosition(int posX, int posY) {
			region.X = posX;
			region.Y = posY;
			this.posX = posX;
			this.posY = posY;
			headPosition = 0;
			if(elementList != null) {
				foreach(var element in elementList) {
					switch(sortType) {
						// Each child's offsetY is applied both to its own placement and to the
						// advance, so the gaps accumulate. Example: two children of height 20 with
						// offsetY 5 land at posY+5 and posY+30, leaving headPosition at 50.
						case SortType.vertical:
							element.setPosition(posX + element.offsetX, posY + element.offsetY+ headPosition);
							headPosition += element.height + element.offsetY;
							break;
						// Stacks along X the same way, advancing by each child's width plus its
						// offsetX.
						case SortType.horizontal:
							element.setPosition(posX + element.offsetX + headPosition, posY + element.offsetY);
							headPosition += element.width + element.offsetX;
							break;
						// Places children only by their own offsets, so they can overlap.
						case SortType.none:
							element.setPosition(posX + element.offsetX, posY + element.offsetY);
							break;
					}
				}
			}
		}
	}
}
