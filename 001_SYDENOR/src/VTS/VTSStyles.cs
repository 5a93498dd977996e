/*
 * Fills the shared StyleManager singleton with every named color and style the interface uses, and
 * keeps a few of those colors in static properties for direct reads. Init works in three passes:
 * it registers colors under string keys, then registers styles that refer to those colors by key,
 * then clones every style registered so far under a "player_" prefix. During cloning, the color
 * keys listed in _playerKeys are swapped for their player counterparts. Order matters: one color
 * is read back from the manager, and the clone pass snapshots whatever is registered when it
 * starts. GetPlayerKey and GetPlayerColor resolve keys through the same map after Init.
 */
using SYDENOR.UIStyle;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS
{
    public static class VTSStyles
    {
        #region Constants
        /// <summary>
        /// Both hex strings pass through HexaToColor in Init to become MainColor and
        /// MainContentColor, so changing them shifts every key that Init derives from those two
        /// properties.
        /// </summary>
        public const string MAIN_HEXA = "#E87016";
        public const string MAIN_CONTENT_HEXA = "#FFFFFF";
        #endregion

        #region Fields
        /// <summary>
        /// Maps a base key to its player variant, and is used both by the clone pass in Init and by
        /// GetPlayerKey. Several keys can share one target: "background" and "background_opaque"
        /// both map to "player_background". Keys missing from the map are left unchanged, so a
        /// player style keeps using the base color for them.
        /// </summary>
        private static Dictionary<string, string> _playerKeys = new Dictionary<string, string>()
        {
            {"main", "player_main"},
            {"transparent_main", "player_transparent_main"},
            {"content", "player_content"},
            {"main_content", "player_main_content"},
            {"background", "player_background"},
            {"background_opaque", "player_background"},
            {"selectable_main", "player_selectable_main"},
            {"selectable03", "player_selectable03"}
        };
        #endregion
        #region Members
        /// <summary>
        /// These properties are written only inside Init. Before Init runs they hold the default
        /// Color struct, with all four channels at zero.
        /// </summary>
        public static Color MainColor { get; private set; }
        public static Color MainContentColor { get; private set; }
        public static Color BackgroundColor { get; private set; }
        public static Color ContentColor { get; private set; }
        public static Color MainPlayerMultiColor { get; private set; }
        /// <summary>
        /// CorrectColor and WrongColor are read back from the manager at the end of Init, so they
        /// always match the colors registered under "correct" and "wrong".
        /// </summary>
        public static Color CorrectColor { get; private set; }
        public static Color WrongColor { get; private set; }
        #endregion
        #region Methods
        /// <summary>
        /// Must run before any code reads the static color properties or looks up these keys in
        /// StyleManager. It calls StyleManager.Instance once and the local helpers capture that
        /// reference, so every registration goes to the same manager.
        /// </summary>
        public static void Init()
        {
            MainColor = MAIN_HEXA.HexaToColor();
            MainContentColor = MAIN_CONTENT_HEXA.HexaToColor();
            BackgroundColor = new Color(0, 0, 0, 0.6f);
            ContentColor = Color.white;
            // 0x72, 0xA7 and 0x35 are 114, 167 and 53, the same RGB that "main_menu" uses below
            // and that "#72A735" spells for "np_main" and "player_green_vr".
            MainPlayerMultiColor = Rgb(0x72, 0xA7, 0x35, 255);

            var styleManager = StyleManager.Instance;

            void SetColor(string key, Color color)
            {
                styleManager.RegisterColor(key, color);
            }

            void SetStyle(string key, Style style)
            {
                styleManager.RegisterStyle(key, style);
            }

            // Parses the hex string and hands the result to SetStyleFromColor, so a single call
            // registers both a color and a style under the same key.
            void SetStyleFromHexa(string key, string hexa)
            {
                SetStyleFromColor(key, hexa.HexaToColor());
            }

            // Registers the color first and then a style built from the same key, so a style named
            // like a color can refer to it without a separate SetColor call.
            void SetStyleFromColor(string key, Color color)
            {
                SetColor(key, color);
                SetStyle(key, new Style(key));
            }

            // Each key that has a player twin is registered with the same color as its base key.
            // Player styles cloned at the end therefore look identical until one of the two colors
            // is changed.
            SetColor("main", MainColor);
            // Darker is applied to MainColor, and "main_darker" is later used by the
            // "selectable01_disable" and "item_selectable01_disable" styles.
            SetColor("main_darker", MainColor.Darker());
            SetColor("player_main", MainColor);
            SetColor("main_content", MainContentColor);
            SetColor("player_main_content", MainContentColor);
            SetColor("background", BackgroundColor);
            SetColor("player_background", BackgroundColor);
            SetColor("content", ContentColor);
            SetColor("translucent_content", ContentColor.SetAlpha(0.5f));
            SetColor("player_content", ContentColor);
            // "background_medium" repeats BackgroundColor's values, black at 0.6 alpha, but as a
            // separate Color, so it does not follow changes to BackgroundColor.
            SetColor("background_medium", new Color(0, 0, 0, 0.6f));
            SetColor("background_light", new Color(0, 0, 0, 0.4f));
            SetColor("tab_background", new Color(0, 0, 0, 0.4f));
            SetColor("item_background", new Color(0, 0, 0, 0.4f));
            SetColor("subpanel", Color.gray.SetAlpha(0.25f));
            SetColor("subpanel_opaque", "31373B".HexaToColor());
            SetColor("subpanel_dark", "181F25DC".HexaToColor());
            SetColor("white", Color.white);
            SetColor("gray", Color.gray);
            SetColor("light_gray", new Color(0.86f, 0.86f, 0.86f));
            SetColor("medium_gray", new Color(0.25f, 0.25f, 0.25f));
            SetColor("dark_gray", new Color(0.0625f, 0.0625f, 0.0625f));
            SetColor("black", Color.black);
            SetColor("duck_gray_disable", Rgb(59, 73, 82, 127));
            SetColor("duck_gray", Rgb(59, 73, 82, 255));
            SetColor("thunder_gray", Rgb(83, 108, 127, 255));
            SetColor("main_menu", Rgb(0x72, 0xA7, 0x35, 255));
            SetColor("player_green", Rgb(0xAD, 0xC4, 0x36, 255));
            SetColor("player_red", Rgb(0xCF, 0x3F, 0x3F, 255));
            SetColor("green", "58EF58".HexaToColor());
            SetColor("red", "EF5757".HexaToColor());
            // One parsed color feeds both "promoblue" and its Lighter variant "promoblue_light",
            // keeping the two keys related.
            var color = "1A6880".HexaToColor();
            SetColor("promoblue", color);
            SetColor("promoblue_light", color.Lighter());
            SetColor("freegreen", "2A801A".HexaToColor());
            SetColor("correct", "B0E045".HexaToColor());
            SetColor("wrong", "E84F4F".HexaToColor());
            SetColor("blue", Rgb(53, 106, 120, 255));
            SetColor("transparent", Color.clear);
            SetColor("transparent_gray", Color.gray.SetAlpha(0.5f));
            SetColor("transparent_main", MainColor.SetAlpha(0.5f));
            SetColor("transparent_white", Color.white.SetAlpha(0.5f));
            SetColor("transparent_content", Color.white.SetAlpha(0.5f));
            SetColor("selected_tab", Color.white.SetAlpha(0.5f));
            SetColor("active_context", MainColor);
            SetColor("vts_perform", "#227E93".HexaToColor());
            // These colors come from static members of the graph types, so those types supply the
            // values at the moment Init runs.
            SetColor("transition_block", Graphs.BlockInfo.transitionBlockColor);
            SetColor("interaction_block", Graphs.BlockInfo.interactionBlockColor);
            SetColor("utils_block", Graphs.BlockInfo.utilsBlockColor);
            SetColor("block_background", Graphs.Block.BackColor);
            SetColor("block_background_opaque", "#1D2224".HexaToColor());
            SetColor("block_inspector_background", "#181F25".HexaToColor());
            SetColor("block_inspector_subpanel", Rgb(0x1D, 0x27, 0x2F, 255));

            SetColor("graph_error", Graphs.Graph.ErrorColor);
            SetColor("editor_favorite", "#FF5687".HexaToColor());
            SetColor("editor_favorite_content", Color.white);
            SetColor("function_block", "#095F76".HexaToColor());

            // The scenario and scene colors are read from those types, and each gets a Darker
            // variant that the transparent and selectable scene styles use as a third key.
            SetColor("scenario", VTS.Scenario.MainColor);
            SetColor("scenario_darker", VTS.Scenario.MainColor.Darker());
            SetColor("scene", VTS.Scene.MainColor);
            SetColor("scene_darker", VTS.Scene.MainColor.Darker());
            SetColor("scene_transitions", Rgb(0x4B, 0x61, 0x6A, 255));
            SetColor("pink", "EB5CBA".HexaToColor());
            SetColor("vr", Rgb(2, 152, 230, 255));
            SetColor("tuto", "#00CCFF".HexaToColor());

            // Registered here, after many styles' colors but before any style, and the
            // "background_opaque" style refers to it by key.
            SetColor("background_opaque", "#151B1F".HexaToColor());
            SetColor("background_opaque_2", Rgb(29, 34, 36, 255));

            // One lightness value is shared by all Pastel calls below. Most results are then
            // passed through Lighter, while purple uses Derive(1.55f) and cyan is left as Pastel
            // returns it.
            const float colLightness = 0.4f;
            //Lighter pastel as the lightness is minimal when multiplied
            SetColor("pastel_orange", Rgb(255, 128, 0).Pastel(colLightness).Lighter());
            SetColor("pastel_purple", Rgb(128, 0, 255).Pastel(colLightness).Derive(1.55f));
            //Lighter pastel as the lightness is minimal when multiplied
            SetColor("pastel_red", Rgb(255, 0, 0).Pastel(colLightness).Lighter());
            SetColor("pastel_cyan", Rgb(0, 255, 255).Pastel(colLightness));
            SetColor("pastel_green", Rgb(0, 255, 0).Pastel(colLightness).Lighter());
            // "pastel_gray" skips Pastel entirely and is a plain RGB of 160 on each channel.
            SetColor("pastel_gray", Rgb(160, 160, 160));
            SetColor("pastel_dark_gray", Rgb(64, 64, 64).Pastel(colLightness).Lighter());

            SetColor("store", "#73A742FF".HexaToColor());
            SetColor("green_store", Rgb(84, 158, 13, 255));

            SetColor("h_selection", Rgb(2, 152, 230, 255));
            SetColor("h_interaction", Rgb(0, 210, 255, 255));
            SetColor("transparent_white_01", Color.white.SetAlpha(0.1f));
            SetColor("transparent_white_02", Color.white.SetAlpha(0.2f));
            SetColor("transparent_white_03", Color.white.SetAlpha(0.3f));
            SetColor("transparent_black_01", Color.black.SetAlpha(0.1f));
            SetColor("transparent_black_02", Color.black.SetAlpha(0.2f));
            SetColor("transparent_black_03", Color.black.SetAlpha(0.3f));

            SetColor("var_edition", "#3C5763FF".HexaToColor());
            SetColor("flag_on", Rgb(24, 220, 24, 255));
            SetColor("flag_off", Rgb(220, 24, 24, 255));

            SetColor("popup_background", new Color(0.5f, 0.5f, 0.5f, 0.65f));
            // Reads back the color registered as "block_inspector_background" above, so this line
            // must stay after that registration or the lookup will not find the key.
            SetColor("emotion_disk_background", styleManager.GetColor("block_inspector_background"));

            SetColor("community", "#38D0C5".HexaToColor());
            SetColor("warning", "#F7E251".HexaToColor());
            SetColor("error", "#F75151".HexaToColor());

            SetColor("vtstack", "#6F4A73".HexaToColor());
            SetColor("vtstack_content", "#FFA459".HexaToColor());

            SetColor("player_green_vr", "#72A735".HexaToColor());
            SetColor("player_gray_vr", "#334153".HexaToColor());

            // These shared Style instances are registered under several keys each: contentStyle,
            // for example, serves "content", "background_medium_content", "selectable01_content"
            // and more. Changing one of them after registration affects every key that points at
            // the same object.
            var mainStyle = new Style("main");
            var mainContentStyle = new Style("main_content", "main_content", "main_content", "gray");
            var contentStyle = new Style("content");
            // SetDarkerHighlight is applied before contentStyle is registered anywhere, so every
            // key sharing this instance gets that highlight.
            contentStyle.SetDarkerHighlight();
            var whiteContentStyle = new Style("white", "white", "white", "gray");

            SetStyle("content", contentStyle);
            SetStyle("background", new Style("background"));
            SetStyle("background_medium", new Style("background_medium"));
            SetStyle("background_medium_content", contentStyle);
            SetStyle("background_light", new Style("background_light"));
            SetStyle("background_opaque", new Style("background_opaque"));
            SetStyle("background_opaque_2", new Style("background_opaque_2"));
            SetStyle("tab_background", new Style("tab_background"));
            SetStyle("item_background", new Style("item_background"));
            SetStyle("subpanel", new Style("subpanel"));
            SetStyle("subpanel_opaque", new Style("subpanel_opaque"));
            SetStyle("subpanel_dark", new Style("subpanel_dark"));
            SetStyle("black", new Style("black"));

            SetStyle("main", mainStyle);
            SetStyle("main_content", mainContentStyle);
            SetStyle("main_toggle_on", mainStyle);
            // The two-key form sets more than one state from separate keys. "selectable_main" uses
            // "main" as its second key, and that key is remapped to "player_main" when the player
            // copy is built.
            SetStyle("selectable_main", new Style("transparent", "main"));
            SetStyle("selectable_main_content", new Style("content", "content", "content", "transparent_content"));
            SetStyle("selectable_main_toggle_on", mainStyle);

            SetStyle("special_toggle_on", new Style("main", "white"));

            SetStyle("blue", new Style("blue"));

            SetStyle("var_edition", new Style("var_edition"));
            SetStyle("var_edition_content", whiteContentStyle);

            SetStyle("vts_perform", new Style("vts_perform"));

            SetStyle("transition_block", new Style("transition_block"));
            SetStyle("interaction_block", new Style("interaction_block"));
            SetStyle("utils_block", new Style("utils_block"));
            // The three block kinds are registered on three backgrounds, "background", "white" and
            // "transparent", with the block color as the second key. The selectable01,
            // selectable03 and plain selectable prefixes follow this same pattern for scenes and
            // other groups below.
            SetStyle("selectable01_transition_block", new Style("background", "transition_block"));
            SetStyle("selectable01_interaction_block", new Style("background", "interaction_block"));
            SetStyle("selectable01_utils_block", new Style("background", "utils_block"));

            SetStyle("selectable03_transition_block", new Style("white", "transition_block"));
            SetStyle("selectable03_interaction_block", new Style("white", "interaction_block"));
            SetStyle("selectable03_utils_block", new Style("white", "utils_block"));

            SetStyle("selectable_transition_block", new Style("transparent", "transition_block"));
            SetStyle("selectable_interaction_block", new Style("transparent", "interaction_block"));
            SetStyle("selectable_utils_block", new Style("transparent", "utils_block"));

            SetStyle("block_background", new Style("block_background"));
            SetStyle("block_background_opaque", new Style("block_background_opaque"));
            SetStyle("block_inspector_background", new Style("block_inspector_background"));
            SetStyle("block_inspector_subpanel", new Style("block_inspector_subpanel"));

            SetStyle("graph_error", new Style("graph_error"));

            SetStyle("scenario", new Style("scenario"));
            SetStyle("pink", new Style("pink"));
            SetStyle("scene", new Style("scene"));

            // The four-key form names a different color for each of four states. Here the outer
            // states use "transparent" and the middle ones use the scenario color and its darker
            // variant.
            SetStyle("scenario_transparent", new Style("transparent", "scenario", "scenario_darker", "transparent"));
            SetStyle("scene_transparent", new Style("transparent", "scene", "scene_darker", "transparent"));
            SetStyle("scene_opaque", new Style("background_opaque_2", "scene", "scene_darker", "background_opaque_2"));

            SetStyle("selectable03_scenario", new Style("white", "scenario"));
            SetStyle("selectable03_scene", new Style("white", "scene"));

            SetStyle("selectable_scenario", new Style("transparent", "scenario", "scenario_darker", "transparent"));
            SetStyle("selectable_scene", new Style("transparent", "scene", "scene_darker", "transparent"));
            SetStyle("selectable_scene_background", new Style("background", "scene", "scene_darker", "background"));
            // The last three scene variants change only the first key ("medium_gray", "gray",
            // "white"), while keeping "scene" and "scene_darker" in the middle two positions.
            SetStyle("selectable_scene_gray", new Style("medium_gray", "scene", "scene_darker", "background"));
            SetStyle("selectable_scene_light_gray", new Style("gray", "scene", "scene_darker", "background"));
            SetStyle("selectable_scene_white", new Style("white", "scene", "scene_darker", "white"));
            SetStyle("hover_scene_white", new Style("white", "scene", "scene", "white"));
            SetStyle("selectable_scene_pink", new Style("white", "pink", "scene", "white"));
            SetStyle("hover_scene_pink", new Style("white", "pink", "pink", "white"));

            SetStyle("scene_transitions", new Style("scene_transitions"));

            SetStyle("vr", new Style("vr"));

            SetStyle("tuto", new Style("tuto"));

            SetStyle("player_main_menu_selectable_vr", new Style("player_green_vr"));
            SetStyle("player_main_menu_background_vr", new Style("player_gray_vr"));

            SetStyle("selectable_duck_gray", new Style("duck_gray", "main", "main", "duck_gray_disable"));
            SetStyle("selectable01", new Style("background", "main"));

            SetStyle("selectable01_content", contentStyle);
            SetStyle("selectable01_content_hover", mainContentStyle);
            SetStyle("selectable01_toggle_on", mainStyle);
            SetStyle("selectable01_content_toggle_on", mainContentStyle);
            SetStyle("selectable01_disable", new Style("background", "main", "main_darker", "transparent_gray"));

            SetStyle("item_selectable01", new Style("item_background", "gray"));
            SetStyle("item_selectable01_content", contentStyle);
            SetStyle("item_selectable01_disable", new Style("item_background", "gray", "main_darker", "transparent_gray"));

            SetStyle("selectable01_transparent", new Style("transparent", "main"));
            SetStyle("selectable01_transparent_content", contentStyle);
            SetStyle("selectable01_transparent_content_hover", mainContentStyle);
            SetStyle("selectable01_transparent_toggle_on", mainStyle);
            SetStyle("selectable01_transparent_content_toggle_on", mainContentStyle);
            SetStyle("selectable02", new Style("gray"));
            SetStyle("selectable02_content", whiteContentStyle);
            SetStyle("selectable02_content_hover", whiteContentStyle);
            SetStyle("selectable02_toggle_on", mainStyle);
            SetStyle("selectable02_content_toggle_on", mainContentStyle);
            {
                // A template style is changed between registrations. Each registration passes a
                // Style built from the template at that moment, so "selectable03_nodisabled" is
                // built with disabledColorKey "white" and "selectable03_interactable" with
                // "transparent_gray". Moving a registration above its assignment would change
                // which disabled key it gets.
                var selectable03Style = new Style("content", "main");
                SetStyle("selectable03", new Style(selectable03Style));
                SetStyle("selectable03_content", new Style(whiteContentStyle));
                SetStyle("selectable03_content_hover", contentStyle);

                selectable03Style.disabledColorKey = "white";
                SetStyle("selectable03_nodisabled", new Style(selectable03Style));
                selectable03Style.disabledColorKey = "transparent_gray";
                SetStyle("selectable03_interactable", new Style(selectable03Style));
            }
            SetStyle("toggle_off", new Style("light_gray"));

            SetStyle("selectable04", new Style("background", "transparent_gray"));
            SetStyle("selectable04_content", new Style("main", "main", "main", "gray"));
            SetStyle("selectable04_content_ok", new Style("green", "green", "green", "gray"));

            SetStyle("selectable05", new Style("transparent_gray", "transparent_main"));
            SetStyle("selectable05_content", new Style("transparent_white"));
            SetStyle("selectable05_toggle_on", mainStyle);
            SetStyle("selectable05_content_toggle_on", mainContentStyle);
            SetStyle("selectable05_interaction", new Style("transparent_gray", "interaction_block"));

            SetStyle("gray_transition", new Style("gray", "transition_block"));
            SetStyle("gray_interaction", new Style("gray", "interaction_block"));
            SetStyle("gray_utils", new Style("gray", "utils_block"));
            SetStyle("white_utils", new Style("white", "utils_block"));
            SetStyle("gray_main", new Style("gray", "main"));
            SetStyle("gray_scenario", new Style("gray", "scenario"));

            SetStyle("selectable06", new Style("white", "light_gray", "gray", "dark_gray"));
            SetStyle("selectable06_content", new Style("black", "black", "black", "gray"));

            var selectable07Style = new Style("background", "gray");
            SetStyle("selectable07", new Style(selectable07Style));
            // Same template approach as selectable03: after "selectable07" is registered,
            // normalColorKey is changed to "transparent" and the template is registered again as
            // "selectable07_transparent".
            selectable07Style.normalColorKey = "transparent";
            SetStyle("selectable07_transparent", new Style(selectable07Style));
            SetStyle("selectable07_content", contentStyle);
            SetStyle("selectable07_toggle_on", new Style("gray"));

            SetStyle("selectable08", new Style("background", "main"));
            SetStyle("selectable08_content", whiteContentStyle);
            SetStyle("selectable08_toggle_on", mainStyle);

            // Both transparent selectables keep "transparent" in the first and last positions and
            // step through 0.1 and then 0.2 alpha in the middle two. The semitransparent black
            // variant starts one step higher, at 0.1, and reaches 0.3.
            SetStyle("selectable_transparent_white", new Style(
                "transparent",
                "transparent_white_01",
                "transparent_white_02",
                "transparent"
                ));
            SetStyle("selectable_transparent_black", new Style(
                "transparent",
                "transparent_black_01",
                "transparent_black_02",
                "transparent"
                ));
            SetStyle("selectable_semitransparent_black", new Style(
                "transparent_black_01",
                "transparent_black_02",
                "transparent_black_03",
                "transparent"
                ));

            SetStyle("transparent_white", new Style("transparent_white_02"));
            SetStyle("toggle_transparent_white", new Style("transparent_white_03", "white"));

            SetStyle("selected_tab", new Style("selected_tab"));

            SetStyle("dropdown_item", new Style("black", "main"));

            SetStyle("active_context", new Style("active_context"));

            // The white style's disabled key and darker highlight are set before registration, so
            // "white" differs from the single-key styles around it.
            var whiteStyle = new Style("white");
            whiteStyle.disabledColorKey = "transparent_gray";
            whiteStyle.SetDarkerHighlight();
            SetStyle("white", whiteStyle);
            SetStyle("white_content", new Style("medium_gray", "medium_gray", "medium_gray", "transparent_gray"));
            SetStyle("gray", new Style("gray"));
            SetStyle("light_gray", new Style("light_gray"));
            SetStyle("gray_content", new Style("white"));
            SetStyle("gray_transparent", new Style("transparent", "gray"));
            SetStyle("gray_transparent_content", new Style("white"));
            SetStyle("white_transparent", new Style("transparent", "white"));
            // The key "transparent" names a style that pairs the transparent color with "gray",
            // while "transparent_full" uses the transparent color alone.
            SetStyle("transparent", new Style("transparent", "gray"));
            SetStyle("transparent_full", new Style("transparent"));

            SetStyle("medium_gray", new Style("medium_gray"));

            SetStyle("store", new Style("store"));

            SetStyle("correct", new Style("correct"));
            SetStyle("wrong", new Style("wrong"));

            SetStyle("delete_button", new Style("gray", "pastel_red", "red", "dark_gray"));

            SetStyle("flag_on", new Style("flag_on"));
            SetStyle("flag_off", new Style("flag_off"));

            // C# lets a local function be called above its declaration, so these calls work even
            // though AddToggleStyle is declared below them.
            AddToggleStyle("green");
            AddToggleStyle("red");

            // Registers three styles for one color key. For "green" these are "green",
            // "green_content" (always white) and "green_toggle_on", which uses the same key as the
            // base style.
            void AddToggleStyle(string colorKey)
            {
                styleManager.RegisterStyle(colorKey, new Style(colorKey));
                styleManager.RegisterStyle(colorKey + "_content", new Style("white"));
                styleManager.RegisterStyle(colorKey + "_toggle_on", new Style(colorKey));
            }

            SetStyle("pastel_orange_button", new Style("pastel_orange"));
            SetStyle("pastel_purple_button", new Style("pastel_purple"));
            SetStyle("pastel_red_button", new Style("pastel_red"));
            SetStyle("pastel_green_button", new Style("pastel_green"));
            SetStyle("pastel_cyan_button", new Style("pastel_cyan"));

            SetStyle("pastel_white_toggle", new Style("pastel_dark_gray", "white"));
            SetStyle("pastel_orange_toggle", new Style("pastel_dark_gray", "pastel_orange"));
            SetStyle("pastel_purple_toggle", new Style("pastel_dark_gray", "pastel_purple"));
            SetStyle("pastel_red_toggle", new Style("pastel_dark_gray", "pastel_red"));
            SetStyle("pastel_green_toggle", new Style("pastel_dark_gray", "pastel_green"));
            SetStyle("pastel_cyan_toggle", new Style("pastel_dark_gray", "pastel_cyan"));

            // Like AddToggleStyle, except that the base style pairs the color with "white", and
            // the toggle-on style is white instead of the color. For "pastel_red" the keys are
            // "pastel_red", "pastel_red_content" and "pastel_red_toggle_on".
            void AddWhiteToggleStyle(string colorKey)
            {
                styleManager.RegisterStyle(colorKey, new Style(colorKey, "white"));
                styleManager.RegisterStyle(colorKey + "_content", new Style("white"));
                styleManager.RegisterStyle(colorKey + "_toggle_on", new Style("white"));
            }

            AddWhiteToggleStyle("pastel_orange");
            AddWhiteToggleStyle("pastel_purple");
            AddWhiteToggleStyle("pastel_red");
            AddWhiteToggleStyle("pastel_cyan");
            AddWhiteToggleStyle("pastel_green");
            AddWhiteToggleStyle("pastel_gray");
            AddWhiteToggleStyle("pastel_dark_gray");

            SetStyle("selectable_store", new Style("transparent", "green_store"));

            SetStyle("h_selection", new Style("h_selection"));
            SetStyle("h_selection_content", mainContentStyle);
            SetStyle("h_selection_toggle_on", new Style("h_selection"));
            SetStyle("h_interaction", new Style("h_interaction"));

            SetStyle("popup_background", new Style("popup_background"));

            // These styles already carry the "player_" prefix but are registered before the clone
            // pass snapshots the manager. The pass therefore also produces copies named
            // "player_player_duck_gray" and so on.
            SetStyle("player_duck_gray", new Style("duck_gray"));
            SetStyle("player_thunder_gray", new Style("thunder_gray"));
            SetStyle("player_main_menu", new Style("main_menu"));
            SetStyle("player_main_menu_vr", new Style("player_green_vr"));
            SetStyle("player_main_menu_selectable", new Style("transparent", "main_menu"));
            SetStyle("player_main_menu_selectable_content", new Style("content", "main_menu"));
            SetStyle("player_main_menu_selectable_duck_gray", new Style("duck_gray", "main_menu", "main_menu", "duck_gray_disable"));
            SetStyle("player_main_menu_vr_selectable", new Style("content", "player_green_vr"));

            SetStyle("emotion_disk_background", new Style("emotion_disk_background"));

            SetStyle("community", new Style("community"));
            // The darker highlight is set on this instance before it is registered under
            // "selectable_community".
            var communityStyle = new Style("transparent", "community");
            communityStyle.SetDarkerHighlight();
            SetStyle("selectable_community", communityStyle);

            SetStyle("warning", new Style("warning"));
            SetStyle("error", new Style("error"));

            SetStyle("promoblue", new Style("promoblue"));
            SetStyle("promoblue_light", new Style("promoblue_light"));
            SetStyle("freegreen", new Style("freegreen"));

            SetStyle("vtstack", new Style("vtstack"));
            SetStyle("vtstack_content", new Style("vtstack_content"));
            SetStyle("selectable01_vtstack", new Style("background", "vtstack"));
            SetStyle("selectable03_vtstack_content", new Style("white", "vtstack_content"));

            SetStyle("function_block", new Style("function_block"));

            SetStyle("editor_favorite", new Style("editor_favorite"));
            SetStyle("selectable01_editor_favorite", new Style("background", "editor_favorite"));
            SetStyle("selectable03_editor_favorite", new Style("white", "editor_favorite"));

            // Each of these calls registers both a color and a style under the given key, through
            // SetStyleFromColor.
            SetStyleFromHexa("infinity", "#86456D");
            SetStyleFromHexa("suggestion_info", "#32C8FF");
            SetStyleFromHexa("suggestion_warning", "#FFC810");
            SetStyleFromHexa("suggestion_error", "#FF4060");

            // The AI color is registered just before its styles, and the single "ai" instance is
            // reused as "selectable_ai_toggle_on".
            SetColor("ai", "#AC67E0".HexaToColor());
            SetColor("ai_content", Color.white);
            var ai = new Style("ai");
            SetStyle("ai", ai);
            SetStyle("ai_content", new Style("ai_content"));
            SetStyle("selectable_ai", new Style("transparent", "ai"));
            SetStyle("selectable_ai_content", new Style("white", "white", "white", "transparent_white"));
            SetStyle("selectable_ai_toggle_on", ai);
            SetStyle("gray_ai", new Style("gray", "ai"));
            SetStyle("white_ai", new Style("white", "ai"));

            SetColor("np_main", "#72A735".HexaToColor());
            SetColor("np_content", "#2B3A3E".HexaToColor());
            SetColor("np_red", "#A73935".HexaToColor());
            SetStyle("np_main", new Style("np_main"));
            SetStyle("np_content", new Style("np_content"));
            SetStyle("np_red", new Style("np_red"));


            // The registered styles are copied into a list first, because the loop below calls
            // SetStyle. Enumerating the manager's collection directly would mean iterating it
            // while entries are being added. The copy also limits the clone pass to styles that
            // existed before it began.
            var styles = new List<KeyValuePair<string, Style>>();
            foreach (var pair in styleManager.Styles)
            {
                styles.Add(pair);
            }

            foreach (var pair in styles)
            {
                // Each copy is a new Style built from the registered one, so keys that share an
                // instance, such as contentStyle, get separate player copies. Every color-key
                // field goes through SetPlayerColorKey. For example, "selectable01_disable" has
                // the keys background, main, main_darker and transparent_gray, and becomes
                // "player_selectable01_disable" with player_background, player_main, main_darker
                // and transparent_gray.
                var copyStyle = new Style(pair.Value);
                SetPlayerColorKey(ref copyStyle.normalColorKey);
                SetPlayerColorKey(ref copyStyle.highlightedColorKey);
                SetPlayerColorKey(ref copyStyle.pressedColorKey);
                SetPlayerColorKey(ref copyStyle.disabledColorKey);
                SetPlayerColorKey(ref copyStyle.interactionColorKey);

                // The copy is registered first and UpdateColors is called on it afterwards. The
                // base styles registered earlier get no UpdateColors call in this method.
                SetStyle("player_" + pair.Key, copyStyle);
                copyStyle.UpdateColors();
            }
            // Both values are read from the manager after all registrations, so they reflect the
            // colors registered under "correct" and "wrong" above.
            WrongColor = styleManager.GetColor("wrong");
            CorrectColor = styleManager.GetColor("correct");
        }

        /// <summary>
        /// Forwards to ColorUtils.Rgb and takes an alpha of 255 when none is given, so Rgb(160,
        /// 160, 160) is fully opaque.
        /// </summary>
        private static Color Rgb(int r, int g, int b, int a = 255)
        {
            return ColorUtils.Rgb(r, g, b, a);
        }

        /// <summary>
        /// Rewrites the key in place only when it is non-empty and appears in _playerKeys.
        /// Otherwise it leaves the key as it was, so null, empty and unmapped keys survive the
        /// clone pass unchanged.
        /// </summary>
        public static void SetPlayerColorKey(ref string key)
        {
            if (!string.IsNullOrEmpty(key) && _playerKeys.TryGetValue(key, out string value))
            {
                key = value;
            }
        }

        /// <summary>
        /// Returns the mapped player key, or the input itself when it is null, empty or unmapped.
        /// For example, "content" returns "player_content" and "gray" returns "gray".
        /// </summary>
        public static string GetPlayerKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return key;
            }
            if (_playerKeys.TryGetValue(key, out string value))
            {
                return value;
            }
            return key;
        }

        /// <summary>
        /// Resolves the key through GetPlayerKey and then reads the manager. For example, "main"
        /// reads "player_main", which Init registered with MainColor.
        /// </summary>
        public static Color GetPlayerColor(string key)
        {
            return StyleManager.Instance.GetColor(GetPlayerKey(key));
        }

        /// <summary>
        /// Reads the color registered as "h_selection", which Init sets to RGB 2, 152, 230, the
        /// same value as "vr".
        /// </summary>
        public static Color GetHSelectionColor()
        {
            return StyleManager.Instance.GetColor("h_selection");
        }

        /// <summary>
        /// Picks between the two properties cached at the end of Init. If Init has not run yet,
        /// both hold the zeroed default Color.
        /// </summary>
        public static Color GetResultColor(bool result)
        {
            return result ? CorrectColor : WrongColor;
        }
        #endregion
    }
}
