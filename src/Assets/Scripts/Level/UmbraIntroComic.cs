/*
 * Plays a timed comic cutscene over the whole screen. Play loads each panel texture, its mask and
 * a per-panel material first, then builds an overlay canvas with a dark backdrop, a 16:9 page and
 * an optional atmosphere layer. Update advances the clock, moves to the next page when the current
 * page's duration has passed, and UpdateReveal fades panels in one per interval and plays each
 * panel's sound once. After the last page, Release frees everything and then the finish callback
 * runs; OnDestroy releases without calling it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Umbra
{
    /// <summary>
    /// Game-start cutscene: five comic pages whose panels fade in one after another.
    /// </summary>
    public sealed class UmbraIntroComic : MonoBehaviour
    {
        /// <summary>
        /// Seconds between the starts of consecutive panel fades on one page.
        /// </summary>
        public const float PanelInterval = 2f;
        public const float RevealDuration = .18f;
        public const float CompletedPageHold = 4f;
        public const int PageCount = 5;

        /// <summary>
        /// Region is a normalized rect whose y is measured from the top of the page; ShowPage flips
        /// it. The same region is used for both the anchors and the UV rect, so each texture is
        /// laid out as a full page and the panel shows only its own part.
        /// </summary>
        readonly struct Panel
        {
            public readonly string resource;
            public readonly Rect region;
            public Panel(string name, float x, float y, float width, float height)
            { resource = "IntroComic/" + name; region = new Rect(x, y, width, height); }
        }

        /// <summary>
        /// A resource may repeat, as on the fourth page; textures and materials are keyed by
        /// resource, so Play loads a repeated resource only once.
        /// </summary>
        static readonly Panel[][] Pages =
        {
            new[] { new Panel("01-base", .007421875f, .013888889f, .68046874f, .97291666f),
                    new Panel("02-sleep", .6933594f, .013888889f, .3f, .47430557f),
                    new Panel("03-wake", .69375f, .49791667f, .3f, .4888889f) },
            new[] { new Panel("04-lab", .058984376f, .23055555f, .20703125f, .5465278f),
                    new Panel("05-window", .2921875f, .2375f, .20234375f, .53402776f),
                    new Panel("06-cats", .51523435f, .24236111f, .19375f, .53055555f),
                    new Panel("07-dock", .7390625f, .24375f, .19453125f, .53333336f) },
            new[] { new Panel("08-sticker", .08632813f, .059027776f, .16757813f, .8826389f),
                    new Panel("09-girl", .25546876f, .058333334f, .16523437f, .8826389f),
                    new Panel("10-reading", .55195314f, .05138889f, .340625f, .90555555f) },
            new[] { new Panel("11-evacuation", .059210528f, .052072264f, .34748805f, .9032944f),
                    new Panel("11-evacuation", .5179426f, .048884165f, .14473684f, .90754515f),
                    new Panel("11-evacuation", .66626793f, .048884165f, .1979665f, .45058447f),
                    new Panel("11-evacuation", .66746414f, .5079703f, .1979665f, .4484591f) },
            new[] { new Panel("12-alone", .1555024f, .01487779f, .6883971f, .9755579f) }
        };

        /// <summary>
        /// Example: a three-panel page lasts 2 × 2 + 0.18 + 4 = 8.18 seconds, and the one-panel
        /// last page lasts 4.18.
        /// </summary>
        public static float DurationForPage(int index)
        { return (Pages[index].Length - 1f) * PanelInterval + RevealDuration + CompletedPageHold; }

        public bool IsPlaying { get; private set; }
        public int CurrentPage { get { return pageIndex; } }
        /// <summary>
        /// Counts panels whose fade has started, capped at the page's panel count. At pageTime 0 it
        /// is 1, so the first panel sounds at once; at 4.5 it is floor(2.25) + 1 = 3.
        /// </summary>
        public int VisiblePanels { get { return Mathf.Min(pageImages.Count, Mathf.FloorToInt(pageTime / PanelInterval) + 1); } }

        public bool Play(Action onFinished)
        {
            // A call made during playback leaves the current run and its callback untouched.
            if (IsPlaying) return false;
            foreach (var page in Pages)
                foreach (var panel in page)
                    if (!textures.ContainsKey(panel.resource))
                    {
                        // If any panel, mask or shader is missing, everything loaded so far is
                        // released and Play returns false before a canvas is built or the callback
                        // is stored.
                        var loaded = Resources.Load<Texture2D>(panel.resource);
                        if (loaded == null) { Release(); return false; }
                        textures.Add(panel.resource, loaded);
                        // Masks are stored in the same dictionary under the resource name plus
                        // "-mask", so Release unloads them along with the panels.
                        var mask = Resources.Load<Texture2D>(panel.resource + "-mask");
                        var shader = Resources.Load<Shader>("UmbraComicPanel");
                        if (mask == null || shader == null) { Release(); return false; }
                        textures.Add(panel.resource + "-mask", mask);
                        var material = new Material(shader);
                        material.SetTexture("_MaskTex", mask);
                        panelMaterials.Add(panel.resource, material);
                    }
            finished = onFinished;
            canvasObject = new GameObject("Intro comic canvas",
                typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
            canvasObject.transform.SetParent(transform, false);
            var canvas = canvasObject.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 32700;
            var scaler = canvasObject.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // The UI is scaled against 2560×1440, weighting width and height equally.
            scaler.referenceResolution = new Vector2(2560f, 1440f);
            scaler.matchWidthOrHeight = .5f;

            var backdrop = MakeRect("Dark comic background", canvasObject.transform);
            Stretch(backdrop);
            var dark = backdrop.gameObject.AddComponent<RawImage>();
            dark.texture = Texture2D.whiteTexture;
            dark.color = new Color(.055f, .065f, .09f);

            // The page keeps a 16:9 shape inside the screen, with the backdrop showing around it,
            // and panel anchors are fractions of this rect.
            page = MakeRect("Comic page", canvasObject.transform);
            var fitter = page.gameObject.AddComponent<AspectRatioFitter>();
            fitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
            fitter.aspectRatio = 16f / 9f;

            // The atmosphere layer is optional; without its shader it is skipped. Because it is
            // created after the page, it draws on top of the panels.
            var atmosphereShader = Resources.Load<Shader>("UmbraComicAtmosphere");
            if (atmosphereShader != null)
            {
                atmosphereMaterial = new Material(atmosphereShader);
                var atmosphere = MakeRect("Comic grain and projection light", canvasObject.transform);
                Stretch(atmosphere);
                var atmosphereImage = atmosphere.gameObject.AddComponent<RawImage>();
                atmosphereImage.texture = Texture2D.whiteTexture;
                atmosphereImage.material = atmosphereMaterial;
                atmosphereImage.raycastTarget = false;
            }

            UmbraAudio.BeginComic();
            IsPlaying = true;
            // This must come before ShowPage, because ShowPage calls UpdateReveal, which reads
            // pageIndex and pageTime.
            pageIndex = 0; pageTime = 0f; playbackTime = 0f;
            ShowPage();
            return true;
        }

        static RectTransform MakeRect(string label, Transform parent)
        {
            var rect = new GameObject(label, typeof(RectTransform)).GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            return rect;
        }
        static void Stretch(RectTransform rect)
        { rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.offsetMin = rect.offsetMax = Vector2.zero; }

        /// <summary>
        /// Hiding the old images before Destroy keeps them from showing for the rest of the frame,
        /// since Destroy takes effect later.
        /// </summary>
        void ShowPage()
        {
            soundedPanels = 0;
            foreach (var image in pageImages)
            {
                image.gameObject.SetActive(false);
                Destroy(image.gameObject);
            }
            pageImages.Clear();
            foreach (var panel in Pages[pageIndex])
            {
                var r = panel.region;
                var rect = MakeRect(panel.resource, page);
                // The flip turns a top-based region into bottom-based anchors. For 03-wake (yMin
                // .4979, yMax .9868), the anchors run from y .0132 to .5021.
                rect.anchorMin = new Vector2(r.xMin, 1f - r.yMax);
                rect.anchorMax = new Vector2(r.xMax, 1f - r.yMin);
                rect.offsetMin = rect.offsetMax = Vector2.zero;
                var image = rect.gameObject.AddComponent<RawImage>();
                image.texture = textures[panel.resource];
                image.material = panelMaterials[panel.resource];
                image.uvRect = new Rect(r.x, 1f - r.yMax, r.width, r.height);
                image.raycastTarget = false;
                // Panels start fully transparent, and UpdateReveal sets their alpha.
                image.color = new Color(1, 1, 1, 0);
                pageImages.Add(image);
            }
            UpdateReveal();
        }

        void Update()
        {
            if (!IsPlaying) return;
            // captureDeltaTime is used when it is set, so recorded frames advance at a fixed step.
            // Otherwise unscaled time keeps the comic running even when timeScale is zero.
            float dt = Time.captureDeltaTime > 0f ? Time.captureDeltaTime : Time.unscaledDeltaTime;
            pageTime += dt;
            playbackTime += dt;
            if (atmosphereMaterial != null) atmosphereMaterial.SetFloat("_PlaybackTime", playbackTime);
            // The loop lets one long frame skip past several pages. Leftover time carries over
            // into the next page.
            while (pageTime >= DurationForPage(pageIndex))
            {
                pageTime -= DurationForPage(pageIndex);
                if (++pageIndex >= Pages.Length)
                {
                    // IsPlaying is cleared and the callback is detached before it runs, so a
                    // callback that calls Play again is accepted and keeps its own new callback.
                    IsPlaying = false;
                    Action callback = finished; finished = null;
                    Release();
                    if (callback != null) callback();
                    return;
                }
                ShowPage();
            }
            UpdateReveal();
        }

        void UpdateReveal()
        {
            while (soundedPanels < VisiblePanels) UmbraAudio.ComicPanel(pageIndex, soundedPanels++);
            for (int i = 0; i < pageImages.Count; i++)
            {
                // Panel i starts fading at i × 2 s and is fully visible 0.18 s later, eased by
                // SmoothStep. For example, panel 1 at pageTime 2.09 gives t = 0.5 and alpha 0.5.
                float t = Mathf.Clamp01((pageTime - i * PanelInterval) / RevealDuration);
                pageImages[i].color = new Color(1, 1, 1, Mathf.SmoothStep(0f, 1f, t));
            }
        }

        void Release()
        {
            // The panel images are children of the canvas, so destroying the canvas removes them
            // and the list only needs clearing. Each step checks or resets its field, so a second
            // call does nothing more.
            if (canvasObject != null) { canvasObject.SetActive(false); Destroy(canvasObject); canvasObject = null; }
            pageImages.Clear();
            foreach (var texture in textures.Values) if (texture != null) Resources.UnloadAsset(texture);
            textures.Clear();
            foreach (var material in panelMaterials.Values) if (material != null) Destroy(material);
            panelMaterials.Clear();
            if (atmosphereMaterial != null) { Destroy(atmosphereMaterial); atmosphereMaterial = null; }
        }
        /// <summary>
        /// Dropping the callback means destroying the object mid-comic never reports it as
        /// finished.
        /// </summary>
        void OnDestroy() { IsPlaying = false; finished = null; Release(); }

        readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
        readonly Dictionary<string, Material> panelMaterials = new Dictionary<string, Material>();
        readonly List<RawImage> pageImages = new List<RawImage>();
        GameObject canvasObject;
        RectTransform page;
        Action finished;
        Material atmosphereMaterial;
        int pageIndex;
        float pageTime;
        float playbackTime;
        int soundedPanels;
    }
}
