/*
 * Restyles scenes at runtime. One persistent coordinator hooks scene loading and passes each new
 * scene to Apply, which sets the ad banner area and then, depending on the scene name, the
 * background art and control colors. Update re-applies on a timer: once a second for the neutral
 * scenes, KingMyGroups and GroupLobby, while any other active scene is only checked again after
 * three seconds. Every step loads its art through one per-instance sprite cache. Repeated passes
 * reuse the Background images, fitters and outlines they created earlier instead of adding more.
 */
using BradaRo.King;
using BradaRo.Tavla;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BradaRo.UI
{
    public sealed class SceneThemeCoordinator : MonoBehaviour
    {
        /// <summary>
        /// Scene names that get the neutral theme; membership picks the Apply branch and also puts
        /// the scene on Update's one-second refresh.
        /// </summary>
        private static readonly HashSet<string> NeutralScenes = new HashSet<string>
        {
            "SignUp", "Settings", "FindFriends", "CreateGroup", "MyGroups", "GameSelection"
        };

        /// <summary>
        /// Set only by Install, so a second Install call returns without creating another host.
        /// </summary>
        private static SceneThemeCoordinator instance;
        /// <summary>
        /// Keyed by resource path and holding both loaded sprites and sprites built from textures,
        /// so each path is resolved once per coordinator; failed loads are not stored and are
        /// retried on each call.
        /// </summary>
        private readonly Dictionary<string, Sprite> spriteCache = new Dictionary<string, Sprite>();
        /// <summary>
        /// Unscaled time at which Update next acts; it starts at 0, so the first Update call acts
        /// at once, and using unscaled time keeps refreshes running when Time.timeScale is 0.
        /// </summary>
        private float nextRefreshAt;

        /// <summary>
        /// Runs after the first scene load; DontDestroyOnLoad keeps the host alive, so the
        /// sceneLoaded handler stays subscribed for all later loads.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Install()
        {
            if (instance != null) return;
            var host = new GameObject("SceneThemeCoordinator");
            instance = host.AddComponent<SceneThemeCoordinator>();
            DontDestroyOnLoad(host);
        }

        /// <summary>
        /// Paired with OnDisable so a disabled coordinator stops reacting to loads and never leaves
        /// a stale handler behind.
        /// </summary>
        private void OnEnable()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        /// <summary>
        /// Styles the scene that was just loaded, which with additive loading need not be the
        /// active one, then schedules Update's next pass 0.25 s later.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Apply(scene);
            nextRefreshAt = Time.unscaledTime + 0.25f;
        }

        /// <summary>
        /// Works on the active scene, not the last loaded one. GroupLobby is refreshed here but has
        /// no Apply branch, so for it only the banner is reconfigured.
        /// </summary>
        private void Update()
        {
            if (Time.unscaledTime < nextRefreshAt) return;
            var scene = SceneManager.GetActiveScene();
            if (IsNeutralScene(scene) || scene.name == "KingMyGroups" || scene.name == "GroupLobby")
            {
                Apply(scene);
                nextRefreshAt = Time.unscaledTime + 1f;
            }
            else
            {
                nextRefreshAt = Time.unscaledTime + 3f;
            }
        }

        /// <summary>
        /// The banner is set for every scene, then the branches run. Examples: SignUp gets
        /// game_selection_gray and neutral controls; Settings gets my_groups_gray but no control
        /// styling; MyGroups gets the gray art in management mode and the Tavla art otherwise;
        /// FindFriends and CreateGroup get controls only.
        /// </summary>
        private void Apply(Scene scene)
        {
            ConfigureBanner(scene);
            if (IsNeutralScene(scene))
            {
                if (scene.name == "MyGroups" && GroupNavigationContext.IsManagement)
                {
                    ApplyBackground(scene, "GameSelectionTheme/my_groups_gray");
                }
                else if (scene.name == "MyGroups")
                {
                    ApplyBackground(scene, "SceneThemes/TavlaGroups");
                }
                // Excludes the three scenes whose background is chosen above or left untouched.
                if (scene.name != "FindFriends" && scene.name != "CreateGroup" && scene.name != "MyGroups")
                    ApplyBackground(scene, scene.name == "GameSelection" || scene.name == "SignUp"
                        ? "GameSelectionTheme/game_selection_gray" : "GameSelectionTheme/my_groups_gray");
                if (scene.name != "Settings") ApplyNeutralControls(scene);
            }
            else if (scene.name == "KingMyGroups")
            {
                // The background follows the currently selected game type: Okey art for Okey, the
                // King menu art for any other type.
                ApplyBackground(scene, AppGameTypeRouting.IsOkey(SelectedGameContext.Current)
                    ? "SceneThemes/OkeyMyGroups" : "SceneThemes/KingMainMenu");
                ApplyKingControls(scene);
            }
        }

        private static bool IsNeutralScene(Scene scene) { return NeutralScenes.Contains(scene.name); }

        /// <summary>
        /// The banner shows only when ads are enabled and the scene name ends in "Game" (ordinal,
        /// case-sensitive). The inner break stops at the first safe area in each root, but a later
        /// root can overwrite it, so the last match is the one kept.
        /// </summary>
        private static void ConfigureBanner(Scene scene)
        {
            bool visible = AdsConfig.Enabled && scene.name.EndsWith("Game", StringComparison.Ordinal);
            GameObject safe = null;
            foreach (var root in scene.GetRootGameObjects())
            {
                foreach (var child in root.GetComponentsInChildren<Transform>(true))
                {
                    if (child.gameObject.name == "TopBannerAdSafeArea")
                    {
                        safe = child.gameObject;
                        safe.SetActive(visible);
                        break;
                    }
                }
                foreach (var responsive in root.GetComponentsInChildren<ResponsiveSceneLayout>(true))
                    responsive.SetBannerHeight(visible ? 100f : 0f);
            }
            // A hidden safe area is destroyed outside Game scenes; in a Game scene it can only be
            // hidden because ads are off, so it is kept inactive.
            if (!visible)
            {
                if (safe != null && !scene.name.EndsWith("Game", StringComparison.Ordinal)) Destroy(safe);
                return;
            }
            if (safe == null) return;
            // Adds the banner controller only if none exists yet, so repeated passes and later
            // loads don't stack controllers.
            if (FindFirstObjectByType<GoogleTestBannerController>() == null)
            {
                safe.AddComponent<GoogleTestBannerController>();
            }
        }

        /// <summary>
        /// Does nothing if the art is missing. A SpriteRenderer background is hidden in favour of a
        /// UI Image on the first canvas; only a scene without a canvas keeps the renderer, which
        /// gets the sprite and is scaled to the camera. The Image loop then also restyles that
        /// canvas Background, since its name matches.
        /// </summary>
        private void ApplyBackground(Scene scene, string resourcePath)
        {
            var sprite = LoadSprite(resourcePath);
            if (sprite == null) return;
            foreach (var root in scene.GetRootGameObjects())
            {
                foreach (var renderer in root.GetComponentsInChildren<SpriteRenderer>(true))
                {
                    if (IsBackgroundName(renderer.gameObject.name))
                    {
                        if (EnsureUiBackground(scene, sprite) != null)
                        {
                            renderer.enabled = false;
                            continue;
                        }
                        renderer.sprite = sprite;
                        StandardizeSpriteBackground(scene, renderer);
                    }
                }
                foreach (var image in root.GetComponentsInChildren<Image>(true))
                {
                    // Images under a Slider or Toggle are skipped because their own "Background"
                    // child shares the name.
                    if (IsBackgroundName(image.gameObject.name) && image.GetComponentInParent<Slider>() == null
                        && image.GetComponentInParent<Toggle>() == null)
                    {
                        image.sprite = sprite;
                        image.type = Image.Type.Simple;
                        image.preserveAspect = true;
                        image.color = Color.white;
                        StandardizeBackgroundRect(image, true);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the first canvas found in root order, counting inactive ones. It reuses a direct
        /// child named Background that has an Image, or creates one on the canvas layer. Raycasts
        /// are off so it never takes clicks. Returns null only when the scene has no canvas.
        /// </summary>
        private static Image EnsureUiBackground(Scene scene, Sprite sprite)
        {
            Canvas canvas = null;
            foreach (var root in scene.GetRootGameObjects())
            {
                canvas = root.GetComponentInChildren<Canvas>(true);
                if (canvas != null) break;
            }
            if (canvas == null) return null;
            var existing = canvas.transform.Find("Background");
            var image = existing != null ? existing.GetComponent<Image>() : null;
            if (image == null)
            {
                var host = new GameObject("Background", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
                host.layer = canvas.gameObject.layer;
                host.transform.SetParent(canvas.transform, false);
                image = host.GetComponent<Image>();
            }
            image.sprite = sprite;
            image.type = Image.Type.Simple;
            image.preserveAspect = true;
            image.color = Color.white;
            image.raycastTarget = false;
            StandardizeBackgroundRect(image, true);
            return image;
        }

        /// <summary>
        /// Cover scaling with the first camera found; only orthographic cameras are handled.
        /// Example: orthographic size 5, aspect 16/9 gives a 17.78 by 10 view; a 10 by 10 sprite
        /// gives cover = max(1.778, 1) = 1.778, so the width fits and the height overflows.
        /// </summary>
        private static void StandardizeSpriteBackground(Scene scene, SpriteRenderer renderer)
        {
            Camera camera = null;
            foreach (var root in scene.GetRootGameObjects())
            {
                camera = root.GetComponentInChildren<Camera>(true);
                if (camera != null) break;
            }
            if (camera == null || !camera.orthographic || renderer.sprite == null) return;
            var size = renderer.sprite.bounds.size;
            if (size.x <= 0f || size.y <= 0f) return;
            float targetHeight = camera.orthographicSize * 2f;
            float targetWidth = targetHeight * camera.aspect;
            // Dividing by the parent's world scale makes the renderer's world scale equal cover. A
            // parent scale near zero counts as 1 to avoid a huge result.
            var parentScale = renderer.transform.parent != null ? renderer.transform.parent.lossyScale : Vector3.one;
            float parentX = Mathf.Abs(parentScale.x) > 0.0001f ? Mathf.Abs(parentScale.x) : 1f;
            float parentY = Mathf.Abs(parentScale.y) > 0.0001f ? Mathf.Abs(parentScale.y) : 1f;
            float cover = Mathf.Max(targetWidth / size.x, targetHeight / size.y);
            renderer.transform.localScale = new Vector3(cover / parentX, cover / parentY, 1f);
            renderer.transform.rotation = Quaternion.identity;
            // Centres on the camera in x and y but keeps the renderer's own z, so its depth order
            // stays the same.
            var position = renderer.transform.position;
            position.x = camera.transform.position.x;
            position.y = camera.transform.position.y;
            renderer.transform.position = position;
        }

        /// <summary>
        /// Moves the image directly under its canvas and resets pivot, position, scale and
        /// rotation. In cover mode it starts from the sprite's pixel size and uses an
        /// EnvelopeParent fitter with the sprite's aspect (1920x1080 gives 1.778), so the canvas is
        /// filled and the overflow cropped.
        /// </summary>
        private static void StandardizeBackgroundRect(Image image, bool preserveAspectCover)
        {
            if (image == null) return;
            var rect = image.rectTransform;
            var canvas = image.GetComponentInParent<Canvas>();
            if (canvas != null && rect != canvas.transform && rect.parent != canvas.transform)
                rect.SetParent(canvas.transform, false);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            rect.localScale = Vector3.one;
            rect.localRotation = Quaternion.identity;
            var fitter = image.GetComponent<AspectRatioFitter>();
            if (preserveAspectCover && image.sprite != null)
            {
                rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
                var spriteSize = image.sprite.rect.size;
                rect.sizeDelta = spriteSize;
                if (fitter == null) fitter = image.gameObject.AddComponent<AspectRatioFitter>();
                fitter.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
                fitter.aspectRatio = spriteSize.x / spriteSize.y;
                fitter.enabled = true;
            }
            else
            {
                if (fitter != null) fitter.enabled = false;
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                rect.offsetMin = Vector2.zero;
                rect.offsetMax = Vector2.zero;
            }
            // First sibling draws before the other children, placing the background behind the
            // rest of the canvas.
            rect.SetAsFirstSibling();
        }

        private void ApplyNeutralControls(Scene scene)
        {
            bool gameSelection = scene.name == "GameSelection";
            // && binds tighter than ||, so MyGroups counts as a picker scene only in management
            // mode.
            bool pickerPanels = gameSelection || scene.name == "FindFriends" || scene.name == "CreateGroup" || scene.name == "MyGroups" && GroupNavigationContext.IsManagement || scene.name == "Settings";
            // Shared RGBA colors for the cream text, the near-opaque panel fill and the outline
            // border used below.
            var text = new Color(0.96f, 0.90f, 0.76f, 1f);
            var panel = new Color(0.105f, 0.075f, 0.055f, 0.94f);
            var border = new Color(0.63f, 0.48f, 0.24f, 1f);
            var buttonSprite = LoadSprite(pickerPanels ? "GameSelectionTheme/button_gray" : "GameSelectionTheme/button_neutral");
            var panelSprite = LoadSprite("GameSelectionTheme/panel_gray");
            bool tavlaGroupTheme = scene.name == "MyGroups" && !GroupNavigationContext.IsManagement;
            var tavlaButton = tavlaGroupTheme ? LoadSprite("TavlaTheme/Button_WalnutTeal") : null;
            foreach (var root in scene.GetRootGameObjects())
            {
                // Order matters because each match continues: overlay skip, picker panels,
                // transparent carriers, the two scroll view styles, then the plain panel fill. So
                // SettingsPanel gets panel art in picker scenes but turns clear elsewhere.
                foreach (var image in root.GetComponentsInChildren<Image>(true))
                {
                    if (IsInGroupManagementOverlay(image.transform))
                    {
                        continue;
                    }
                    if (pickerPanels)
                    {
                        if (image.gameObject.name == "GroupsScrollView" || image.gameObject.name == "SettingsPanel")
                        {
                            image.sprite = panelSprite;
                            image.type = Image.Type.Simple;
                            image.preserveAspect = false;
                            image.color = Color.white;
                            image.raycastTarget = true;
                            var outline = image.GetComponent<Outline>();
                            if (outline != null) outline.enabled = false;
                            continue;
                        }
                    }
                    if (IsTransparentCarrier(scene, image.gameObject.name))
                    {
                        image.sprite = null;
                        image.color = Color.clear;
                        image.raycastTarget = false;
                        continue;
                    }
                    // In the non-management MyGroups theme, the scroll view gets a flat teal fill
                    // with a thick outline instead of artwork.
                    if (tavlaGroupTheme && image.gameObject.name == "GroupsScrollView")
                    {
                        image.sprite = null;
                        image.color = new Color(0.025f, 0.160f, 0.170f, 1f);
                        image.raycastTarget = true;
                        var outline = image.GetComponent<Outline>();
                        if (outline == null) outline = image.gameObject.AddComponent<Outline>();
                        outline.enabled = true;
                        outline.effectColor = new Color(0.73f, 0.45f, 0.16f, 1f);
                        outline.effectDistance = new Vector2(5f, -5f);
                        continue;
                    }
                    // Picker and Tavla scenes are handled above, so among the scenes that reach
                    // this method only SignUp gets here.
                    if (image.gameObject.name == "GroupsScrollView")
                    {
                        image.sprite = LoadSprite("GameSelectionTheme/panel_group_management");
                        image.type = Image.Type.Simple;
                        image.preserveAspect = false;
                        image.color = Color.white;
                        image.raycastTarget = true;
                        var outline = image.GetComponent<Outline>();
                        if (outline == null) outline = image.gameObject.AddComponent<Outline>();
                        outline.enabled = false;
                        continue;
                    }
                    // Only spriteless panel-like images are tinted, so images that already have
                    // art keep it.
                    if (image.sprite == null && IsPanelName(image.gameObject.name))
                    {
                        image.color = panel;
                    }
                }
                foreach (var selectableButton in root.GetComponentsInChildren<Button>(true))
                {
                    // The map-variant popup's buttons keep their distinctive Okey art.
                    if (IsInOkeyPopup(selectableButton.transform))
                    {
                        continue;
                    }
                    if (IsInGroupManagementOverlay(selectableButton.transform))
                    {
                        continue;
                    }
                    var buttonImage = selectableButton.targetGraphic as Image;
                    if (buttonImage != null)
                    {
                        // Names containing "Row" are treated as list rows.
                        bool isRow = selectableButton.gameObject.name.Contains("Row");
                        if (tavlaButton != null)
                        {
                            buttonImage.sprite = tavlaButton;
                            buttonImage.type = Image.Type.Simple;
                            buttonImage.preserveAspect = false;
                            buttonImage.color = Color.white;
                            var tavlaOutline = buttonImage.GetComponent<Outline>();
                            if (tavlaOutline != null) tavlaOutline.enabled = false;
                        }
                        else if (isRow && !pickerPanels)
                        {
                            // Rows get a plain dark fill with a border instead of the button artwork.
                            buttonImage.sprite = null;
                            buttonImage.color = new Color(0.12f, 0.085f, 0.06f, 0.88f);
                            var outline = buttonImage.GetComponent<Outline>();
                            if (outline == null) outline = buttonImage.gameObject.AddComponent<Outline>();
                            outline.effectColor = border;
                            outline.effectDistance = new Vector2(2f, -2f);
                        }
                        else
                        {
                            buttonImage.sprite = buttonSprite;
                            buttonImage.type = Image.Type.Simple;
                            buttonImage.preserveAspect = false;
                            buttonImage.color = gameSelection ? GameSelectionTheme.ButtonTint : Color.white;
                        }
                    }
                    // Takes the first TMP text under the button, inactive ones included. It is
                    // white on picker and Tavla art and cream elsewhere.
                    var label = selectableButton.GetComponentInChildren<TMP_Text>(true);
                    if (label != null) label.color = pickerPanels || tavlaGroupTheme ? Color.white : text;
                }
                // Input fields are styled even inside the management overlay. The placeholder uses
                // the text color at 0.58 alpha.
                foreach (var input in root.GetComponentsInChildren<TMP_InputField>(true))
                {
                    var inputImage = input.GetComponent<Image>();
                    if (inputImage != null)
                    {
                        inputImage.sprite = null;
                        inputImage.color = panel;
                        var outline = inputImage.GetComponent<Outline>();
                        if (outline == null) outline = inputImage.gameObject.AddComponent<Outline>();
                        outline.effectColor = border;
                        outline.effectDistance = new Vector2(2f, -2f);
                    }
                    if (input.textComponent != null) input.textComponent.color = text;
                    var placeholder = input.placeholder as TMP_Text;
                    if (placeholder != null) placeholder.color = new Color(text.r, text.g, text.b, 0.58f);
                }
            }
        }

        /// <summary>
        /// Exact-name matches cleared to transparent so the background shows through; a plain
        /// "Panel" counts only in CreateGroup.
        /// </summary>
        private static bool IsTransparentCarrier(Scene scene, string name)
        {
            return name == "Content" || name == "MenuFrame" || name == "SettingsPanel" || name == "FindGroupPanel"
                || (scene.name == "CreateGroup" && name == "Panel");
        }

        /// <summary>
        /// All styling is done by KingBurgundyTheme. Unlike the neutral path, every button is
        /// styled, with no popup or overlay exclusions.
        /// </summary>
        private static void ApplyKingControls(Scene scene)
        {
            foreach (var root in scene.GetRootGameObjects())
            {
                foreach (var image in root.GetComponentsInChildren<Image>(true))
                {
                    if (image.gameObject.name == "GroupsScrollView")
                    {
                        KingBurgundyTheme.MakeContentTransparent(image.transform);
                    }
                    else if (IsPanelName(image.gameObject.name))
                    {
                        KingBurgundyTheme.StylePanel(image);
                    }
                }
                foreach (var button in root.GetComponentsInChildren<Button>(true))
                {
                    KingBurgundyTheme.StyleButton(button);
                }
            }
        }

        /// <summary>
        /// Three fallbacks: a direct sprite, then the first sprite that LoadAll returns for the
        /// path, then a sprite built from a texture with a centred pivot at 100 pixels per unit.
        /// </summary>
        private Sprite LoadSprite(string resourcePath)
        {
            if (spriteCache.TryGetValue(resourcePath, out var cached)) return cached;
            var loaded = Resources.Load<Sprite>(resourcePath);
            if (loaded != null)
            {
                spriteCache[resourcePath] = loaded;
                return loaded;
            }
            var sprites = Resources.LoadAll<Sprite>(resourcePath);
            if (sprites != null && sprites.Length > 0)
            {
                spriteCache[resourcePath] = sprites[0];
                return sprites[0];
            }
            var texture = Resources.Load<Texture2D>(resourcePath);
            if (texture == null) return null;
            var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .5f), 100f);
            sprite.name = resourcePath;
            spriteCache[resourcePath] = sprite;
            return sprite;
        }

        /// <summary>
        /// BG_ is a prefix match; the other two names must match exactly.
        /// </summary>
        private static bool IsBackgroundName(string objectName)
        {
            return objectName == "Background"
                || objectName == "BackgroundImage"
                || objectName.StartsWith("BG_");
        }

        /// <summary>
        /// Walks from the target itself up through every parent, so the popup root also counts as
        /// inside.
        /// </summary>
        private static bool IsInOkeyPopup(Transform target)
        {
            for (var current = target; current != null; current = current.parent)
            {
                if (current.name == "OkeyVariantPopup") return true;
            }
            return false;
        }

        /// <summary>
        /// Same upward walk as IsInOkeyPopup, including the target itself.
        /// </summary>
        private static bool IsInGroupManagementOverlay(Transform target)
        {
            for (var current = target; current != null; current = current.parent)
            {
                if (current.name == "GroupManagementOverlay") return true;
            }
            return false;
        }

        /// <summary>
        /// Substring match, so names such as GroupsList or SettingsPanel count; exact
        /// transparent-carrier names are caught earlier in ApplyNeutralControls.
        /// </summary>
        private static bool IsPanelName(string objectName)
        {
            return objectName.Contains("Panel") || objectName.Contains("Content") || objectName.Contains("List");
        }
    }
}
