// The comic: the view with its slide, shadow and two speech bubbles, the page dots, the next/previous/skip buttons and the swipe listener.
using System.Collections.Generic;
using GameUI.Comics;
using GameUI.Misc;
using Comics.Data;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterComics()
        {
            // A comic shows in its own scene: the caller loads it and hands the view its ComicsData (Show); nothing in the game does yet (ShowComic).
            Engine.RegisterScene("Comics", () =>
            {
                var root = new GameObject("Comics", typeof(Canvas));
                var view = root.AddComponent<ComicsUIView>();
                Set(view, "_slide", Child(root, "Slide").AddComponent<Image>());
                Set(view, "_shadow", Child(root, "Shadow").AddComponent<Image>());
                Set(view, "_typers", new List<ComicsUITextContainer> { Bubble(root, ComicsElementPositionType.Top), Bubble(root, ComicsElementPositionType.Bottom) });

                var pages = Child(root, "Pages");
                pages.AddComponent<ToggleGroup>();
                var dot = Child(pages, "Dot").AddComponent<Toggle>();
                dot.group = pages.GetComponent<ToggleGroup>();
                dot.gameObject.SetActive(false);
                Set(pages.AddComponent<ComicsPageUIController>(), "_dotPrefab", dot);

                var next = MakeButton(root, "Next", "Next", view.Btn_next);
                var previous = MakeButton(root, "Previous", "Previous", view.Btn_previous);
                var skip = MakeButton(root, "Skip", "Skip", view.Btn_skipAll);
                Set(view, "_uiElemsToDisableOnComplete", new[] { pages, next.gameObject, previous.gameObject, skip.gameObject });

                var controls = Child(root, "Controls");
                var listener = controls.AddComponent<ComicsControlsListener>();
                Set(listener, "_swipeDelta", 50f);
                Set(controls.AddComponent<ComicsControlsHandler>(), "_listener", listener);
            });
        }

        /// <summary>The comic's scene started on its own, as the editor plays it: the view shows the shipped comic before the scene's first frame (the page dots count its slides at Start).</summary>
        public static void ShowComic()
        {
            Object.FindObjectOfType<ComicsUIView>().Show(JsonUtility.FromJson<ComicsData>(Resources.Load<TextAsset>("Comics/Intro").text));
        }

        /// <summary>A speech bubble that fades (CanvasGroup) with its text typer, off until a slide types into it.</summary>
        static ComicsUITextContainer Bubble(GameObject root, ComicsElementPositionType position)
        {
            var bubble = Child(root, position + "Bubble");
            bubble.AddComponent<Image>();
            bubble.AddComponent<CanvasGroup>();
            var text = MakeLabel(bubble, "Text", "");
            text.gameObject.SetActive(false);
            return new ComicsUITextContainer { PositionType = position, Typer = text.gameObject.AddComponent<TextUITyper>(), fadedElements = new[] { bubble.AddComponent<AutoUIFader>() } };
        }
    }
}
