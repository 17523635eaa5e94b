/*
 * Adds a home button to specific scenes when each one loads in Single mode. One persistent
 * installer object is created after the first scene load. In listed scenes it waits a few frames
 * for a "BackButton" and nests a generated home button inside it. In menu scenes it hides a named
 * back button and places the home button at the top-left of the root canvas. Clicking home either
 * runs the back button's own handlers or loads the main menu, and it opens a 30-second window in
 * which any other Single load is redirected to the main menu. HomeButtonStyle keeps each home
 * button's look in step with its back button.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace BradaRo.UI
{
    /// <summary>Her uygulama sayfasının geri düğmesini eski yüzüyle aynı ana sayfa düğmesi yapar.</summary>
    public sealed class HomeButtonInstaller : MonoBehaviour
    {
        /// <summary>
        /// Scene that GoHome falls back to and that the redirect in OnSceneLoaded loads; reaching
        /// it by any route closes the pending window.
        /// </summary>
        private const string MainMenuScene = "GameSelection";
        private const string HomeName = "HomeButton";
        /// <summary>
        /// Length, in unscaled seconds, of the window after a home click during which a Single load
        /// of any other scene is redirected to the main menu.
        /// </summary>
        private const float PendingSeconds = 30f;

        /// <summary>
        /// In these scenes the home button sits at the back button's left edge with zero gap, and
        /// the back button's own graphics are hidden, so home takes its place visually.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<string> HomeOnlyScenes =
            new System.Collections.Generic.HashSet<string>
            {
                "Settings", "MyGroups", "KingMyGroups"
            };

        /// <summary>
        /// Maps a scene name to the name of the back button that ReplaceMenuBack hides in favour of
        /// a top-left home button.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> MenuScenes =
            new System.Collections.Generic.Dictionary<string, string>
            {
                { "MainMenu", "BackToGameSelectionButton" },
                { "KingMainMenu", "BackToGamesButton" }
            };

        /// <summary>
        /// Scenes where AttachWhenReady looks for a button named "BackButton"; OnSceneLoaded checks
        /// this set before MenuScenes, so a name in both would take this path.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<string> Scenes =
            new System.Collections.Generic.HashSet<string>
            {
                "MyGroups", "CreateGroup", "FindFriends", "Settings",
                "GroupLobby", "KingMyGroups", "KingLobby", "KingTableLobby",
                "OkeyLobby", "OkeyTableLobby"
            };

        /// <summary>
        /// Guards Install so that a second persistent installer is not created.
        /// </summary>
        private static HomeButtonInstaller instance;
        /// <summary>
        /// Built on first use by HouseSprite and shared by every home button.
        /// </summary>
        private static Sprite houseSprite;
        /// <summary>
        /// Unscaled time at which the home redirect window ends; -1 means no window is open.
        /// </summary>
        private float pendingUntil = -1f;

        /// <summary>
        /// Runs after the first scene loads; DontDestroyOnLoad keeps the object and its sceneLoaded
        /// handler alive across later loads.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Install()
        {
            if (instance != null) return;
            var go = new GameObject("HomeButtonInstaller");
            instance = go.AddComponent<HomeButtonInstaller>();
            DontDestroyOnLoad(go);
        }

        /// <summary>
        /// The subscription follows the component's enabled state, so a disabled installer ignores
        /// scene loads.
        /// </summary>
        private void OnEnable()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Additive loads are ignored, both for the redirect and for button setup.
            if (mode != LoadSceneMode.Single) return;
            if (pendingUntil > 0f)
            {
                // Example: a click at 100s sets pendingUntil to 130; if the back action then loads
                // "KingLobby" at 101s, the else branch loads GameSelection instead, and that load
                // finds the window already closed and goes on normally.
                if (scene.name == MainMenuScene || Time.unscaledTime > pendingUntil)
                {
                    pendingUntil = -1f;
                }
                else
                {
                    // Cleared before loading, so the redirected main-menu load is not caught
                    // again.
                    pendingUntil = -1f;
                    SceneManager.LoadScene(MainMenuScene);
                    return;
                }
            }
            if (Scenes.Contains(scene.name))
            {
                StartCoroutine(AttachWhenReady(scene));
            }
            else if (MenuScenes.ContainsKey(scene.name))
            {
                StartCoroutine(ReplaceMenuBackWhenReady(scene, MenuScenes[scene.name]));
            }
        }

        /// <summary>
        /// Polls up to 30 frames for the named button and stops if the scene has unloaded or is no
        /// longer active; after finding it, it waits one more frame before replacing it.
        /// </summary>
        private System.Collections.IEnumerator ReplaceMenuBackWhenReady(Scene scene, string buttonName)
        {
            for (int attempt = 0; attempt < 30; attempt++)
            {
                yield return null;
                if (!scene.isLoaded || SceneManager.GetActiveScene() != scene) yield break;
                var back = FindButton(scene, buttonName);
                if (back == null) continue;
                yield return null;
                ReplaceMenuBack(back);
                yield break;
            }
        }

        /// <summary>
        /// Returns early if there is no parent canvas, or if a HomeButton is already a direct child
        /// of the root canvas. Otherwise the home button goes under the root's "SafeArea"
        /// descendant, or under the root itself if there is none.
        /// </summary>
        private void ReplaceMenuBack(Button back)
        {
            var bottomCanvas = back.GetComponentInParent<Canvas>(true);
            if (bottomCanvas == null) return;
            var root = bottomCanvas.rootCanvas.transform;
            if (root.Find(HomeName) != null) return;
            var safe = FindChildRecursive(root, "SafeArea") ?? root;
            // Home size follows the back button's height; heights under 40 fall back to 90, so a
            // 32-unit back button gives a 90x90 home button.
            float size = ((RectTransform)back.transform).rect.height;
            if (size < 40f) size = 90f;
            Transform layout = back.transform.parent;
            back.gameObject.SetActive(false);
            // Asks the hidden button's parent to re-center the buttons that are still visible;
            // nothing fails if no component handles the message.
            if (layout != null) layout.SendMessage("CenterVisibleButtons", SendMessageOptions.DontRequireReceiver);
            var home = CreateHomeButton(safe, back);
            home.anchorMin = home.anchorMax = new Vector2(0f, 1f);
            home.pivot = new Vector2(0f, 1f);
            home.sizeDelta = new Vector2(size, size);
            // With the anchor and pivot both at the top-left, this offset places the button 30
            // units in from the top-left corner.
            home.anchoredPosition = new Vector2(30f, -30f);
            home.SetAsLastSibling();
            // Stops HomeButtonStyle from resizing and moving this button to match the hidden back
            // button.
            home.GetComponent<HomeButtonStyle>().KeepOwnLayout = true;
        }

        /// <summary>
        /// Searches every descendant, inactive ones included, but not the parent itself; returns
        /// the first match or null.
        /// </summary>
        private static Transform FindChildRecursive(Transform parent, string name)
        {
            foreach (var t in parent.GetComponentsInChildren<Transform>(true))
                if (t != parent && t.name == name) return t;
            return null;
        }

        /// <summary>
        /// Polls up to 20 frames for "BackButton" and gives up if the scene unloads or stops being
        /// the active scene.
        /// </summary>
        private System.Collections.IEnumerator AttachWhenReady(Scene scene)
        {
            for (var attempt = 0; attempt < 20; attempt++)
            {
                yield return null;
                if (!scene.isLoaded || SceneManager.GetActiveScene() != scene) yield break;
                var back = FindButton(scene, "BackButton");
                if (back != null)
                {
                    Attach(back);
                    yield break;
                }
            }
        }

        /// <summary>
        /// Searches all root objects, including inactive children; the first button with exactly
        /// this name wins.
        /// </summary>
        private static Button FindButton(Scene scene, string name)
        {
            foreach (var root in scene.GetRootGameObjects())
            {
                foreach (var button in root.GetComponentsInChildren<Button>(true))
                {
                    if (button.gameObject.name == name) return button;
                }
            }
            return null;
        }

        /// <summary>
        /// The home button becomes a child of the back button itself; an existing HomeButton child
        /// means the button is already attached, so the method returns.
        /// </summary>
        private void Attach(Button back)
        {
            if (back.transform.Find(HomeName) != null) return;
            var row = back.transform as RectTransform;
            if (row == null) return;

            var home = CreateHomeButton(row, back);
            if (HomeOnlyScenes.Contains(back.gameObject.scene.name))
            {
                // Anchored at the back button's left edge and vertical middle, with zero gap, so
                // it covers the back button's left end.
                home.anchorMin = home.anchorMax = new Vector2(0f, 0.5f);
                home.pivot = new Vector2(0f, 0.5f);
                home.GetComponent<HomeButtonStyle>().Gap = 0f;
                HideBackVisuals(back, home);
            }
            else
            {
                // Anchored at the back button's right edge with a left pivot, so it sits just past
                // it, offset by Gap times its size through HomeButtonStyle.
                home.anchorMin = home.anchorMax = new Vector2(1f, 0.5f);
                home.pivot = new Vector2(0f, 0.5f);
            }
        }

        /// <summary>
        /// Disables every Graphic under the back button except the home button and its children;
        /// the back Button component itself stays enabled.
        /// </summary>
        private static void HideBackVisuals(Button back, Transform home)
        {
            foreach (var graphic in back.GetComponentsInChildren<Graphic>(true))
            {
                if (graphic.transform != home && !graphic.transform.IsChildOf(home))
                    graphic.enabled = false;
            }
        }

        /// <summary>
        /// The face Image is the button's target graphic. The icon fills the middle 40 percent and
        /// has raycastTarget off, so clicks reach the face. Bind syncs the style at once.
        /// </summary>
        private RectTransform CreateHomeButton(Transform parent, Button back)
        {
            var go = new GameObject(HomeName, typeof(RectTransform), typeof(Image), typeof(Button));
            var home = (RectTransform)go.transform;
            home.SetParent(parent, false);
            var image = go.GetComponent<Image>();
            var button = go.GetComponent<Button>();
            button.targetGraphic = image;
            button.onClick.AddListener(() => GoHome(back));

            var icon = new GameObject("HomeIcon", typeof(RectTransform), typeof(Image));
            var rect = (RectTransform)icon.transform;
            rect.SetParent(home, false);
            rect.anchorMin = new Vector2(0.3f, 0.3f);
            rect.anchorMax = new Vector2(0.7f, 0.7f);
            rect.offsetMin = rect.offsetMax = Vector2.zero;
            var img = icon.GetComponent<Image>();
            img.sprite = HouseSprite();
            img.preserveAspect = true;
            img.raycastTarget = false;

            var style = go.AddComponent<HomeButtonStyle>();
            style.Bind(back, image, img);
            return home;
        }

        /// <summary>
        /// Opens the redirect window first, so that whatever scene the back handler loads is
        /// checked against it.
        /// </summary>
        private void GoHome(Button back)
        {
            pendingUntil = Time.unscaledTime + PendingSeconds;
            if (back != null && back.interactable) back.onClick.Invoke();
            else SceneManager.LoadScene(MainMenuScene);
        }

        /// <summary>
        /// Draws a white house into a 128x128 texture; each pixel's alpha comes from a 4x4 grid of
        /// samples. The result is cached in houseSprite.
        /// </summary>
        private static Sprite HouseSprite()
        {
            if (houseSprite != null) return houseSprite;
            var texture = new Texture2D(128, 128, TextureFormat.RGBA32, false);
            texture.name = "HomeIcon";
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;
            var colors = new Color32[128 * 128];
            for (var y = 0; y < 128; y++)
            {
                for (var x = 0; x < 128; x++)
                {
                    var hits = 0;
                    for (var sy = 0; sy < 4; sy++)
                    {
                        for (var sx = 0; sx < 4; sx++)
                        {
                            var u = (x + (sx + 0.5f) / 4f) / 128f;
                            var v = (y + (sy + 0.5f) / 4f) / 128f;
                            if (InsideHouse(u, v)) hits++;
                        }
                    }
                    // Example: if 12 of the 16 samples fall inside the house, alpha is 255*12/16 =
                    // 191.
                    var alpha = (byte)(255 * hits / 16);
                    colors[y * 128 + x] = new Color32(255, 255, 255, alpha);
                }
            }
            texture.SetPixels32(colors);
            // Passing true frees the CPU-side copy of the pixels once they are uploaded.
            texture.Apply(false, true);
            houseSprite = Sprite.Create(texture, new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f), 100f);
            return houseSprite;
        }

        /// <summary>
        /// Tests a point in 0..1 texture space, with v rising from the bottom. The door cut-out is
        /// tested first so the body test cannot fill it, then the body, then the chimney, and
        /// finally the triangular roof.
        /// </summary>
        private static bool InsideHouse(float u, float v)
        {
            if (u > 0.42f && u < 0.58f && v > 0.08f && v < 0.38f) return false;
            if (u > 0.2f && u < 0.8f && v > 0.08f && v < 0.56f) return true;
            if (u > 0.67f && u < 0.78f && v > 0.6f && v < 0.88f) return true;
            if (v >= 0.52f && v <= 0.94f)
            {
                // The half width shrinks linearly from 0.46 at v=0.52 to 0 at the apex, v=0.94; at
                // v=0.73 it is 0.23.
                var halfWidth = (0.94f - v) / 0.42f * 0.46f;
                return Mathf.Abs(u - 0.5f) <= halfWidth;
            }
            return false;
        }
    }

    /// <summary>
    /// Ev düğmesini sayfanın renk/klibi/tipografisine ve orijinal düğmenin konumuna bağlı tutar.
    /// </summary>
    public sealed class HomeButtonStyle : MonoBehaviour
    {
        /// <summary>
        /// Source of the layout size, face sprite, transition and icon tint.
        /// </summary>
        private Button back;
        private Image face;
        private Image icon;
        /// <summary>
        /// Throttles LateUpdate syncs to once every half second of unscaled time.
        /// </summary>
        private float nextSync;

        /// <summary>
        /// Horizontal offset as a fraction of the button size; the default 0.15 moves a 90-unit
        /// button 13.5 units right.
        /// </summary>
        public float Gap { get; set; } = 0.15f;
        public bool KeepOwnLayout { get; set; }

        /// <summary>
        /// Sync does nothing until this has set back and face.
        /// </summary>
        public void Bind(Button backButton, Image faceImage, Image iconImage)
        {
            back = backButton;
            face = faceImage;
            icon = iconImage;
            Sync();
        }

        private void LateUpdate()
        {
            if (Time.unscaledTime < nextSync) return;
            nextSync = Time.unscaledTime + 0.5f;
            Sync();
        }

        private void Sync()
        {
            if (back == null || face == null) return;
            var rect = (RectTransform)back.transform;
            var own = (RectTransform)transform;
            var size = rect.rect.height;
            // Hiza sayfa tarafından senkron yerleştirilen orijinal düğmedir.
            if (!KeepOwnLayout && size > 1f)
            {
                own.sizeDelta = new Vector2(size, size);
                own.anchoredPosition = new Vector2(size * Gap, 0f);
            }

            if (back.targetGraphic is Image backImage)
            {
                face.sprite = backImage.sprite;
                face.type = backImage.type;
                face.pixelsPerUnitMultiplier = backImage.pixelsPerUnitMultiplier;
                face.preserveAspect = false;
                face.color = backImage.color;
                face.material = backImage.material;
            }

            var button = GetComponent<Button>();
            // Copies the transition mode, colors and sprite swaps, so both buttons react to press
            // and hover in the same way.
            button.transition = back.transition;
            button.colors = back.colors;
            button.spriteState = back.spriteState;

            var label = back.GetComponentInChildren<TMP_Text>(true);
            // The icon takes the color of the back button's TextMeshPro label, or white if the
            // back button has no label.
            if (icon != null) icon.color = label != null ? label.color : Color.white;
        }
    }
}
