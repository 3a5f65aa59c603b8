/*
 * Builds a settings popup once, fills its controls from CONFIG each time it opens, and writes the
 * controls back to CONFIG when the player applies. The constructor caches the viewport size and
 * builds the whole element tree, whose single root canvas is kept in popupCanvas. OpenSettings
 * loads values and fades the root in. The host then forwards per-frame Update and Draw calls and
 * typed characters through InputChar. The Apply, Apply & Close and Close buttons route to
 * applySettings and the two close actions, and both close actions end by invoking closeEvent with
 * a null sender.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using System.Windows.Forms;
using WaywardExtensions;
#endregion

namespace CoOpSpRpG
{
	class WidgetSettings
	{
		#region Varsanity

		/// <summary>
		/// Callback supplied by the owner; both close actions invoke it with null after hiding the
		/// popup and clearing active.
		/// </summary>
		public CloseEvent closeEvent;

		/// <summary>
		/// Holds just the root canvas built in createElements. Visibility calls reach it through
		/// Last(), and Draw casts every entry to Canvas, so any other top-level element must be a
		/// Canvas added before the root.
		/// </summary>
		List<GuiElement> popupCanvas;

		GuiElement menuUnder;
		Rectangle mousePos;

		/// <summary>
		/// Set true by OpenSettings and false by either close action; nothing in this class reads
		/// it.
		/// </summary>
		public bool active;

		// elements list for inputfields
		List<GuiElement> inputFieldList;
		#region Settings widget controllers

		Vector2 popupAsize = new Vector2( 220, 82 );
		/// <summary>
		/// Root panel size used for centring: on a 1920x1080 viewport the visible panel sits at x =
		/// 960 - 200 = 760, y = 540 - 360 = 180.
		/// </summary>
		Vector2 popupSettingSize = new Vector2( 400, 720 );
		GuiElement popupSettingsRoot;

		GuiElement settings_FullScreen;
		GuiElement settings_Windowed;
		GuiElement settings_Borderless;
		GuiElement settings_FS_X;
		GuiElement settings_FS_Y;
		GuiElement settings_Win_X;
		GuiElement settings_Win_Y;

		GuiElement settings_BCG_Full;
		GuiElement settings_BCG_Limited;
		GuiElement settings_BCG_Low;

		GuiElement settings_Interior_Full;
		GuiElement settings_Interior_Normal;

		GuiElement settings_Post_LightShafts;
		GuiElement settings_Post_Bloom;
		GuiElement settings_Post_FXAA;
		GuiElement settings_Autosave;
		GuiElement settings_showGUI;
		GuiElement settings_dragArrow;
		GuiElement settings_floatText;
		GuiElement settings_hwCursor;

		GuiElement settings_sfxVolume;
		GuiElement settings_musicVolume;
		GuiElement settings_minCameraDist;
		GuiElement settings_guiScale;
		
		GuiElement settings_cameraUnlocked;
		GuiElement settings_cameraCentered;

		GuiElement settings_dockAssist;
		GuiElement settings_turnAssist;
		GuiElement settings_extraZoom;
		#endregion
		/// <summary>
		/// Viewport size cached in the constructor and refreshed by Resize; createElements uses it
		/// for the initial root position.
		/// </summary>
		int screenHeight;
		int screenWidth;

		#endregion
		public WidgetSettings( CloseEvent closeMethod )
		{
			closeEvent = closeMethod;

			screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
			screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

			inputFieldList = new List<GuiElement>();
			popupCanvas = new List<GuiElement>();

			createElements();
		}
		/// <summary>
		/// Re-centres the root after the viewport changes. A hidden panel is placed one panel width
		/// further left, so on 1920x1080 it goes to x = 760 - width.
		/// </summary>
		public void Resize()
		{
			screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
			screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

			if( this.popupSettingsRoot.isVisible )
			{
				this.popupSettingsRoot.reposition( screenWidth / 2 - (int)popupSettingSize.X / 2, screenHeight / 2 - (int)popupSettingSize.Y / 2, false );
			}else
			this.popupSettingsRoot.reposition( screenWidth / 2 - (int)popupSettingSize.X / 2 - this.popupSettingsRoot.width, screenHeight / 2 - (int)popupSettingSize.Y / 2, false );
		}

		#region Gui layer creation
		/// <summary>
		/// Builds the whole popup tree; it is called once from the constructor and must finish
		/// before loadSettings, which writes into the stored control references.
		/// </summary>
		private void createElements()
		{
			// Settings dialog ---the big popup---

			Color baseColor = new Color( 196, 250, 255, 210 );
			Color baseColor2 = new Color( 000, 0000, 000, 198 );

			int settingsCanvasHeight = 360;
			// The root starts 400 pixels below the centred position; at 1080 height that gives y =
			// 180 + 400 = 580 until Resize re-centres it. The vertical sort stacks the child
			// canvases added below.
			popupCanvas.Add( new Canvas( "SettingsUnderlay", SCREEN_MANAGER.white, screenWidth / 2 - (int)popupSettingSize.X / 2, screenHeight / 2 - (int)popupSettingSize.Y / 2 + 400, 0, 0, (int)popupSettingSize.X, (int)popupSettingSize.Y, SortType.vertical, baseColor2 ) );
			popupSettingsRoot = popupCanvas.Last();


			popupSettingsRoot.addLabel( "Video", SCREEN_MANAGER.FF20, 32, 0, 220, 40, baseColor );
			GuiElement settingsElement;
			GuiElement settingsElement2 = popupSettingsRoot.AddCanvas( "Settings Video", SCREEN_MANAGER.white, 0, 2, (int)popupSettingSize.X, settingsCanvasHeight, SortType.vertical );


			settingsElement2.addLabel( "Screen Mode", SCREEN_MANAGER.FF16, 32, 0, 220, 40, baseColor );

			int checkBoxHeight = 32;
			int checkBoxWidth = 194;
			checkBoxHeight = 32;
			// checkBoxWidth was just set to 194, so this always brings the three screen-mode boxes
			// down to 128 wide.
			if( checkBoxWidth > 128 ) checkBoxWidth = 128;
			settingsElement = settingsElement2.AddSelectorCanvas( "Screen Mode options", SCREEN_MANAGER.white, 0, 4, (int)popupSettingSize.X, 40, SortType.horizontal );
			settings_FullScreen = settingsElement.AddCheckBoxAdv( "Fullscreen", SCREEN_MANAGER.white, 4, 4, checkBoxWidth, checkBoxHeight, this.placeholderF, SCREEN_MANAGER.FF12, baseColor );
			settings_Borderless = settingsElement.AddCheckBoxAdv( "Borderless", SCREEN_MANAGER.white, 4, 4, checkBoxWidth, checkBoxHeight, this.placeholderF, SCREEN_MANAGER.FF12, baseColor );
			settings_Windowed = settingsElement.AddCheckBoxAdv( "Windowed", SCREEN_MANAGER.white, 4, 4, checkBoxWidth, checkBoxHeight, this.placeholderF, SCREEN_MANAGER.FF12, baseColor );

			settingsElement2.AddCanvas( "Resolution labels", SCREEN_MANAGER.white, 0, 2, (int)popupSettingSize.X, 28, SortType.horizontal );
			settingsElement2.elementList.Last().addLabel( "Full screen resolution", SCREEN_MANAGER.FF12, 32, 0, 170, 24, baseColor );
			settingsElement2.elementList.Last().addLabel( "Windowed resolution", SCREEN_MANAGER.FF12, 32, 0, 80, 24, baseColor );

			int fieldHeight = 32;
			settingsElement = settingsElement2.AddCanvas( "Resolution options", SCREEN_MANAGER.white, 0, 0, (int)popupSettingSize.X, fieldHeight + 6, SortType.horizontal );
			settingsElement.addLabel( "x:", SCREEN_MANAGER.FF12, 8, 0, 10, fieldHeight, baseColor );
			// Each field reference is taken from elementList.Last() straight after AddInputField,
			// so nothing may be added to this canvas between the two calls. The four fields are
			// registered in the order fullscreen X, fullscreen Y, windowed X, windowed Y.
			inputFieldList.Add( settingsElement.AddInputField( "FS width", SCREEN_MANAGER.white, 10, 2, 60, fieldHeight, this.placeholderF, SCREEN_MANAGER.FF12, baseColor, TextInputType.resolution ) );
			settings_FS_X = settingsElement.elementList.Last();

			settingsElement.addLabel( "y:", SCREEN_MANAGER.FF12, 8, 0, 10, fieldHeight, baseColor );
			inputFieldList.Add( settingsElement.AddInputField( "FS width", SCREEN_MANAGER.white, 10, 2, 60, fieldHeight, this.placeholderF, SCREEN_MANAGER.FF12, baseColor, TextInputType.resolution ) );
			settings_FS_Y = settingsElement.elementList.Last();

			settingsElement.addLabel( "x:", SCREEN_MANAGER.FF12, 40, 0, 10, fieldHeight, baseColor );
			inputFieldList.Add( settingsElement.AddInputField( "FS width", SCREEN_MANAGER.white, 10, 2, 60, fieldHeight, this.placeholderF, SCREEN_MANAGER.FF12, baseColor, TextInputType.resolution ) );
			settings_Win_X = settingsElement.elementList.Last();

			settingsElement.addLabel( "y:", SCREEN_MANAGER.FF12, 8, 0, 10, fieldHeight, baseColor );
			inputFieldList.Add( settingsElement.AddInputField( "FS width", SCREEN_MANAGER.white, 10, 2, 60, fieldHeight, this.placeholderF, SCREEN_MANAGER.FF12, baseColor, TextInputType.resolution ) );
			settings_Win_Y = settingsElement.elementList.Last();

			settingsElement2.addLabel( "Use alt + enter to switch window mode while ingame", SCREEN_MANAGER.FF12, 14, 2, 220, 20, baseColor * 0.75f );

			// Rows below use 24-pixel boxes; the two interior-light boxes keep the 194 width, and
			// the following rows drop back to 128.
			checkBoxHeight = 24;
			checkBoxWidth = 194;

			settingsElement2.addLabel( "Interior light quality", SCREEN_MANAGER.FF16, 32, 0, 220, 28, baseColor );
			settingsElement = settingsElement2.AddSelectorCanvas( "Interior quality options", SCREEN_MANAGER.white, 0, 2, (int)popupSettingSize.X, 32, SortType.horizontal );
			settings_Interior_Full = settingsElement.AddCheckBoxAdv( "High", SCREEN_MANAGER.white, 4, 4, checkBoxWidth, checkBoxHeight, this.placeholderF, SCREEN_MANAGER.FF12, baseColor );
			settings_Interior_Normal = settingsElement.AddCheckBoxAdv( "Normal", SCREEN_MANAGER.white, 4, 4, checkBoxWidth, checkBoxHeight, this.placeholderF, SCREEN_MANAGER.FF12, baseColor );

			checkBoxWidth = 128;
			settingsElement2.addLabel( "Background quality", SCREEN_MANAGER.FF16, 32, 0, 220, 28, baseColor );
			settingsElement = settingsElement2.AddSelectorCanvas( "Background quality options", SCREEN_MANAGER.white, 0, 2, (int)popupSettingSize.X, 32, SortType.horizontal );
			settings_BCG_Full = settingsElement.AddCheckBoxAdv( "Full", SCREEN_MANAGER.white, 4, 4, checkBoxWidth, checkBoxHeight, this.placeholderF, SCREEN_MANAGER.FF12, baseColor );
			settings_BCG_Limited = settingsElement.AddCheckBoxAdv( "Limited", SCREEN_MANAGER.white, 4, 4, checkBoxWidth, checkBoxHeight, this.placeholderF, SCREEN_MANAGER.FF12, baseColor );
			settings_BCG_Low = settingsElement.AddCheckBoxAdv( "Low", SCREEN_MANAGER.white, 4, 4, checkBoxWidth, checkBoxHeight, this.placeholderF, SCREEN_MANAGER.FF12, baseColor );


			checkBoxWidth = 128;
			settingsElement2.addLabel( "Postprocessing", SCREEN_MANAGER.FF16, 32, 0, 220, 28, baseColor );
			settingsElement = settingsElement2.AddCanvas( "Postprocessing options", SCREEN_MANAGER.white, 0, 2, (int)popupSettingSize.X, 32, SortType.horizontal );
			// This row uses a plain canvas and the AddCheckBoxAdv overload that takes two
			// textures, unlike the selector rows above.
			settings_Post_LightShafts = settingsElement.AddCheckBoxAdv( "Lightshaft", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 4, 4, checkBoxWidth, checkBoxHeight, this.placeholderF, SCREEN_MANAGER.FF12, baseColor );
			settings_Post_Bloom = settingsElement.AddCheckBoxAdv( "HDR Bloom", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 4, 4, checkBoxWidth, checkBoxHeight, this.placeholderF, SCREEN_MANAGER.FF12, baseColor );
			settings_Post_FXAA = settingsElement.AddCheckBoxAdv( "FXAA", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 4, 4, checkBoxWidth, checkBoxHeight, this.placeholderF, SCREEN_MANAGER.FF12, baseColor );

			settingsElement = popupSettingsRoot.AddCanvas( "Labels bot", SCREEN_MANAGER.white, 0, 2, (int)popupSettingSize.X, 40, SortType.horizontal );
			settingsElement.addLabel( "Gameplay", SCREEN_MANAGER.FF20, 32, 0, 160, 40, baseColor );
			settingsElement.addLabel( "Audio", SCREEN_MANAGER.FF20, 32, 0, 100, 40, baseColor );


			// The 400-wide bottom row holds two 197-wide vertical columns: gameplay toggles on the
			// left, and audio plus camera controls on the right.
			GuiElement botSettingsElement = popupSettingsRoot.AddCanvas( "Bot horizontal", SCREEN_MANAGER.white, 0, 0, (int)popupSettingSize.X, 182, SortType.horizontal );
			settingsElement = botSettingsElement.AddCanvas( "Gameplay", SCREEN_MANAGER.white, 0, 0, 197, 180, SortType.vertical );
			settings_showGUI = settingsElement.AddCheckBox( "Show GUI", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[269], 0, 2, 197, 28, placeholderF, SCREEN_MANAGER.FF12, baseColor );
			settings_dragArrow = settingsElement.AddCheckBox( "OneHand Travel", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[269], 0, 2, 197, 28, placeholderF, SCREEN_MANAGER.FF12, baseColor );
			settings_floatText = settingsElement.AddCheckBox( "Float Text", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[269], 0, 2, 197, 28, placeholderF, SCREEN_MANAGER.FF12, baseColor );
			settings_hwCursor = settingsElement.AddCheckBox( "HW cursor", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[269], 0, 2, 197, 28, placeholderF, SCREEN_MANAGER.FF12, baseColor );

			settings_dockAssist = settingsElement.AddCheckBox( "Dock Assist", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[269], 0, 2, 197, 28, placeholderF, SCREEN_MANAGER.FF12, baseColor );
			settings_turnAssist = settingsElement.AddCheckBox( "Turn Assist", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[269], 0, 2, 197, 28, placeholderF, SCREEN_MANAGER.FF12, baseColor );


			// A transparent container for the right column. The next line reassigns
			// settingsElement to the nested audio canvas, which is why the camera canvas below
			// reaches this column through botSettingsElement.elementList.Last().
			settingsElement = botSettingsElement.AddCanvas( "Audi / Min camera", SCREEN_MANAGER.white, 2, 0, 197, 180, SortType.vertical, new Color(0,0,0,0) );

			settingsElement = settingsElement.AddCanvas( "Audio", SCREEN_MANAGER.white, 0, 0, 197, 70, SortType.vertical );
			settingsElement.addLabel( "Master Volume", SCREEN_MANAGER.FF12, 32, -4, 160, 18, baseColor );
			// Slider range 0 to 1. It is stored as settings_sfxVolume, and applySettings passes
			// its value to SOUND.setVolume.
			settingsElement.addSlider( "Master Volume", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 4, 4, 190, 22, 0, 1, placeholderF, SCREEN_MANAGER.FF12 );
			settings_sfxVolume = settingsElement.elementList.Last();


			settingsElement.addLabel( "Music Volume", SCREEN_MANAGER.FF12, 32, -12, 160, 14, baseColor );
			settingsElement.addSlider( "Music Volume", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 4, 6, 190, 22, 0, 1, placeholderF, SCREEN_MANAGER.FF12 );
			settings_musicVolume = settingsElement.elementList.Last();

			settingsElement = botSettingsElement.elementList.Last().AddCanvas( "Min Cam canv", SCREEN_MANAGER.white, 0, 2, 197, 108, SortType.vertical );
			settingsElement.addLabel( "Min Camera distance", SCREEN_MANAGER.FF12, 32, -4, 160, 18, baseColor );
			// The 450 to 1500 range matches the clamp loadSettings applies to CONFIG.minCameraDist
			// before showing it.
			settingsElement.addSlider( "Min Camera distance", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 4, 6, 190, 22, 450, 1500, placeholderF, SCREEN_MANAGER.FF12, 980, 950 );
			settings_minCameraDist = settingsElement.elementList.Last();

			settingsElement.addLabel( "Gui Scale", SCREEN_MANAGER.FF12, 32, -8, 160, 18, baseColor );
			// Range 1 to 3; applySettings copies the value straight into CONFIG.uiScale.
			settingsElement.addSlider( "Gui Scale", SCREEN_MANAGER.white, SCREEN_MANAGER.white, 4, 6, 190, 22, 1, 3, placeholderF, SCREEN_MANAGER.FF12, 1 );
			settings_guiScale = settingsElement.elementList.Last();

			// When checked, this box overrides the minimum camera distance slider in
			// applySettings.
			settings_extraZoom = settingsElement.AddCheckBox( "Extra zoom", SCREEN_MANAGER.white, SCREEN_MANAGER.MenuArt[269], 0, 2, 197, 28, placeholderF, SCREEN_MANAGER.FF12, baseColor );


			settingsElement = popupSettingsRoot.AddSelectorCanvas( "Camera selection", SCREEN_MANAGER.white, 0, 0, (int)popupSettingSize.X, 44, SortType.horizontal );
			settingsElement.addLabel( "Camera", SCREEN_MANAGER.FF16, 32, -4, 72, 40, baseColor );
			settings_cameraUnlocked = settingsElement.AddCheckBoxAdv( "Unlocked", SCREEN_MANAGER.white, 4, 2, 142, 32, this.placeholderF, SCREEN_MANAGER.FF12, baseColor );
			settings_cameraCentered = settingsElement.AddCheckBoxAdv( "Centered", SCREEN_MANAGER.white, 4, 2, 142, 32, this.placeholderF, SCREEN_MANAGER.FF12, baseColor );

			settingsElement = popupSettingsRoot.AddCanvas( "Control", SCREEN_MANAGER.white, 0, 0, (int)popupSettingSize.X, 48, SortType.horizontal );
			settingsElement.AddButton( "Apply", SCREEN_MANAGER.white, 4, 4, 113, 40, this.applySettings, SCREEN_MANAGER.FF20, baseColor );
			settingsElement.AddButton( "Apply & Close", SCREEN_MANAGER.white, 4, 4, 158, 40, this.actionApplyCloseSettings, SCREEN_MANAGER.FF20, baseColor );
			settingsElement.AddButton( "Close", SCREEN_MANAGER.white, 4, 4, 113, 40, this.actionCloseSettings, SCREEN_MANAGER.FF20, CONFIG.textColorRed );
			// The cast relies on AddButton having just appended a BasicButton; it is done only to
			// recolour the Close button's background.
			BasicButton closeButton = (BasicButton)settingsElement.elementList.Last();
			closeButton.baseColor = new Color( 120, 0, 0, 120 );

			// The popup starts hidden, so Resize uses the hidden position until OpenSettings fades
			// it in.
			popupCanvas.Last().setVisibilityFadeSelf( false );
			///---end settings dialog---;
		}

		#endregion

		#region Gui drawing wrappers
		/// <summary>
		/// Loads first so the controls show the current CONFIG values instead of whatever was left
		/// from the last visit.
		/// </summary>
		public void OpenSettings()
		{
			this.loadSettings();
			active = true;
			popupCanvas.Last().setVisibilityFadeSelf( true );
		}
		#endregion


		/// <summary>
		/// No-op change callback; the controls wired to it are read only when applySettings runs.
		/// </summary>
		public void placeholderF( object sender )
		{ }


		#region menu massacare

		#region settings window
		/// <summary>
		/// Hides without applying. Unapplied edits are overwritten by loadSettings the next time
		/// the popup opens.
		/// </summary>
		public void actionCloseSettings( object sender )
		{
			popupCanvas.Last().setVisibilityFadeSelf( false );

			active = false;
			closeEvent( null );
		}

		/// <summary>
		/// The popup starts fading out before the settings are applied, and the owner is notified
		/// only after CONFIG has been saved.
		/// </summary>
		public void actionApplyCloseSettings( object sender )
		{
			popupCanvas.Last().setVisibilityFadeSelf( false );
			this.applySettings( null );
			active = false;
			closeEvent( null );
		}

		/// <summary>
		/// Copies every control into CONFIG, changes the window mode, saves, and flushes the
		/// backdrop.
		/// </summary>
		public void applySettings( object sender )
		{
			// Set the ingame resolutions
			// This affect ingame settings
			int maxResY = 720;
			// The X limit is the display width. The Y limit is the larger of 720 and the display
			// height, so a 1920x1080 display gives 1920 and 1080.
			int maxResX = 0;

			// limit maximum resolution to max supported by display
			maxResY = Math.Max( maxResY, GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height );
			maxResX = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;


			// Records the size of the current display mode.
			CONFIG.debugBounds = new Vector2( GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width, GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height );

			// Inputs are clamped to a 1280x720 minimum: "2560" on a 1920-wide display becomes
			// 1920, and "800" becomes 1280. float.Parse throws on non-numeric text, and the empty
			// catch then leaves that value and the ones after it unchanged. For example, bad
			// windowed X text keeps the old windowed X and Y but still stores the fullscreen pair.
			try
			{
				CONFIG.fpreferredResX = MathHelper.Clamp( (int)float.Parse( settings_FS_X.inputFieldValue ), 1280, maxResX );
				CONFIG.fpreferredResY = MathHelper.Clamp( (int)float.Parse( settings_FS_Y.inputFieldValue ), 720, maxResY );

				CONFIG.preferredResX = MathHelper.Clamp( (int)float.Parse( settings_Win_X.inputFieldValue ), 1280, maxResX );
				CONFIG.preferredResY = MathHelper.Clamp( (int)float.Parse( settings_Win_Y.inputFieldValue ), 720, maxResY );
			}
			catch
			{ }
			CONFIG.lightShafts = settings_Post_LightShafts.state;
			CONFIG.bloom = settings_Post_Bloom.state;
			CONFIG.fxaa = settings_Post_FXAA.state;

			// The first checked box wins, and if none is checked the quality falls back to ultra.
			if( settings_BCG_Full.state )
				CONFIG.backdropQuality = BackdropRenderQuality.ultra;
			else if( settings_BCG_Limited.state )
				CONFIG.backdropQuality = BackdropRenderQuality.medium;
			else if( settings_BCG_Low.state )
				CONFIG.backdropQuality = BackdropRenderQuality.potato;
			else
				CONFIG.backdropQuality = BackdropRenderQuality.ultra;

			CONFIG.uiScale = settings_guiScale.currentValue;

			SCREEN_MANAGER.showUI = settings_showGUI.state;
			CONFIG.arrowDragging = settings_dragArrow.state;
			CONFIG.floatyNumbers = settings_floatText.state;
			CONFIG.hardwareCursor = settings_hwCursor.state;
			CONFIG.dockAssist = settings_dockAssist.state;
			CONFIG.smartTurning = settings_turnAssist.state;

			CONFIG.extraInteriorZoom = settings_extraZoom.state;

			// With extra zoom, minCameraDist becomes 32, below the slider's 450 minimum, so the
			// next loadSettings shows the slider at 450.
			if( CONFIG.extraInteriorZoom )
				CONFIG.minCameraDist = 32;
			else
				CONFIG.minCameraDist = 980;

			SOUND.setVolume( settings_sfxVolume.currentValue );
			SOUND.setMusicVolume( settings_musicVolume.currentValue );
			// Without extra zoom, the slider value is assigned last, so it decides the stored minCameraDist.
			if( !CONFIG.extraInteriorZoom )
				CONFIG.minCameraDist = settings_minCameraDist.currentValue;

			// Any state other than High is stored as normal.
			if( settings_Interior_Full.state ) CONFIG.interiorLight = InteriorQuality.high;
			else CONFIG.interiorLight = InteriorQuality.normal;


			// Only the Centered box is read; the Unlocked box affects nothing here.
			if( settings_cameraCentered.state )
				CONFIG.lockViewCam = true;
			else
				CONFIG.lockViewCam = false;

			// The three checks are independent. If more than one box is set, each switch runs in
			// turn and the last one wins: windowed over borderless over fullscreen. If none is
			// set, the window mode is left alone.
			if( settings_FullScreen.state )
			{
				CONFIG.windowMode = WindowMode.fullscreen;
				CONFIG.switchToFullScreen();
				CONFIG.borderless = false;
			}
			if( settings_Borderless.state )
			{
				CONFIG.windowMode = WindowMode.borderless;
				CONFIG.switchToBorderless();
				CONFIG.borderless = true;
			}
			if( settings_Windowed.state )
			{
				CONFIG.windowMode = WindowMode.windowed;
				CONFIG.switchToWindowed();
				CONFIG.borderless = false;
			}
			// The change flag is raised before saving.
			CONFIG.configChanged = true;
			CONFIG.save();
			BACKDROP.flush();
		}

		/// <summary>
		/// Pushes current CONFIG values and the live window state into the controls; OpenSettings
		/// calls it before showing the popup.
		/// </summary>
		public void loadSettings()
		{
			// load what it is
			var form = SCREEN_MANAGER.game.Window;

			// The screen-mode box comes from the live graphics and window state rather than
			// CONFIG.windowMode. Fullscreen is checked first, then borderless, and windowed is the
			// fallback.
			if( SCREEN_MANAGER.graphics.IsFullScreen )
			{
				settings_FullScreen.state = true;
			}
			else if( SCREEN_MANAGER.graphics.IsFullScreen == false &&
				form.IsBorderless )
			{
				settings_Borderless.state = true;
			}
			else
			{
				settings_Windowed.state = true;
			}

			// Formatted with the en-US culture that this class also uses when it shows the other
			// resolution values.
			settings_FS_X.inputFieldValue = CONFIG.fpreferredResX.ToString( CONFIG.culture_en_US );
			settings_FS_Y.inputFieldValue = CONFIG.fpreferredResY.ToString( CONFIG.culture_en_US );

			settings_Win_X.inputFieldValue = CONFIG.preferredResX.ToString( CONFIG.culture_en_US );
			settings_Win_Y.inputFieldValue = CONFIG.preferredResY.ToString( CONFIG.culture_en_US );
			settings_guiScale.currentValue = CONFIG.uiScale;
			settings_Post_LightShafts.state = CONFIG.lightShafts;
			settings_Post_Bloom.state = CONFIG.bloom;
			settings_Post_FXAA.state = CONFIG.fxaa;


			// Five stored qualities map onto three boxes: ultra and high show Full, medium and low
			// show Limited, and potato shows Low. Because applySettings writes back only ultra,
			// medium or potato, applying turns high into ultra and low into medium.
			switch( CONFIG.backdropQuality )
			{
				case BackdropRenderQuality.ultra:
					settings_BCG_Full.state = true;
					settings_BCG_Limited.state = false;
					settings_BCG_Low.state = false;
					break;
				case BackdropRenderQuality.high:
					settings_BCG_Full.state = true;
					settings_BCG_Limited.state = false;
					settings_BCG_Low.state = false;
					break;
				case BackdropRenderQuality.medium:
					settings_BCG_Full.state = false;
					settings_BCG_Limited.state = true;
					settings_BCG_Low.state = false;
					break;
				case BackdropRenderQuality.low:
					settings_BCG_Full.state = false;
					settings_BCG_Limited.state = true;
					settings_BCG_Low.state = false;
					break;
				case BackdropRenderQuality.potato:
					settings_BCG_Full.state = false;
					settings_BCG_Limited.state = false;
					settings_BCG_Low.state = true;
					break;
			}
			switch( CONFIG.interiorLight )
			{
				case InteriorQuality.high:
					settings_Interior_Full.state = true;
					settings_Interior_Normal.state = false;
					break;
				case InteriorQuality.normal:
					settings_Interior_Full.state = false;
					settings_Interior_Normal.state = true;
					break;
			}
			settings_showGUI.state = SCREEN_MANAGER.showUI;
			settings_dragArrow.state = CONFIG.arrowDragging;
			settings_floatText.state = CONFIG.floatyNumbers;
			settings_hwCursor.state = CONFIG.hardwareCursor;
			settings_dockAssist.state = CONFIG.dockAssist;
			settings_sfxVolume.currentValue = CONFIG.volume;
			settings_musicVolume.currentValue = CONFIG.musicVolume;

			settings_cameraUnlocked.state = !CONFIG.lockViewCam;
			settings_cameraCentered.state = CONFIG.lockViewCam;

			// The clamp keeps the slider in its 450 to 1500 range; a stored 32 from extra zoom
			// shows as 450.
			settings_minCameraDist.currentValue = MathHelper.Clamp( CONFIG.minCameraDist, 450, 1500 );

			settings_turnAssist.state = CONFIG.smartTurning;

			settings_extraZoom.state = CONFIG.extraInteriorZoom;
		}
		#endregion

		#endregion


		/// <summary>
		/// Characters reach a field only while the game window is active and that field has focus.
		/// Each list entry is cast to InputField, so the list must hold only input fields.
		/// </summary>
		public void InputChar( char character )
		{
			foreach( InputField element in inputFieldList )
			{
				if( Game1.instance.IsActive && element.hasFocus == true )
				{
					element.InputCharacter( character );
				}
			}
		}

		/// <summary>
		/// Mouse hits are tested only while the game window is active, but update still runs every
		/// frame so fades continue when the window loses focus. The mousePos parameter hides the
		/// field of the same name.
		/// </summary>
		public void Update( float elapsed, Rectangle mousePos, MouseAction clickState )
		{
			foreach( GuiElement element in popupCanvas )
			{
				if( Game1.instance.IsActive )
					element.mouseCheck( mousePos, clickState );

				element.update( elapsed, mousePos, clickState );
			}
		}

		/// <summary>
		/// Each entry is cast to Canvas as the loop reads it, so a non-Canvas entry in popupCanvas
		/// would throw here.
		/// </summary>
		public void Draw( SpriteBatch batch )
		{
			foreach( Canvas element in popupCanvas )
			{
				element.Draw( batch );
			}
		}
		/// <summary>
		/// Signature of the owner's close callback; this class always passes null as the sender.
		/// </summary>
		public delegate void CloseEvent( GuiElement sender );

	}
}
